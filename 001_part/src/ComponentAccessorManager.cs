/*
 * Tracks the highest access level reached by each component and persists it in PlayerPrefs as XML.
 * Records sit in a three-level dictionary keyed by component type, then page, then guid. The
 * lazily created singleton loads the stored data on creation. Every later access goes through
 * OnAccessComponent, which raises a record's level and stamps its history; when the level grew, it
 * saves the whole table and notifies ProgressBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;

public class ComponentAccessProperties
{
	/// <summary>
	/// Highest access level recorded so far; a new record starts at 0.
	/// </summary>
	public int componentAcessDescription;
	public Dictionary<long, int> history;
	public string guid;
	public string name;
	public string type;
	public string page;

	public ComponentAccessProperties(string _guid, string _name, string _type, string _page){
		this.history = new Dictionary<long, int>();
		this.guid = _guid;
		this.name = _name;
		this.type = _type;
		this.page = _page;
	}
}

public class ComponentAccessorManager : MonoBehaviour {
	private static ComponentAccessorManager _instance;

	public static readonly string accessedComponentDataKey = "AccessedComponentData";
	/// <summary>
	/// Accessing instance creates a host GameObject with this component and loads saved data at
	/// once, so Start finds gotAccessData set and skips a second load.
	/// </summary>
	public static ComponentAccessorManager instance {
		get {
			if (_instance == null){
				var instanceObject = new GameObject("ComponentAccessorManagerInstance");
				_instance = instanceObject.AddComponent<ComponentAccessorManager>();
				
				_instance.LoadComponentAccessData();
			}
			
			return _instance;
		}
	}
	public Dictionary<string, Dictionary<string, Dictionary<string, ComponentAccessProperties >>>  componentsAccessProperties =  new Dictionary<string, Dictionary<string, Dictionary<string, ComponentAccessProperties >>>();

	bool gotAccessData = false;

	void Start(){
		if (!gotAccessData){
			LoadComponentAccessData();
		}
	}
	/// <summary>
	/// Clearing the static reference lets the next instance call build a fresh manager.
	/// </summary>
	void OnDestroy(){
		_instance = null;
	}

	/// <summary>
	/// Searches every type and page for the guid and returns the first match's level, or null when
	/// the component was never recorded.
	/// </summary>
	public int? CheckComponentAccessRecord( string guid ){
		foreach (var dict in componentsAccessProperties){
			foreach (var pages in dict.Value){
				foreach (var components in pages.Value){
					if ( components.Key == guid ){
						return components.Value.componentAcessDescription;
					}
				}
			}
		}
		return null;
	}

	public bool OnAccessComponent( BaseComponent componentAccessed, int accessType ){
		string type = componentAccessed.GetType().ToString();
		string page = string.Empty;
		// An empty current location is stored under a fixed placeholder page so the record still
		// has a key.
		if ( string.IsNullOrEmpty( AppController.CurrentLocation ) ){
			page = "Unavalable";
		} else {
			page = AppController.CurrentLocation;
		}
		string guid = componentAccessed.guid;
		return OnAccessComponent( componentAccessed.identifier, type, page, guid, accessType );
	}
	public bool OnAccessComponent( string name, string type, string page, string guid, int accessType, bool saveAccess = true ){
		bool atualized = false;
		if ( !componentsAccessProperties.ContainsKey( type ) ) {
			componentsAccessProperties.Add( type, new Dictionary<string, Dictionary<string, ComponentAccessProperties >>() );
		}
		if ( !componentsAccessProperties[type].ContainsKey(page) ) {
			componentsAccessProperties[ type ].Add( page, new Dictionary<string, ComponentAccessProperties>() );
		}
		if ( !componentsAccessProperties[ type ][ page ].ContainsKey( guid ) ) {
			componentsAccessProperties[ type ][ page ].Add( guid, new ComponentAccessProperties( guid, name, type, page ) );
		}
		// Levels only ever rise: with a stored level of 2, an accessType of 1 returns false and
		// changes nothing, while 3 replaces it and adds a history entry.
		if ( componentsAccessProperties[ type ][ page ][ guid ].componentAcessDescription < accessType ) {
			atualized = true;
			componentsAccessProperties[ type ][ page ][ guid ].componentAcessDescription = accessType;
			long time = System.DateTime.Now.Ticks;
			// Two updates within the same tick would collide, so the key is bumped one tick at a
			// time until it is free.
			while( componentsAccessProperties[ type ][ page ][ guid ].history.ContainsKey( time ) ) {
				time++;
			}
			componentsAccessProperties[ type ][ page ][ guid ].history.Add( time, accessType);
		}
		if ( saveAccess ) {
			if ( atualized ) {
				SaveComponentAccessData();
				ProgressBehaviour.UpdateProgressRegister(guid);
			}
		}
		return atualized;
	}

	/// <summary>
	/// Replays each saved SingleObject through OnAccessComponent with saving off, which rebuilds
	/// the table without writing PlayerPrefs back or notifying progress during the load.
	/// </summary>
	public void LoadComponentAccessData() {
		componentsAccessProperties.Clear();
		gotAccessData = true;
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
	
		string content = PlayerPrefs.GetString(accessedComponentDataKey, string.Empty);

		if (string.IsNullOrEmpty(content)) {
			return;
		}
		
		xmlDoc.LoadXml(content);
		
		XmlNodeList elements = xmlDoc.GetElementsByTagName("SingleObject");
		
		for (int i = 0; i < elements.Count; i++) {
			string guid = elements[i].Attributes.GetNamedItem("guid").Value;
			string name = elements[i].Attributes.GetNamedItem("name").Value;
			string type = elements[i].Attributes.GetNamedItem("type").Value;
			string page = elements[i].Attributes.GetNamedItem("page").Value;
			int accessData = int.Parse( elements[i].Attributes.GetNamedItem("accessData").Value );
			OnAccessComponent( name, type, page, guid, accessData, false );
		}
	}

	/// <summary>
	/// Flattens every record into one SingleObject element per guid under an ObjectsAccessed root;
	/// only the current level is written, not the history.
	/// </summary>
	public void SaveComponentAccessData() {
		XmlDocument xmlDoc = new XmlDocument();
		
		XmlElement objectsAccessed = xmlDoc.CreateElement("ObjectsAccessed");
		
		foreach (var dict in componentsAccessProperties){
			foreach (var pages in dict.Value){
				foreach (var components in pages.Value){
					XmlElement objectAccessed = xmlDoc.CreateElement("SingleObject");
					
					objectAccessed.SetAttribute("guid", components.Value.guid);
					objectAccessed.SetAttribute("name", components.Value.name);
					objectAccessed.SetAttribute("type", components.Value.type);
					objectAccessed.SetAttribute("page", components.Value.page);
					objectAccessed.SetAttribute("accessData", components.Value.componentAcessDescription.ToString() );
					
					objectsAccessed.AppendChild(objectAccessed);
				}
			}
		}
		xmlDoc.AppendChild(objectsAccessed);
		
		StringWriter stringWriter = new StringWriter();
		
		XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
		
		xmlDoc.WriteTo(xmlTextWriter);
		
		string content = stringWriter.ToString();
		
		PlayerPrefs.SetString(accessedComponentDataKey, content);
	}
}

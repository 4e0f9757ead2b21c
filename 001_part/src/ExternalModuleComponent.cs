/*
 * Hosts a supplied GameObject as a child of this component and passes window size, visibility,
 * touchability and editor actions and events through to a BaseExternalModule found inside it.
 * SetObject destroys any previous hosted object, parents the new one at the local origin and
 * updates its layers. It then clears the cached action and event dictionaries, picks a module from
 * the new hierarchy, pushes windowSize to it and calls its OnInstantiate. The windowSize setter
 * keeps the module's rectSize in step whenever the size changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ExternalModuleComponent : BaseComponent 
{
	#region Global variables
	[HideInInspector]
	[SerializeField]
	GameObject			_theObject = null;
		/// <summary>
		/// Module picked by SetObject; it receives rectSize, touchability and visibility, and
		/// supplies the extra action and event names.
		/// </summary>
		public BaseExternalModule objectManager;
	#endregion
	
	#region Get/Set variables
	const string theObjectPropertyName = "The Object";
	const string theObjectPropertyDesc = "Description for the <b>The Object</b> property.";
	[SuperTriggerProperty(theObjectPropertyName, 
						  theObjectPropertyDesc)]
	public GameObject theObject
	{
		get { return _theObject; }
		set { _theObject = value; }
	}
	
	[SerializeField]
	[HideInInspector]
	Vector2				_windowSize = new Vector2(512, 512);
	const string windowSizePropertyName = "Window Size";
	const string windowSizePropertyDesc = "Description for the <b>Window Size</b> property.";
	[SuperTriggerProperty(windowSizePropertyName, 
						  windowSizePropertyDesc)]
	public Vector2 windowSize
	{
		get { return _windowSize; }
		set
		{
			// Only a changed size reaches the module, so assigning the current value again does
			// nothing.
			if (value != _windowSize) {
				if (objectManager != null) {
					objectManager.rectSize = value;
				}
				_windowSize = value;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void SetObject(GameObject newObject)
	{
		if (theObject != null) {
			// DestroyImmediate removes the previous hosted object at once, in edit mode as well as
			// in play mode.
			DestroyImmediate(theObject);
		}
		
		theObject = newObject;
		theObject.transform.parent = transform;
		theObject.transform.localPosition = Vector3.zero;
		
		ChangeLayersRecursively(theObject.transform);
		
		// Nulling the caches makes actionsList and eventsList rebuild on their next read, using
		// the new module's names.
		_actionsList = null;
		_eventsList = null;
		
		// Passing true also searches inactive children; the first module found in hierarchy order
		// is used.
		BaseExternalModule[] modules = theObject.GetComponentsInChildren<BaseExternalModule>(true);
		if (modules != null && modules.Length > 0) {
			objectManager = modules[0];
		}
		
		if (objectManager != null) {
			objectManager.rectSize = windowSize;
			objectManager.OnInstantiate();
		}
	}
	#endregion
	
	#region GUI
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		// The Vector2 size becomes a Vector3 with z = 0, so the wire box is flat.
		Gizmos.DrawWireCube(gameObject.transform.position, windowSize);
	}
	#endregion
	
	#region Inherited Methods
	public override void Reset()
	{
		base.Reset();
	}
	
	public override string name
	{
		get { return "External Module"; }
	}
	
	public override void OnInstantiate()
	{
		base.OnInstantiate();
	}
	
	public override Texture GetMainTexture()
	{
		return null;
	}
	
	public override BoxCollider GetMainCollider()
	{
		return null;
	}
	
	public override void UpdateCollider()
	{
	}
	
	public override Vector2 GetMainSize()
	{
		// For example, windowSize 512x512 with scale (0.5, 2) gives 256x1024.
		return Vector2.Scale(windowSize, scale);
	}
	
	public override void OnRevert()
	{
	}
	
	public override void OnCluster()
	{
	}
	#endregion
	
	#region Hierarchy visibility
	protected override void HideColliders_Child()
	{
		if (objectManager)
		{
			objectManager.SetTouchable(touchableInHierarchy);
		}
	}
	
	protected override void HideMeshes()
	{
		if (objectManager != null)
		{
			objectManager.SetVisible(visibleInHierarchy);
		}
	}
	#endregion
	
	#region Editor Only
	public override Dictionary<string, Action> actionsList 
	{ 
		get
		{
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				if (objectManager != null) {
					string[] 	names;
					Action[]	actions;
					objectManager.GetActions(out names, out actions);
					
					if (names != null && actions != null) {
						for (int i=0; i<names.Length; ++i) {
							// Names and actions are paired by index, so actions needs at least
							// names.Length entries. Dictionary.Add throws on a name that is
							// already a key, including names from the base list.
							_actionsList.Add(names[i], actions[i].Invoke);
						}
					}
				}
			}
			return _actionsList; 
		}
	}
	
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{ 
		get
		{
			if (_eventsList == null)
			{
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				
				if (objectManager != null) {
					string[] 					names;
					objectManager.GetEvents(out names);
					
					if (names != null) {
						for (int i=0; i<names.Length; ++i) {
							// Only event names are listed here; each is stored with a null
							// handler.
							_eventsList.Add(names[i], null);
						}
					}
				}
			}
			return _eventsList; 
		}
	}
	#endregion
}

/*
 * Tracks how far the user has progressed through groups of components and reports each group's
 * completion ratio to a register. LoadPackageProgressGroups rebuilds the shared static
 * ProgressGroups list from XML resources and seeds every group's register. At runtime, when
 * autoFill is set, each instance hooks its component's access event to OnComponentAccess. That
 * method records the access, refreshes every group's states and raises the static progress and
 * completion events. The static events and the ProgressGroups list are shared by all instances, so
 * subscribers hear changes from any tracked component.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class ProgressBehaviour : BaseBehaviour
{
	#region Constant Definitions
	private const string groupIdPropertyName						= "Group ID";
	private const string groupIdPropertyDesc						= "Progress group ID that the component is related to";
	private const string onComponentAccessActionName 				= "Set Component progress state";
	// IMPORTANT!: Whenever the descriptions for these actions are modified, it is necessary
	// to update them as well at the 'SuperTriggerBehaviourEditor.cs' file.
	private const string onComponentAccessActionDesc 				= "0 - Unvisited; 1 - Visited; 2 - Incomplete; 3 - Completed; " +
																	  "Note that once the state number increases, it can not be set to a lower value.";
	#endregion
	
	#region Private Static Member Variables
	/// <summary>
	/// Static backing delegates for the two events, so one subscription covers every
	/// ProgressBehaviour instance.
	/// </summary>
	private static EventHandler<EventArgs> groupsCompletedEventHandler;
	private static EventHandler<EventArgs> progressChangedEventHandler;
	#endregion

	#region Public Static Member Variables
	public static readonly string MainNodeName = "ProgressGroups";
	public static readonly string SingleGroupNodeName = "ProgressGroup";
	public static readonly string SingleProgressBehaviourNodeName = "ProgressBehaviour";
	public static readonly string DefaultProgressGroupName = "Default";
	/// <summary>
	/// Shared by all instances and replaced wholesale by LoadPackageProgressGroups, which clears it
	/// first.
	/// </summary>
	public static List<ProgressGroup> ProgressGroups = new List<ProgressGroup>();
	#endregion

	#region Member Variables
	[HideInInspector]
	[SerializeField]
	private int _groupId			= 1;
	[HideInInspector]
	[SerializeField]
	private bool _autoFill			= true;
	#endregion

	#region Auxiliary Class Definitions
	/// <summary>
	/// Read-only view over one group; its counts use the tracked states as they stood at the last
	/// GetProgressStatusFromGroup refresh.
	/// </summary>
	public class ProgressStatus
	{
		public ProgressGroup group;

		public ProgressStatus( ProgressGroup progressGroup )
		{
			group = progressGroup;
		}
		// All tracked components within the system
		public int GetTotalNumberOfComponents()
		{
			// Counts entries in the group's tracked list, including ones still UNVISITED.
			return group.GetTrackedComponentList().Count;
		}
		// All tracked components of the specified state within the system
		public int GetNumberOfComponentsByState( BaseComponent.ComponentAcessDescription state )
		{
			// Writes each tracked item's type and state to the debugger before counting.
			group.GetTrackedComponentList().ForEach( x => UnifyDebugger.Message("-----------" + x.type + " | " + x.state) );

			// Counts tracked entries whose state equals the requested one, for example 3 COMPLETED
			// out of 4 tracked.
			return group.GetTrackedComponentList().Where( x => x.state == state ).ToArray().Length;
		}
	}
	#endregion

	#region Behaviour Triggering Definitions
	[SuperTriggerProperty(groupIdPropertyName, groupIdPropertyDesc)]
	public int groupId
	{
		get { return _groupId; }
		set { _groupId = value; }
	}

	public bool autoFill
	{
		get { return _autoFill; }
		set { _autoFill = value; }
	}
	
	/// <summary>
	/// Entry point for a component access; accessType follows the 0-3 codes in the action
	/// description.
	/// </summary>
	[SuperTriggerAction( onComponentAccessActionName, onComponentAccessActionDesc )]
	public void OnComponentAccess( int accessType )
	{
		// The manager reports whether the stored state actually changed; a repeat or lower state
		// returns false and nothing below runs.
		bool stateChanged = ComponentAccessorManager.instance.OnAccessComponent( myComponent, accessType );

		if( !stateChanged )
			return;

		if( progressChangedEventHandler != null )
			progressChangedEventHandler( this, EventArgs.Empty );

		ProgressGroup[] allActiveGroups = GetActiveGroups();

		// Starts true only when at least one group exists, so with no groups the completion event
		// is never raised.
		bool completed = allActiveGroups.Length > 0 ? true : false;

		// Check if we have any unfinished group. If not, we have completed the progress.
		foreach( ProgressGroup group in allActiveGroups )
		{
			// Fetching the status also refreshes every tracked item's state from the access
			// records before counting.
			ProgressStatus pStat = GetProgressStatusFromGroup( group.id );
			// A group is unfinished while its total exceeds its COMPLETED count, e.g. 4 tracked
			// with 3 completed.
			if( pStat.GetTotalNumberOfComponents() > pStat.GetNumberOfComponentsByState( BaseComponent.ComponentAcessDescription.COMPLETED ) )
			{
				// We have found an unfinished group
				completed = false;
				break;
			}
		}

		if( completed && groupsCompletedEventHandler != null )
		{
			UnifyDebugger.Message( "---------------------Groups completed!" );
			groupsCompletedEventHandler( this, EventArgs.Empty );
		}
	}
	
	[SuperTriggerEvent("Progress Groups Completed", "Progress Groups Completed.")]
	public static event EventHandler<EventArgs> groupsCompletedEvent
	{
		add{ groupsCompletedEventHandler += value; }
		remove{ groupsCompletedEventHandler -= value; }
	}
	
	[SuperTriggerEvent("Progress Updated", "Event triggered when a component progress is updated.")]
	public static event EventHandler<EventArgs> progressChangedEvent
	{
		add{ progressChangedEventHandler += value; }
		remove{ progressChangedEventHandler -= value; }
	}
	#endregion

	/// <summary>
	/// Valid only when the base class has resolved a component to hook.
	/// </summary>
	public bool CheckConsistency()
	{
		return myComponent != null;
	}
	
	#region Static Functions
	/// <summary>
	/// Rebuilds every progress group from the notebook XML resources of the package's child content
	/// nodes.
	/// </summary>
	public static void LoadPackageProgressGroups( HierarchyNode packegeNode )
	{
		ProgressGroups.Clear();

		// Each child node's first uri decides which resource is loaded.
		HierarchyNode[] nodes = HierarchyManager.instance.nodeTree.GetChildContentNodes( packegeNode );

		int groupId = 1;
		
		// Found inside all gui elements present in the package, try to find the ProgressBehaviour nodes
		foreach( HierarchyNode node in nodes )
		{
			// Get package location
			string md5Name = LoginEncryption.GetHexStringFromBytes( MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(node.uri[0])) ).ToLower();

			// Load the resource with the notebook
			TextAsset notebookRes = Resources.Load<TextAsset>(md5Name);

			// Not found.. something is wrong
			if( notebookRes == null || notebookRes != null && string.IsNullOrEmpty( notebookRes.text ) )
				continue;

			// Load notebook xml
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			// Malformed XML throws here and ends the whole load, because there is no catch.
			xmlDoc.LoadXml( notebookRes.text );
			
			// Every ProgressBehaviour element in the document is examined, at any depth.
			System.Xml.XmlNodeList notebookItems = xmlDoc.GetElementsByTagName( SingleProgressBehaviourNodeName );
			foreach( System.Xml.XmlNode notebookItemXML in notebookItems )
			{
				// Needs guid and type on the element and an integer id and a name on its parent;
				// the conditions short-circuit, so TryParse runs only after the earlier checks
				// pass and overwrites groupId for each element.
				if( notebookItemXML.Attributes != null &&
				    notebookItemXML.Attributes.GetNamedItem( "guid" ) != null &&
				    notebookItemXML.Attributes.GetNamedItem( "type" ) != null &&
				    notebookItemXML.ParentNode != null &&
				    notebookItemXML.ParentNode.Attributes != null &&
				    notebookItemXML.ParentNode.Attributes.GetNamedItem( "id" ) != null &&
				    // Make sure we can assign the progress group ID to desired number
				    int.TryParse( notebookItemXML.ParentNode.Attributes.GetNamedItem( "id" ).Value, out groupId ) &&
				    notebookItemXML.ParentNode.Attributes.GetNamedItem( "name" ) != null )
				{
					// Check if this group does not exist
					if( !ProgressGroups.Any( x => x.id == groupId ) )
					{
						// The first element seen for an id sets the group's name; later elements
						// with the same id reuse it whatever their parent's name.
						ProgressGroup group = new ProgressGroup( groupId, notebookItemXML.ParentNode.Attributes.GetNamedItem( "name" ).Value, string.Empty );

						// register is optional and holds the register name that
						// UpdateProgressRegister writes to.
						if( notebookItemXML.ParentNode.Attributes.GetNamedItem("register") != null )
							group.register = notebookItemXML.ParentNode.Attributes.GetNamedItem("register").Value;
						ProgressGroups.Add( group );
					}
					
					// Look for the guid in notebook nodes
					ProgressGroup pGroup = ProgressGroups.Where(x => x.id == groupId).FirstOrDefault();

					if( pGroup != null )
					{
						string guid = notebookItemXML.Attributes.GetNamedItem( "guid" ).Value;
						string type = notebookItemXML.Attributes.GetNamedItem( "type" ).Value;

						// Guids are unique within a group: a repeated guid only updates the type,
						// so the last element's type wins.
						TrackProperties prop = pGroup.GetTrackedComponentList().Where( x => x.guid == guid ).FirstOrDefault();

						// A track item exists!
						if( prop != null )
							// Update type
							prop.type = type;
						// New trackable component item
						else
							pGroup.AddTrackedComponent( new TrackProperties( guid, type, BaseComponent.ComponentAcessDescription.UNVISITED ) );
					}
					// ERROR: Expected progress group does not exist!!
					else
					{
						// Logged only if the group lookup for the parsed id finds nothing.
						UnifyDebugger.LogError( "LoadPackageProgressGroups: could not find group ID entry." );
					}
				}
				else
				{
					// Any element missing a required attribute is skipped after logging, and
					// loading continues.
					UnifyDebugger.LogError( "Notebook xml is corrupted. Could not identify progress group element." );
				}
			}
		}

		// Load previously stored values from progress register if any
		foreach( ProgressGroup group in ProgressGroups )
			UpdateProgressRegister( group.id );
	}

	/// <summary>
	/// Returns a snapshot array, so callers may iterate while the list is rebuilt.
	/// </summary>
	public static ProgressGroup[] GetActiveGroups()
	{
		return ProgressGroups.ToArray();
	}

	/// <summary>
	/// Looks up by name and returns null when no group matches; with duplicate names the first
	/// match is used.
	/// </summary>
	public static ProgressStatus GetProgressStatusFromGroup( string groupName )
	{
		if( !ProgressGroups.Any( x => x.name == groupName ) )
			return null;

		ProgressGroup pg = ProgressGroups.Where(x => x.name == groupName).FirstOrDefault();

		List<TrackProperties> allItems = pg.GetTrackedComponentList();
		// Overwrites each tracked state with the manager's stored record, treating a missing
		// record as UNVISITED, so states always mirror the manager.
		allItems.ForEach( x => x.state = (BaseComponent.ComponentAcessDescription)(ComponentAccessorManager.instance.CheckComponentAccessRecord( x.guid ) ?? (int)BaseComponent.ComponentAcessDescription.UNVISITED ) );

		return new ProgressStatus( pg );
	}

	/// <summary>
	/// Same refresh as the name overload, keyed by numeric id.
	/// </summary>
	public static ProgressStatus GetProgressStatusFromGroup( int groupId )
	{
		if( !ProgressGroups.Any( x => x.id == groupId ) )
			return null;
		
		ProgressGroup pg = ProgressGroups.Where(x => x.id == groupId).FirstOrDefault();
		
		List<TrackProperties> allItems = pg.GetTrackedComponentList();
		allItems.ForEach( x => x.state = (BaseComponent.ComponentAcessDescription)(ComponentAccessorManager.instance.CheckComponentAccessRecord( x.guid ) ?? (int)BaseComponent.ComponentAcessDescription.UNVISITED ) );
		
		return new ProgressStatus( pg );
	}

	/// <summary>
	/// Recomputes only groups that have a register and track the given component.
	/// </summary>
	public static void UpdateProgressRegister( string componentGuid )
	{
		ProgressGroup[] groups = ProgressGroups.Where(x => !string.IsNullOrEmpty(x.register) && x.GetTrackedComponentList().Any( y => y.guid == componentGuid ) ).ToArray();
		
		// Look for all groups that track this component
		foreach( ProgressGroup group in groups )
			UpdateProgressRegister( group.id );
	}

	/// <summary>
	/// Refreshes the group's states, then saves the completed ratio; e.g. 3 of 4 completed saves
	/// 0.75 under the group's register name.
	/// </summary>
	public static void UpdateProgressRegister( int groupId )
	{
		// Get progress grups
		ProgressStatus pg = GetProgressStatusFromGroup( groupId );

		// Calculate and save to notebook
		float progress = (float)pg.GetNumberOfComponentsByState( BaseComponent.ComponentAcessDescription.COMPLETED ) / (float)pg.GetTotalNumberOfComponents();
		// The ratio is stored as text through float.ToString().
		RegisterManager.SaveRegisterByName( pg.group.register, progress.ToString() );
	}

	#endregion
	
	#region Unity Functions
	/// <summary>
	/// Base Awake must run first so myComponent is resolved before subscribing.
	/// </summary>
	protected void Awake()
	{
		base.Awake();

		// With autoFill, every access on the component flows into OnComponentAccess.
		if( autoFill )
			myComponent.onAccessComponentEvent += new BaseComponent.OnAccessComponent(OnComponentAccess);
	}
	
	protected void Start () 
	{
	}

	/// <summary>
	/// Unsubscribes with an equal delegate, which removes the earlier one; it mirrors Awake only if
	/// autoFill has not changed in between.
	/// </summary>
	private void OnDestroy()
	{
		if( autoFill )
			myComponent.onAccessComponentEvent -= new BaseComponent.OnAccessComponent(OnComponentAccess);
	}
	#endregion
	
	#region BaseBehaviour Functions
	#region Setup
	public override string name
	{
		get { return "Progress"; }
	}
	
	public override string description
	{
		get { return "Progress tracker"; }
	}
	
	public override void OnAdd()
	{
		base.OnAdd();
	}
	
	public override void OnDestroying()
	{
		base.OnDestroying();
	}
	#endregion
	
	#region Triggering
	/// <summary>
	/// Created once on first access and left empty; no actions are registered here.
	/// </summary>
	public override Dictionary<string, Action> actionsList
	{
		get 
		{
			if( _actionsList == null )
			{
				_actionsList = new Dictionary<string, Action>();
			}
			
			return _actionsList;
		}
	}
	
	/// <summary>
	/// Also created once and left empty.
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get 
		{
			if( _eventsList == null )
			{
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>();
			}
			
			return _eventsList;
		}
	}
	#endregion
	#endregion
}

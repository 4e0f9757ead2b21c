/*
 * Routes named commands between a page and its hubs. Input names become events on the hub:
 * NotifyInput stores the name and raises the event of that name plus receivedInput. Output names
 * become actions: NotifyOutput stores the name in a static shared by all hubs, raises the static
 * sentOutput event, and invokes any handler registered for that name in outputDispatchList.
 * SendInput is static and finds hubs under the current chapter's master page, or under page
 * controllers in non-active scenes when in the editor. It then forwards the id to each hub whose
 * input list contains it. The events, actions and dispatch tables are built lazily from the name
 * lists and cached.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;
using TouchScript;

/// <summary>
/// Class that defines a event hub.
/// </summary>
public class EventHubComponent : BaseComponent
{
	/// <summary>
	/// Only the description constants given by name in the action attributes are read; the other
	/// name/description pairs repeat texts written literally elsewhere.
	/// </summary>
	private const string inputNamesPropertyName = "Input Names";
	private const string inputNamesPropertyDesc = "Description for the <b>Input Names</b> property.";
	private const string outputNamesPropertyName = "Output Names";
	private const string outputNamesPropertyDesc = "Description for the <b>Output Names</b> property.";
	private const string selectedInputNamePropertyName = "Selected Input Name";
	private const string selectedInputNamePropertyDesc = "Current input command notified to the Hub.";
	private const string selectedOutputNamePropertyName = "Selected Output Name";
	private const string selectedOutputNamePropertyDesc = "Current output command sent to the page.";
	private const string NotifyInputActionName = "Notify Input";
	private const string NotifyInputActionDesc = "Sends an input command to the Hub based on its input list.";
	private const string NotifyInputByIndexActionName = "Notify Input by Index";
	private const string NotifyInputByIndexActionDesc = "Sends the index of an input command to the Hub based on its input list.";
	private const string NotifyOutputActionName = "Notify Output";
	private const string NotifyOutputActionDesc = "Sends an output command to the page based on the Hub output list.";
	private const string NotifyOutputByIndexActionName = "Notify Output by Index";
	private const string NotifyOutputByIndexActionDesc = "Sends the index of an output command to the page based on the Hub output list.";
	private const string sendInputActionName = "MasterPage/Send Input";
	private const string sendInputActionDesc = "Sends an input command to the Hub based on its input list.";
	private const string sendInputActionParam0 = "Input Key.";
	private const string getSelectedOutputNameActionName = "MasterPage/Get Selected Output Name";
	private const string getSelectedOutputNameActionDesc = "Gets the current output command sent to the page.";
	private const string receivedInputEventName = "Received Input";
	private const string receivedInputEventDesc = "The Hub has received an input command based on its input list.";
	private const string sentOutputEventName = "MasterPage/Sent Output";
	private const string sentOutputEventDesc = "The Hub has sent an output command based on its output list.";

	/// <summary>
	/// Per-hub subscribers of receivedInputEvent.
	/// </summary>
	private EventHandler<EventArgs> receivedInputInvoker;
	/// <summary>
	/// Static, so subscribers hear outputs sent by any hub, not just one instance.
	/// </summary>
	private static EventHandler<EventArgs> sentOutputInvoker;

    [SerializeField, HideInInspector]
    private List<string> _inputNames = new List<string>();
 	[SerializeField, HideInInspector]
	private List<string> _outputNames = new List<string>();

	/// <summary>
	/// Maps each output name to an optional handler that NotifyOutput invokes; built on first use
	/// by outputDispatchList.
	/// </summary>
	private Dictionary<string, EventHandler<EventArgs>> _outputDispatchList;

	private string _selectedInputName = string.Empty;
	/// <summary>
	/// Static, so the last output sent by any hub overwrites it and GetSelectedOutputName returns
	/// that value.
	/// </summary>
	private static string _selectedOutputName = string.Empty;

	/// <summary>
	/// Called when [received input].
	/// </summary>
	[SuperTriggerEvent("Received Input", "The Hub has received an input command based on its input list.")]
	public event EventHandler<EventArgs> receivedInputEvent
	{
		add { receivedInputInvoker += value; }
		remove { receivedInputInvoker -= value; }
	}
	/// <summary>
	/// Called when [sent output].
	/// </summary>
	[SuperTriggerEvent("MasterPage/Sent Output", "The Hub has sent an output command based on its output list.")]
 	public static event EventHandler<EventArgs> sentOutputEvent
 	{
 		add { sentOutputInvoker += value; }
 		remove { sentOutputInvoker -= value; }
 	}

	/// <summary>
	/// Input commands list.
	/// </summary>
	[SuperTriggerProperty("Input Names", "Description for the <b>Input Names</b> property.")]
	public List<string> inputNames{
		get{ return _inputNames; }
		set{
			_inputNames = value;

			// Drops the cached events and actions so the next read rebuilds them from the new
			// names; the dispatch table built from output names is not cleared here.
			_eventsList = null;
			_actionsList = null;
		}
	}
	/// <summary>
	/// Output commands list.
	/// </summary>
	[SuperTriggerProperty("Output Names", "Description for the <b>Output Names</b> property.")]
	public List<string> outputNames{
		get{ return _outputNames; }
		set{ 
			_outputNames = value;

			_eventsList = null;
			_actionsList = null;
		}
	}
	/// <summary>
	/// Current input command notified to the Hub.
	/// </summary>
	[SuperTriggerProperty("Selected Input Name", "Current input command notified to the Hub.")]
	public string selectedInputName{
		get{ return _selectedInputName; }
		set{ _selectedInputName = value; }
	}
	/// <summary>
	/// Current output command sent to the page.
	/// </summary>
	[SuperTriggerProperty("Selected Output Name", "Current output command sent to the page.")]
 	public static string selectedOutputName{
 		get{ return _selectedOutputName; }
 		set{ _selectedOutputName = value; }
 	}

	/// <summary>
 	/// Sends an input command to the Hub based on its input list.
 	/// </summary>
 	/// <param name="id">Command identifier.</param>
	public void NotifyInput( string id )
	{
		// Accepts any id; an id missing from inputNames is still stored and raised, just with no
		// registered event under that name.
		UnifyDebugger.Log("NotifyInput "+id);
		
		selectedInputName = id;

		// The command's own event is raised before the generic receivedInput event, and
		// selectedInputName is already set for both.
		RaiseEvent(id);
 		RaiseEvent(receivedInputInvoker);
	}
	/// <summary>
 	/// Sends an output command to the page based on the Hub output list.
 	/// </summary>
 	/// <param name="id">Command identifier.</param>
	[SuperTriggerAction("Notify Output", NotifyOutputActionDesc)]
	public void NotifyOutput( string id )
	{
		UnifyDebugger.Log("NotifyOutput "+id);
		
		// Set before the event so that sentOutput subscribers can read the name through
		// GetSelectedOutputName.
		selectedOutputName = id;

		// sentOutput fires for every id, even one absent from the dispatch table.
		RaiseEvent(sentOutputInvoker);

		// A name that is not a key, or whose handler is still null, is silently skipped; the
		// handler is invoked with this hub as sender.
		if( outputDispatchList.ContainsKey(id) ){
			EventHandler<EventArgs> evHandler = outputDispatchList[id];
			if( evHandler != null )
				evHandler.Invoke( this, EventArgs.Empty );
		}
	}
	/// <summary>
	/// Sends an input command to the Hub based on its input list.
	/// </summary>
	/// <param name="id">Command identifier.</param>
	[SuperTriggerAction("MasterPage/Send Input", sendInputActionDesc, sendInputActionParam0)]
	public static void SendInput(string id)
	{		
		EventHubComponent[] masterParenteventHubCList;
		// Each link of the chain is checked, so a missing chapter, master page or page transform
		// falls through to the other branches.
		if( AppController.CurrentChapter != null
			&& AppController.CurrentChapter.data.chapter.masterPage != null
			&& AppController.CurrentChapter.data.chapter.masterPage.PageTransform != null )
		{
			// Passing true also collects hubs on inactive objects under the master page.
			masterParenteventHubCList = AppController.CurrentChapter.data.chapter.masterPage.PageTransform.GetComponentsInChildren<EventHubComponent>(true);
		}
		else if( Application.isEditor )
		{
			List<EventHubComponent> tmpList = new List<EventHubComponent>();
			// Editor-only fallback: scans page controllers that live outside the active scene.
			// This search and the child search below both skip inactive objects.
			PageMovementController[] pmcArray = GameObject.FindObjectsOfType<PageMovementController>();
			foreach(PageMovementController pmc in pmcArray)
			{
				if(pmc.gameObject.scene!=SceneManager.GetActiveScene())
				{
					tmpList.AddRange(pmc.GetComponentsInChildren<EventHubComponent>());
				}
			}
			masterParenteventHubCList = tmpList.ToArray();
		}
		else
		{
			// Outside the editor with no master page, nothing is notified.
			masterParenteventHubCList = new EventHubComponent[]{};
		}

		// Only hubs that list the id among their input names are notified; each matching hub is
		// notified once per call.
		foreach(var ev in masterParenteventHubCList){
			if( ev.inputNames.Contains( id ) ){
				ev.NotifyInput( id );
			}
		}
	}
	/// <summary>
	/// Gets the current output command sent to the page.
	/// </summary>
	/// <returns>Current output command sent to the page.</returns>
	[SuperTriggerAction("MasterPage/Get Selected Output Name", getSelectedOutputNameActionDesc)]
	public static string GetSelectedOutputName()
	{
		// Returns the shared static value, so an empty string means no hub has sent an output yet.
		return selectedOutputName;
	}

	#region API

	/// <summary>
	/// <see cref="BaseComponent.Awake"/>
	/// </summary>
	protected override void Awake(){
		base.Awake();
	}
	/// <summary>
	/// <see cref="BaseComponent.Start"/>
	/// </summary>
	protected override void Start(){
		base.Start();
	}

	/// <summary>
	/// Clears instance lists.
	/// </summary>
	public void InvalidateLists(){ _actionsList = null; _eventsList = null; }
	/// <summary>
	/// Creates an <i>EventHubActionNode</i> instance, used for serialization.
	/// </summary>
	/// <returns><i>EventHubActionNode</i> instance.</returns>
	public EventHubActionNode GetActionNode(){
        EventHubActionNode ret = new EventHubActionNode();

        // Uses the identifier when set, otherwise the localised text for the component's display
        // name, "Event Hub".
        ret.name = string.IsNullOrEmpty(identifier) ? TextManager.GetText(name) : identifier;
        ret.guid = guid;
        // ToArray creates new arrays, so later edits to the hub's lists do not change the node.
        ret.inputNames = inputNames.ToArray();
		ret.outputNames = outputNames.ToArray();
		return ret;
	}

	public Dictionary<string, EventHandler<EventArgs>> outputDispatchList{
		get{
			// One entry per distinct output name; for ["A", "B", "A"] the keys are A and B, each
			// with a null handler.
			if( _outputDispatchList == null ){
				_outputDispatchList = new Dictionary<string, EventHandler<EventArgs>>();
				for (int i = 0; i < _outputNames.Count; i++)
				{
					if (!_outputDispatchList.ContainsKey(_outputNames[i]))
					{
						_outputDispatchList.Add(_outputNames[i], null);
					}
				}
			}
			return _outputDispatchList;
		}
	}

	#endregion


	#region General

	/// <summary>
	/// <see cref="BaseComponent.Reset"/>
	/// </summary>
	public override void Reset()
	{
	}
	
	/// <summary>
	/// <see cref="BaseComponent.name"/>
	/// </summary>
	public override string name{
		get{
			return "Event Hub";
		}
	}

	/// <summary>
	/// <see cref="BaseComponent.OnInstantiate"/>
	/// </summary>
	public override void OnInstantiate()
	{
		base.OnInstantiate();
	}

	/// <summary>
	/// <see cref="BaseComponent.GetMainTexture"/>
	/// </summary>
	/// <returns></returns>
	public override Texture GetMainTexture(){ 
		return null;	
	}
	/// <summary>
	/// <see cref="BaseComponent.GetMainCollider"/>
	/// </summary>
	/// <returns></returns>
	public override BoxCollider GetMainCollider(){ 
		return null;	
	}
	/// <summary>
	/// <see cref="BaseComponent.UpdateCollider"/>
	/// </summary>
	public override void UpdateCollider(){
	}

	/// <summary>
	/// <see cref="BaseComponent.GetMainSize"/>
	/// </summary>
	/// <returns></returns>
	public override Vector2 GetMainSize(){ 
		return Vector2.zero;
	}

	/// <summary>
	/// <see cref="BaseComponent.OnRevert"/>
	/// </summary>
	public override void OnRevert(){
	}

	/// <summary>
	/// <see cref="BaseComponent.OnCluster"/>
	/// </summary>
	public override void OnCluster(){
	}

	protected override void HideColliders_Child()
	{
	}

	protected override void HideMeshes()
	{
	}
	
	#endregion

	
	/// <summary>
	/// <see cref="BaseComponent.actionsList"/>
	/// </summary>
	public override Dictionary<string, Action> actionsList{
		get{
			if( _actionsList == null){
				// Adds one action per distinct output name that is not already a base action, each
				// of which calls NotifyOutput with that name.
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				for( int i=0; i<_outputNames.Count; i++ ){
					if( !_actionsList.ContainsKey(_outputNames[i]) ){
						// id is declared inside the loop, so each delegate captures its own name
						// rather than a variable shared by all iterations.
						string id = string.Copy(_outputNames[i]);
						_actionsList.Add( id, delegate(){ NotifyOutput(id); } );
					}
				}
			}
			return _actionsList;
		}
	}
	/// <summary>
	/// <see cref="BaseComponent.eventsList"/>
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList{
		get{
			if( _eventsList == null){
				// Input names become event keys with null handlers; names that are already base
				// events or repeat an earlier input are skipped.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				for( int i=0; i<_inputNames.Count; i++ ){
					if( !_eventsList.ContainsKey(_inputNames[i]) ){
						_eventsList.Add( _inputNames[i], null );
					}
				}
			}
			return _eventsList;
		}
	}
}

/// <summary>
/// Action node for serialization.
/// </summary>
[Serializable]
public class EventHubActionNode
{
	/// <summary>
	/// Plain serializable copy of a hub's label, guid and command names, as filled in by
	/// GetActionNode.
	/// </summary>
	public string name;
	public string guid;
	public string[] inputNames;
	public string[] outputNames;
}

/*
 * Configurable trigger component that, when dispatched, does one of three things chosen by its
 * type: opens a URL in an embedded web panel or a browser, navigates to a location path with an
 * optional camera fade, or fires named actions on a list of receivers. A dispatch can be requested
 * directly, through the actions table, or by an event the trigger subscribes to in Awake: an event
 * source's entry, page open or close, progress changes, or a master-page event hub. Event-driven
 * requests go through OnDispatch, which schedules Dispatch after the timer delay. The isEnabled
 * flag gates each actual dispatch. Dispatches that open or fire something raise the dispatched
 * event, and web panel status changes are relayed as web panel events. Subscriptions taken in
 * Awake and OnEnable are released in OnDestroy and OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

/// <summary>
/// Exposes its properties, actions and events through attribute-tagged members and through the
/// actionsList and eventsList dictionaries, so they can be looked up by name.
/// </summary>
public class TriggerBehaviour : BaseBehaviour
{
    #region INSPECTOR

    /// <summary>
    /// Selects the branch Dispatch takes; a new trigger defaults to firing actions.
    /// </summary>
    [SerializeField] [HideInInspector]
    private TriggerType _type = TriggerType.FIRE_ACTION;
    public enum TriggerType
    {
        EMPTY,
        OPEN_URL,
        OPEN_LOCATION,
        FIRE_ACTION
    }

    /// <summary>
    /// Receivers and action keys form two parallel lists: entry i of _targets_AK names the action
    /// for entry i of _targets_AR. Both lists must be added to and removed from together, as
    /// AddToList and RemoveFromList do.
    /// </summary>
    [SerializeField]
    private List<ActionReceiver> _targets_AR;

    [SerializeField]
    private List<string> _targets_AK;

    /// <summary>
    /// Creates the list on first access, so callers never get null even when the serialized field
    /// was never filled.
    /// </summary>
    public List<ActionReceiver> targets_AR
    {
        get
        {
            if (_targets_AR == null)
            {
                _targets_AR = new List<ActionReceiver>();
            }
            return _targets_AR;
        }
    }

    public List<string> targets_AK
    {
        get
        {
            if (_targets_AK == null)
            {
                _targets_AK = new List<string>();
            }
            return _targets_AK;
        }
    }

    [SerializeField] [HideInInspector]
    private string _url = string.Empty;

    [SerializeField] [HideInInspector]
    private string _path = string.Empty;
	
    [SerializeField] [HideInInspector]
    private int _specialField = 0;

    [SerializeField] [HideInInspector]
    private float _timer = 0;

    [SerializeField] [HideInInspector]
    private bool _framed = false;

    [SerializeField] [HideInInspector]
    private bool _isEnabled = true;

    [HideInInspector][SerializeField]
    private bool _webPanelToolbar = true;

    /// <summary>
    /// Panel rectangle as fractions of the screen, with y counted from the top (see OnDrawGizmos);
    /// the default (0, 0, 1, 1) covers the whole screen.
    /// </summary>
    [HideInInspector][SerializeField]
    private Rect _webPanelRect = new Rect(0, 0, 1, 1);

    [SerializeField] [HideInInspector]
    private bool _webPanelPreviewGizmo = true;

    [HideInInspector]
    public UnityEngine.Object scene;

    private PIDialogBox dialogBox;
    /// <summary>
    /// Fetched from PlatformManagerFactory on first use and reused by later open, close, show and
    /// hide calls.
    /// </summary>
    private PIWebPanel webPanel;

    #endregion

    #region EVENTS

    #region EVENT NAMES
	/// <summary>
	/// These strings are the keys of eventsList and the names passed to RaiseEvent. They must match
	/// the const names below, which exist separately because attribute arguments have to be
	/// compile-time constants.
	/// </summary>
	public static readonly string evTriggerEnabled = "Trigger Enabled";
	public static readonly string evTriggerDisabled = "Trigger Disabled";
	public static readonly string evTriggerDispatched = "Trigger Dispatched";
    public static readonly string evWebPanelOpened = "WebPanel Opened";
    public static readonly string evWebPanelClosed = "WebPanel Closed";
    public static readonly string evWebPanelLoadBegan = "WebPanel Load Began";
    public static readonly string evWebPanelError = "WebPanel Error";

    private const string triggerEnabledEventName = "Trigger Enabled";
    private const string triggerEnabledEventDesc = "Description for the <b>Trigger Enabled</b> event.";
    private const string triggerDisabledEventName = "Trigger Disabled";
    private const string triggerDisabledEventDesc = "Description for the <b>Trigger Disabled</b> event.";
    private const string triggerDispatchedEventName = "Trigger Dispatched";
    private const string triggerDispatchedEventDesc = "Description for the <b>Trigger Dispatched</b> event.";
    private const string webPanelOpenedEventName = "WebPanel Opened";
    private const string webPanelOpenedEventDesc = "Description for the <b>WebPanel Opened</b> event.";
    private const string webPanelClosedEventName = "WebPanel Closed";
    private const string webPanelClosedEventDesc = "Description for the <b>WebPanel Closed</b> event.";
    private const string webPanelLoadBeganEventName = "WebPanel Load Began";
    private const string webPanelLoadBeganEventDesc = "Description for the <b>WebPanel Load Began</b> event.";
    private const string webPanelErrorEventName = "WebPanel Error";
    private const string webPanelErrorEventDesc = "Description for the <b>WebPanel Error</b> event.";
    #endregion

    #region EVENTS INVOKERS

    /// <summary>
    /// Backing delegates for the custom event accessors below. They are kept as fields so the class
    /// can pass the current subscribers to RaiseEvent.
    /// </summary>
    private EventHandler<EventArgs> triggerEnabledInvoker; 

    private EventHandler<EventArgs> triggerDisabledInvoker;

    private EventHandler<EventArgs> triggerDispatchedInvoker;

    private EventHandler<EventArgs> webPanelOpenedInvoker;

    private EventHandler<EventArgs> webPanelClosedInvoker;

    private EventHandler<EventArgs> webPanelLoadBeganInvoker;

    private EventHandler<EventArgs> webPanelErrorInvoker;
    #endregion

    #region EVENTS ADDER / REMOVERS
    [SuperTriggerEvent(triggerEnabledEventName, triggerEnabledEventDesc)]
	public event EventHandler<EventArgs> triggerEnabledEvent
    {
        add { triggerEnabledInvoker += value; }
        remove { triggerEnabledInvoker -= value; }
    }
    
    [SuperTriggerEvent(triggerDisabledEventName, triggerDisabledEventDesc)]
    public event EventHandler<EventArgs> triggerDisabledEvent
    {
        add { triggerDisabledInvoker += value; }
        remove { triggerDisabledInvoker -= value; }
    }

    [SuperTriggerEvent(triggerDispatchedEventName, triggerDispatchedEventDesc)]
    public event EventHandler<EventArgs> triggerDispatchedEvent
    {
        add { triggerDispatchedInvoker += value; }
        remove { triggerDispatchedInvoker -= value; }
    }

    [SuperTriggerEvent(webPanelOpenedEventName, webPanelOpenedEventDesc)]
    public event EventHandler<EventArgs> webPanelOpenedEvent
    {
        add { webPanelOpenedInvoker += value; }
        remove { webPanelOpenedInvoker -= value; }
    }

    [SuperTriggerEvent(webPanelClosedEventName, webPanelClosedEventDesc)]
    public event EventHandler<EventArgs> webPanelClosedEvent
    {
        add { webPanelClosedInvoker += value; }
        remove { webPanelClosedInvoker -= value; }
    }

    [SuperTriggerEvent(webPanelLoadBeganEventName, webPanelLoadBeganEventDesc)]
    public event EventHandler<EventArgs> webPanelLoadBeganEvent
    {
        add { webPanelLoadBeganInvoker += value; }
        remove { webPanelLoadBeganInvoker -= value; }
    }

    [SuperTriggerEvent(webPanelErrorEventName, webPanelErrorEventDesc)]
    public event EventHandler<EventArgs> webPanelErrorEvent
    {
        add { webPanelErrorInvoker += value; }
        remove { webPanelErrorInvoker -= value; }
    }
    #endregion

    #endregion

    #region PROPERTIES
	
    // Properties (Inspector)

    private const string typePropertyName = "Type";
    private const string typePropertyDesc = "Description for the <b>Type</b> property.";
	[SuperTriggerProperty(typePropertyName, typePropertyDesc)]
    public TriggerType type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }
	
    private const string urlPropertyName = "URL";
    private const string urlPropertyDesc = "Description for the <b>URL</b> property.";
	[SuperTriggerProperty(urlPropertyName, urlPropertyDesc)]
	public string url
    {
        get
        {
            return _url;
        }
        set
        {
            _url = value;
        }
    }
	
    private const string pathPropertyName = "Path";
    private const string pathPropertyDesc = "Description for the <b>Path</b> property.";
	[SuperTriggerProperty(pathPropertyName, pathPropertyDesc)]
	public string path
    {
        get
        {
            return _path;
        }
        set
        {
            _path = value;
        }
    }
	
	/// <summary>
	/// When set, Awake subscribes OnDispatch to this source's eventsList entry named eventKey. When
	/// null, eventKey is matched against system events and the master-page prefix instead.
	/// </summary>
	[HideInInspector]
	public ActionReceiver eventSource;
	
	[HideInInspector]
	public string eventKey;

    public int specialField
    {
        get
        {
            return _specialField;
        }
        set
        {
            _specialField = value;
        }
    }

    private const string timerPropertyName = "Timer";
    private const string timerPropertyDesc = "Description for the <b>Timer</b> property.";
	[SuperTriggerProperty(timerPropertyName, timerPropertyDesc)]
	public float timer
    {
        get
        {
            return _timer;
        }
        set
        {
            _timer = value;
        }
    }

    private const string framedPropertyName = "Framed";
    private const string framedPropertyDesc = "Description for the <b>Framed</b> property.";
	[SuperTriggerProperty(framedPropertyName, framedPropertyDesc)]
	public bool framed
    {
        get
        {
            return _framed;
        }
        set
        {
            _framed = value;
        }
    }

    private const string isEnabledPropertyName = "Is Enabled";
    private const string isEnabledPropertyDesc = "Description for the <b>Is Enabled</b> property.";
    [SuperTriggerProperty(isEnabledPropertyName, isEnabledPropertyDesc)]
    public bool isEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            _isEnabled = value;
        }
    }

    private const string webPanelToolbarPropertyName = "WebPanel Toolbar";
    private const string webPanelToolbarPropertyDesc = "Description for the <b>WebPanel Toolbar</b> property.";
    [SuperTriggerProperty(webPanelToolbarPropertyName, webPanelToolbarPropertyDesc)]
    public bool webPanelToolbar
    {
        get { return _webPanelToolbar; }
        set { _webPanelToolbar = value; }
    }

    private const string webPanelRectPropertyName = "WebPanel Rect";
    private const string webPanelRectPropertyDesc = "Description for the <b>WebPanel Rect</b> property.";
    [SuperTriggerProperty(webPanelRectPropertyName, webPanelRectPropertyDesc)]
    public Rect webPanelRect
    {
        get { return _webPanelRect; }
        set { _webPanelRect = value; }
    }

    public bool webPanelPreviewGizmo
    {
        get { return _webPanelPreviewGizmo; }
        set { _webPanelPreviewGizmo = value; }
    }

    #endregion

    #region ACTIONS
    private const string resetTimerActionName = "Reset Timer";
	private const string resetTimerActionDesc = "Description for the <b>Reset Timer</b> action.";
	[SuperTriggerAction(resetTimerActionName, resetTimerActionDesc)]
	public void ResetTimer()
	{
		if (IsInvoking(dispatchTimerActionName)) {
            CancelInvoke(dispatchTimerActionName);
            Invoke(dispatchTimerActionName, timer);
        }
    }
	
    private const string cancelTimerActionName = "Cancel Timer";
	private const string cancelTimerActionDesc = "Description for the <b>Cancel Timer</b> action.";
	[SuperTriggerAction(cancelTimerActionName, cancelTimerActionDesc)]
	public void CancelTimer()
	{
		// Drops every pending delayed dispatch; nothing is rescheduled.
		if (IsInvoking (dispatchTimerActionName)) {
			CancelInvoke (dispatchTimerActionName);
		}
	}
	
    private const string enableTriggerActionName = "Enable Trigger";
	private const string enableTriggerActionDesc = "Description for the <b>Enable Trigger</b> action.";
	[SuperTriggerAction(enableTriggerActionName, enableTriggerActionDesc)]
	public void EnableTrigger()
	{
		// The early return makes sure the enabled events are raised only on a real change from
		// disabled to enabled.
		if (isEnabled) {
			return; // Do not fire the Trigger if it's already enabled
		}
		isEnabled = true;
		// Both the named eventsList entry and the subscribers of triggerEnabledEvent are notified.
		RaiseEvent(evTriggerEnabled);
		RaiseEvent(triggerEnabledInvoker);
	}
	
    private const string disableTriggerActionName = "Disable Trigger";
	private const string disableTriggerActionDesc = "Description for the <b>Disable Trigger</b> action.";
	[SuperTriggerAction(disableTriggerActionName, disableTriggerActionDesc)]
	public void DisableTrigger()
	{
		if (!isEnabled) {
			return; // Do not fire the Trigger if it's already disabled
		}
		isEnabled = false;
        // Pending delayed dispatches are cancelled so that nothing queued before disabling fires
        // later.
        CancelInvoke(dispatchTimerActionName);
		RaiseEvent(evTriggerDisabled);
		RaiseEvent(triggerDisabledInvoker);
    }
    
    private const string dispatchActionName = "Dispatch Now";
	private const string dispatchActionDesc = "Description for the <b>Dispatch Now</b> action.";
	[SuperTriggerAction(dispatchActionName, dispatchActionDesc)]
	public void Dispatch()
	{
        // Checked when Dispatch runs, so a direct call or the "Dispatch Now" action does nothing
        // while the trigger is disabled.
        if (!isEnabled)
        {
            return; // Do not fire the Trigger if it's disabled
        }
        // Records whether anything was opened or fired; the dispatched events are raised only when
        // it is true.
        bool done = false;

        switch (type)
		{
		case TriggerType.OPEN_URL:

			if (!string.IsNullOrEmpty(url))
            {
                string myUrl = url.Trim();
                // A URL written as an expression is replaced by its evaluated result before it is
                // opened.
                if (ExpressionEvaluator.instance.IsValidExpression(myUrl))
                {
                    UnifyDebugger.Log("Evaluating URL: " + myUrl);
                    string result;
                    ExpressionEvaluator.instance.Evaluate(myUrl, out result);
                    UnifyDebugger.Log("Evaluated to: " + result);
                    myUrl = result;
                }
    
    			// Framed URLs open in the platform web panel at webPanelRect. WebPanelStatus is
    			// passed as the callback that later reports load, show, hide and error states.
    			if(framed) {
                    if(webPanel == null) {
    				    webPanel = PlatformManagerFactory.GetWebPanel();
                    }
                    webPanel.OpenPanel(myUrl, webPanelRect, webPanelToolbar, WebPanelStatus);
    			} else {
    				// In the web player the URL is placed inside a single-quoted JavaScript
    				// string. Backslashes are doubled first and single quotes escaped afterwards,
    				// so it's becomes it\'s. Escaping quotes first would let the backslash
    				// doubling turn \' into \\'.
    				if (Application.isWebPlayer)
    					Application.ExternalEval ("window.open('" + (myUrl ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "','_blank');");	// HTML5 Embed
    				else
                        Application.OpenURL(myUrl);
    			}
    			
    			// Set as soon as the URL has been handed off; panel load failures arrive later
    			// through WebPanelStatus.
    			done = true;
    		} else {
                // An empty URL only logs a warning, so no dispatched event is raised.
                UnifyDebugger.LogWarning("Trigger: Invalid empty URL", gameObject);
    		}
			
			break;
		case TriggerType.OPEN_LOCATION:
			
			if (!string.IsNullOrEmpty(path)) {
                // Without an AppController instance there is no navigation, and only a message is
                // logged.
                if (AppController.instance != null)
                {
                    // In fade mode the camera fade starts first, and the location opens after the
                    // fade time plus 0.1 seconds; with a 0.5 second fade, OnFadeInComplete runs
                    // 0.6 seconds later. Invoke calls it by name, so the method must keep that
                    // name.
                    if(MasterData.PageChangeMode == MasterData.PageChangeModeEnum.Fade) {
                        CameraFadeController.instance.DoFade();
                        Invoke("OnFadeInComplete", MasterData.PageChangeFadeTime + 0.1f);
                    } else {
                        OnFadeInComplete();
                    }
					
					// Set once navigation has been started or scheduled, before OpenLocation
					// reports whether the path is valid.
					done = true;
                }
                else
                {
                    UnifyDebugger.Message("Trigger: Open Location: " + path + " not available in editor");
                }
            } else {
                UnifyDebugger.LogWarning("Trigger: Invalid empty Location", gameObject);
            }
			
			break;
		case TriggerType.FIRE_ACTION:
    
            if (targets_AR.Count > 0) {
                for (int i = 0; i < targets_AR.Count; i++) {
					// The action key is read at the same index as its receiver.
					string action = targets_AK[i];
                    bool delayedInput = false;
                    try {

                        // if the target is SYSTEM
                        if (action.StartsWith(SystemActions.prefix) && systemActions != null) {
                            targets_AR[i] = systemActions;
                        }
                        
                        // if the target is MP
                        if (action.StartsWith(MasterPageActions.prefix) && AppController.CurrentChapter != null && AppController.CurrentChapter.data.chapter.masterPage != null && AppController.CurrentChapter.data.chapter.masterPage.PageTransform != null) {
                            // For a master-page key the prefix is stripped, so a key made of the
                            // prefix followed by Open becomes Open. All EventHubComponents under
                            // the current master page, inactive ones included, are searched. The
                            // first whose eventsList contains the stripped key replaces the stored
                            // target.
                            action = action.Remove(0, MasterPageActions.prefix.Length);
                            delayedInput = true;
                            EventHubComponent[] eventHubsArray = AppController.CurrentChapter.data.chapter.masterPage.PageTransform.GetComponentsInChildren<EventHubComponent>(true);
                            for(int j = 0; j<eventHubsArray.Length; j++) {
                                if(eventHubsArray[j].eventsList.ContainsKey(action)) {
                                    targets_AR[i] = eventHubsArray[j];
                                    break;
                                }
                            }
                        }
                        
                        // Uniform targets (fix null targets)
                        if (targets_AR[i] == null)
                            continue;
                                

                        // Master-page keys go to the hub's NotifyInput with the stripped key;
                        // every other target gets FireAction with the full key.
                        if(!delayedInput) {
                            targets_AR[i].FireAction(action);
                        } else {
                            EventHubComponent comp = targets_AR[i] as EventHubComponent;
                            comp.NotifyInput(action);
                        }

                        // One successful target is enough for the dispatched event to be raised.
                        done = true;

                    } catch (Exception e) {
                        // A failure on one target is logged, and the loop goes on with the next
                        // target.
                        UnifyDebugger.LogError("Trigger Dispatch error for \"" + action + "\": "+ e.Message + "\n" + e.StackTrace);
                    }
                }
            } else {
                // An empty target list only logs a warning.
                UnifyDebugger.LogWarning("Trigger: Missing Target", gameObject);
            }
			break;
		}
		
		if(done) {
			RaiseEvent(evTriggerDispatched);
        	RaiseEvent(triggerDispatchedInvoker);
        }
    }
	
    private const string dispatchTimerActionName = "Dispatch";
	private const string dispatchTimerActionDesc = "Description for the <b>Dispatch</b> action.";
    /// <summary>
    /// Method to dispatch the trigger after the timer expires.
    /// </summary>
	[SuperTriggerAction(dispatchTimerActionName, dispatchTimerActionDesc)]
	public void DispatchTimer()
	{
		// Does not dispatch at once: OnDispatch schedules Dispatch after timer seconds, so with
		// timer set to 2 the trigger fires two seconds after this call.
		OnDispatch(null, null);
		return;
	}

    private const string closeWebPanelActionName = "Close WebPanel";
    private const string closeWebPanelActionDesc = "Description for the <b>Close WebPanel</b> action.";
    /// <summary>
    /// Close the web panel.
    /// </summary>
    [SuperTriggerAction(closeWebPanelActionName, closeWebPanelActionDesc)]
    public void CloseWebPanel()
    {
        // Fetches the panel if this trigger never opened one, so close, show and hide work before
        // any OPEN_URL dispatch.
        if (webPanel == null) webPanel = PlatformManagerFactory.GetWebPanel();

        webPanel.ClosePanel();
    }

    private const string showWebPanelActionName = "Show WebPanel";
    private const string showWebPanelActionDesc = "Description for the <b>Show WebPanel</b> action.";
    /// <summary>
    /// Show the web panel.
    /// </summary>
    [SuperTriggerAction(showWebPanelActionName, showWebPanelActionDesc)]
    public void ShowWebPanel()
    {
        if (webPanel == null) webPanel = PlatformManagerFactory.GetWebPanel();

        webPanel.ShowPanel();
    }

    private const string hideWebPanelActionName = "Hide WebPanel";
    private const string hideWebPanelActionDesc = "Description for the <b>Hide WebPanel</b> action.";
    /// <summary>
    /// Hide the web panel.
    /// </summary>
    [SuperTriggerAction(hideWebPanelActionName, hideWebPanelActionDesc)]
    public void HideWebPanel()
    {
        if (webPanel == null) webPanel = PlatformManagerFactory.GetWebPanel();

        webPanel.HidePanel();
    }

    #endregion

    private void Awake() {
		// Base initialization runs before the event subscriptions below.
		base.Awake();
		
		// Subscribes according to eventKey. A key missing from eventSource.eventsList makes the
		// indexer throw KeyNotFoundException, which the catch below logs.
		if (!string.IsNullOrEmpty(eventKey))
		{
            try
            {
    			if(eventSource != null) {
    				Dictionary<string, EventHandler<EventArgs>> eventsList = eventSource.eventsList;
    				// The stored delegate is read, combined with OnDispatch and written back into
    				// the source's dictionary; OnDestroy removes it the same way.
    				eventsList[eventKey] += OnDispatch;
    			} else {
                    // Page open and close both use PageChange, and OnDispatchSystem filters by
                    // page and state. NavController is preferred, and LessonAppController is used
                    // only when no NavController instance exists.
                    if (eventKey == SystemEvents.evPageOpened || eventKey == SystemEvents.evPageClosed)
                    {
                        if (NavController.instance != null)
                        {
                            NavController.instance.PageChange += OnDispatchSystem;
                        }
                        else if (LessonAppController.instance != null)
                        {
                            LessonAppController.instance.PageChange += OnDispatchSystem;
                        }
                    }
                    else if (eventKey == SystemEvents.evProgressGroupsCompleted)
                    {
    			        // These are static events, so they keep a reference to this trigger until
    			        // OnDestroy unsubscribes it.
    			        ProgressBehaviour.groupsCompletedEvent += OnDispatch;
                    }
                    else if (eventKey == SystemEvents.evProgressChanged)
                    {
    			        ProgressBehaviour.progressChangedEvent += OnDispatch;
                    }
                    else if (eventKey.StartsWith(MasterPageActions.prefix) && AppController.CurrentChapter != null && AppController.CurrentChapter.data.chapter.masterPage != null)
                    {
                        // Only the hub is looked up here: the first one whose outputDispatchList
                        // contains the stripped key. Subscription waits for OnEnable so it follows
                        // enable and disable. If no hub matches, eventHubMP stays null and nothing
                        // is subscribed.
                        string action = eventKey.Remove(0, MasterPageActions.prefix.Length);
                        EventHubComponent[] eventHubsArray = AppController.CurrentChapter.data.chapter.masterPage.PageTransform.GetComponentsInChildren<EventHubComponent>(true);
                        eventHubMP = null;
                        for (int j = 0; j<eventHubsArray.Length; j++) {
                            if(eventHubsArray[j].outputDispatchList.ContainsKey(action)) {
                                eventHubMP = eventHubsArray[j];
                                break;
                            }
                        }
                    }
    			}
            } catch (Exception e) {
                UnifyDebugger.LogError("Error while registering event \"" + eventKey + "\" ("+eventSource+"): " + e.Message + "\n" + e.StackTrace);
            }
		}
	}

    private EventHubComponent eventHubMP = null;
    /// <summary>
    /// Unity calls Awake before the first OnEnable, so eventHubMP is already resolved here. Each
    /// re-enable subscribes again, and OnDisable removes that subscription.
    /// </summary>
    private void OnEnable()
    {
        if (eventKey.StartsWith(MasterPageActions.prefix) && eventHubMP != null)
        {
            string action = eventKey.Remove(0, MasterPageActions.prefix.Length);
            Dictionary<string, EventHandler<EventArgs>> eventsList = eventHubMP.outputDispatchList;
            eventsList[action] += OnDispatch;
        }
    }

    private void OnDisable()
    {
        if (eventKey.StartsWith(MasterPageActions.prefix) && eventHubMP != null)
        {
            string action = eventKey.Remove(0, MasterPageActions.prefix.Length);
            Dictionary<string, EventHandler<EventArgs>> eventsList = eventHubMP.outputDispatchList;
            eventsList[action] -= OnDispatch;
        }

        // Outside the editor, disabling the object closes the platform web panel.
        if (!Application.isEditor)
        {
            CloseWebPanel();
        }
    }

    SystemActions systemActions;
    /// <summary>
    /// Runs after Awake. The SystemActions instance is looked up once, and Dispatch uses it for
    /// system-prefixed actions.
    /// </summary>
    void Start()
    {
        systemActions = FindObjectOfType(typeof(SystemActions)) as SystemActions;
    }

    /// <summary>
    /// Undoes Awake's subscriptions. The master-page subscription is removed in OnDisable, which
    /// Unity calls before OnDestroy for an enabled component. Any exception, such as a missing key,
    /// is ignored so teardown continues.
    /// </summary>
    void OnDestroy()
	{
		try
        {
			// remove myself/trigger from event
			if(!string.IsNullOrEmpty(eventKey))
			{
    			if(eventSource != null) {
    				Dictionary<string, EventHandler<EventArgs>> eventsList = eventSource.eventsList;
    				eventsList[eventKey] -= OnDispatch;
    			} else {
                    if (eventKey == SystemEvents.evPageOpened || eventKey == SystemEvents.evPageClosed)
                    {
                        if (NavController.instance != null)
                        {
                            NavController.instance.PageChange -= OnDispatchSystem;
                        }
                        else if (LessonAppController.instance != null)
                        {
                            LessonAppController.instance.PageChange -= OnDispatchSystem;
                        }
                    }
                    else if (eventKey == SystemEvents.evProgressGroupsCompleted)
                    {
    			        ProgressBehaviour.groupsCompletedEvent -= OnDispatch;
    		        }
                    else if (eventKey == SystemEvents.evProgressChanged)
                    {
    			        ProgressBehaviour.progressChangedEvent -= OnDispatch;
    		        }
    			}
            }
        } catch(Exception) {
            
        }
	}

    /// <summary>
    /// Appends to both lists so the receiver and its key share an index.
    /// </summary>
    public void AddToList(ActionReceiver target, string actionKey)
    {
        targets_AR.Add(target);
		targets_AK.Add(actionKey);
    }

    /// <summary>
    /// Removes the same index from both lists. An index out of range throws on the first list
    /// before the second one changes, so the lists stay aligned.
    /// </summary>
    public void RemoveFromList(int i)
    {
        targets_AR.RemoveAt(i);
		targets_AK.RemoveAt(i);
    }
    
    public void SetURL(string url)
    {
        type = TriggerType.OPEN_URL;
        this.url = url;
    }

    public void SetLocation(string path)
    {
        type = TriggerType.OPEN_LOCATION;
        this.path = path;
    }

    /// <summary>
    /// Replaces every target with a single receiver and key pair. The eventSource subscription is
    /// made in Awake, so a source set after Awake is not subscribed by this call.
    /// </summary>
    public void SetAction(ActionReceiver eventSource, ActionReceiver target, string actionKey)
    {
        type = TriggerType.FIRE_ACTION;

        this.eventSource = eventSource;

        targets_AR.Clear();
        targets_AK.Clear();
        AddToList(target, actionKey);
    }

    /// <summary>
    /// Each call queues a separate delayed Dispatch, so two events within the delay give two
    /// dispatches unless ResetTimer or CancelTimer collapses or drops them. Sender and arguments
    /// are ignored.
    /// </summary>
    public void OnDispatch(object sender, EventArgs e)
    {
		Invoke(dispatchTimerActionName, timer);
    }
	
	public void OnDispatchSystem(object sender, PageChangeEventArgs args) {
		// Ignores page changes that carry no page or lesson.
		if(args == null || args.Page == null || args.Page.Lesson == null) {
			return;
		}
		
		// if event doesn't originate from the right page (chapter) OR (side)page do nothing
		if(myComponent.lesson != args.Page.Lesson.Unit || myComponent.pageNum != args.Page.PageNum || myComponent.isHPage != args.Page.isSidePage) {
			return;
		}
		
		// dispatch only when correct system event are fired
		if(eventKey == SystemEvents.evPageOpened && args.state == PageChangeEventArgs.PageChangeState.OPEN) {
			OnDispatch(null, null);
		} else if(eventKey == SystemEvents.evPageClosed && args.state == PageChangeEventArgs.PageChangeState.CLOSE) {
			OnDispatch(null, null);
		}
	}

    public override string name
    {
        get
        {
            return "Trigger";
        }
    }

    public override string description
    {
        get
        {
            return GetTriggerDescription();
        }
    }

    #region ACTIONS UPDATER

    /// <summary>
    /// Builds the label from the current type: the URL or path as is, or a bracketed target and
    /// action for FIRE_ACTION. A missing URL or path gives an empty string.
    /// </summary>
    private string GetTriggerDescription()
    {
        string description = string.Empty;

        switch (type)
        {
            case TriggerType.OPEN_URL:
                if (!string.IsNullOrEmpty(url))
                {
                    description = url;
                }
                break;
            case TriggerType.OPEN_LOCATION:
                if (!string.IsNullOrEmpty(path))
                {
                    description = path;
                }
                break;
            case TriggerType.FIRE_ACTION:
                if (targets_AR.Count == 0)
                {
                    description = "[" + TextManager.GetText("None") + " -> " + TextManager.GetText("None") + "]";
                }
                else if (targets_AR.Count == 1)
                {
                    if (targets_AR[0] != null)
                    {
                        // Uses the target itself when it is a BaseComponent, otherwise the
                        // BaseComponent on the same object.
                        BaseComponent btmp = targets_AR[0] as BaseComponent;
                        if (btmp == null)
                        {
                            btmp = targets_AR[0].GetComponent<BaseComponent>();
                        }
                        // Prefers the identifier over the localized name. With identifier Btn and
                        // key Play the result is "[Btn -> " plus the localized Play plus "]".
                        description = "[" + (!string.IsNullOrEmpty(btmp.identifier) ? btmp.identifier : TextManager.GetText(btmp.name)) + " -> " + (!string.IsNullOrEmpty(targets_AK[0]) ? TextManager.GetText(targets_AK[0]) : TextManager.GetText("None")) + "]";
                    }
                    else
                    {
                        description = "[" + TextManager.GetText("None") + " -> " + TextManager.GetText("None") + "]";
                    }
                }
                else
                {
                    // With two or more targets only a localized "Various" is shown between
                    // asterisks.
                    description = "*" + TextManager.GetText("Various") + "*";
                }
                break;
        }

        return description;
    }

    #endregion

     #region ACTIONSLIST + EVENTSLIST

    /// <summary>
    /// Created on first access. The "Dispatch" action maps to DispatchTimer, which waits for the
    /// timer, while "Dispatch Now" maps to Dispatch, which fires immediately.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (this._actionsList == null)
            {
                this._actionsList = new Dictionary<string, Action>()
				{	
					{ resetTimerActionName, ResetTimer },
					{ cancelTimerActionName, CancelTimer },
					{ enableTriggerActionName, EnableTrigger },
					{ disableTriggerActionName, DisableTrigger },
					{ dispatchTimerActionName, DispatchTimer},
                    { dispatchActionName, Dispatch },
					{ closeWebPanelActionName, CloseWebPanel },
					{ showWebPanelActionName, ShowWebPanel },
					{ hideWebPanelActionName, HideWebPanel },
				};
            }
            return this._actionsList;
        }
    }

    /// <summary>
    /// Callback given to OpenPanel. Each listed status raises its named entry and its subscribers;
    /// any other status is only logged.
    /// </summary>
    private void WebPanelStatus(PIWebPanel.PanelStatus status)
    {
        UnifyDebugger.Log("PanelStatus: " + status);
        switch (status)
        {
            case PIWebPanel.PanelStatus.LOAD_BEGAN:
				RaiseEvent(evWebPanelLoadBegan);
                RaiseEvent(webPanelLoadBeganInvoker);
                break;
            case PIWebPanel.PanelStatus.SHOW: 
                RaiseEvent(evWebPanelOpened);
                RaiseEvent(webPanelOpenedInvoker);
                break;
            case PIWebPanel.PanelStatus.HIDE: 
                RaiseEvent(evWebPanelClosed);
                RaiseEvent(webPanelClosedInvoker);
                break;
            case PIWebPanel.PanelStatus.ERROR: 
                RaiseEvent(evWebPanelError);
                RaiseEvent(webPanelErrorInvoker);
                break;
        }
    }
	
    private void OnFadeInComplete() {
        // Runs after the fade or directly. If the path cannot be opened, the fade that Dispatch
        // started is cancelled.
        if(!AppController.instance.OpenLocation(path)) {
            UnifyDebugger.LogWarning("Trigger: Invalid Location: " + path, gameObject);
			if(MasterData.PageChangeMode == MasterData.PageChangeModeEnum.Fade) {
            	CameraFadeController.instance.CancelFade();
			}
        }
    }

    /// <summary>
    /// Opens the path directly: no fade, no isEnabled check and no dispatched event.
    /// </summary>
    public void DispatchFromMenu() {
        if(!AppController.instance.OpenLocation(path)) {
            UnifyDebugger.LogWarning("Invalid Location: " + path);
        }
    }

    /// <summary>
    /// Created on first access. Entries start as null and are keyed by the ev* names, which Awake
    /// on other triggers looks up through eventKey.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (this._eventsList == null)
            {
                this._eventsList = new Dictionary<string, EventHandler<EventArgs>>()
				{	
					{ evTriggerEnabled, null },
                    { evTriggerDisabled, null },
                    { evTriggerDispatched, null },
                    { evWebPanelOpened, null },
                    { evWebPanelClosed, null },
                    { evWebPanelLoadBegan, null },
                    { evWebPanelError, null },
				};
            }
            return this._eventsList;
        }
    }

    #endregion

    #region GIZMOS
    void OnDrawGizmos()
    {
        // Only framed URL triggers with the preview flag draw a panel preview.
        if (type == TriggerType.OPEN_URL && framed && webPanelPreviewGizmo)
        {
            if (AppController.mainCameraInUse == null)
            {
                UnifyDebugger.LogError("Camera main is null");
				return;
            }
            
            // Drawing happens in the page's local space, so the preview follows the page
            // transform.
            Gizmos.matrix = myComponent.GetPage().transform.localToWorldMatrix;
            Gizmos.color = new Color(0, 0, 0.5f, 0.5f);

            // Screen size in world units from the orthographic camera. With orthographic size 5
            // and aspect 1.6 the screen is 16 by 10.
            Vector2 screenSize = new Vector2(AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2, AppController.mainCameraInUse.orthographicSize * 2);
            Rect r = new Rect();
            r.width = webPanelRect.width * screenSize.x;
            r.height = webPanelRect.height * screenSize.y;
            // Converts the top-left-based fractions to a rect centred on the origin. With a 16 by
            // 10 screen and webPanelRect (0.5, 0, 0.5, 0.5), the width is 8 and the height 5. x is
            // 8 − 8 = 0, and y is −5 + 0.5 × 10 = 0, which gives the top-right quarter.
            r.x = 0 + webPanelRect.x * screenSize.x - screenSize.x / 2;
            r.y = 0 - webPanelRect.y * screenSize.y - screenSize.y / 2 + (1 - webPanelRect.height) * screenSize.y;

            // The cube sits 50 units in front of the camera along z and is one unit deep.
            Vector3 pos = new Vector3(r.center.x, r.center.y, AppController.mainCameraInUse.transform.position.z + 50);
            Vector3 size = new Vector3(r.size.x, r.size.y, 1);
            Gizmos.DrawCube(pos, size);

        }
    }
    #endregion
}

using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

/// <summary>
/// Main class of Super Triggers.
/// </summary>
public class SuperTriggerBehaviour : BaseBehaviour {

	/// <summary>
	/// How a condition comparison should be made.
	/// </summary>
	public enum ComparisonType {
		EQUAL,
		NOT_EQUAL,
		GREATER,
		EQUAL_GREATER,
		LESSER,
		EQUAL_LESSER,
		CONTAIN,
		NOT_CONTAIN
	}

	/// <summary>
	/// Display names for comparison types. <see cref="SuperTriggerBehaviour.ComparisonType"/>
	/// </summary>
	public static readonly string[] comparisonTypeNames = new string[] { "Equal", "Not Equal", "Greater", "Equal or Greater", "Lesser", "Equal or Lesser", "Contain", "Not Contain"};

	//	Behaviour mandatory declarations
	#region Behaviour

	public override string name {
		get { return "Super Trigger"; }
	}

	public override string description {
		get { return GetTriggerDescription(); }
	}

	public override void OnAdd() {
		base.OnAdd();
	}

	public override void OnDestroying() {
		base.OnDestroying();
	}

	#endregion

	//	Behaviour's Actions list (SuperTriggerAction attributes enabled)
	#region ActionsList

	private const string enabledPropertyName = "Enabled";
	private const string enabledPropertyDesc = "Description for the <b>Enabled</b> property.";

	private const string dispatchActionName = "Dispatch";
	private const string dispatchActionDesc = "Dispatches the trigger, ignoring or not the configured conditions.";
	private const string dispatchActionParam0 = "Ignore Conditions";

	private const string enableActionName = "Enable Trigger";
	private const string enableActionDesc = "Enables or disables the trigger.";
	private const string enableActionParam0 = "Enabled";

	/// <summary>
	/// Whether the trigger is enabled.
	/// <para></para>
	/// An additional property can be added using SuperTriggerProperty attribute.
	/// </summary>
	[SuperTriggerProperty(enabledPropertyName, enabledPropertyDesc)]
	public bool isEnabled {
		get { return _isEnabled; }
		set { _isEnabled = value; }
	}

	[SerializeField, HideInInspector]
	private bool _isEnabled = true;

	/// <summary>
	/// Action that changes the value of <see cref="SuperTriggerBehaviour.isEnabled"/> property.
	/// </summary>
	[SuperTriggerAction(enableActionName, enableActionDesc, new string[] { enableActionParam0 })]
	public virtual void SetEnabled(bool value) {
		isEnabled = value;
	}

	/// <summary>
	/// Action that dispatches the trigger. If trigger event does not have conditions then it is not analized.
	/// </summary>
	[SuperTriggerAction(dispatchActionName, dispatchActionDesc, new string[] { dispatchActionParam0 })]
	public void Dispatch(bool ignoreConditions = false) {

		// A disabled trigger ignores every dispatch, including the forced one with
		// ignoreConditions set.
		if(!isEnabled) {
			return;
		}

		bool validInvoke = true;

		if(!ignoreConditions) {

			// With no event or with conditions switched off, the trigger always runs its actions.
			if(triggerEvent != null && triggerEvent.useCondition) {
				validInvoke = triggerEvent.RunComparison();
			}
		}

		if(!validInvoke) {
			return;
		}

		// Each action chain is isolated: an exception in one is logged and the remaining chains
		// still run.
		foreach(SuperTriggerActionArray actionArray in triggerActions) {

            if(actionArray != null && actionArray.actionTree != null ) {

                try {
                    actionArray.actionTree.Invoke();
                }
                catch (Exception e) {
                    UnifyDebugger.LogError("Error while invoking Action: " + e.Message + "\n" + e.StackTrace, this.gameObject);
                }
            }
		}

		// Both the named event and the invoker are raised after all actions, even when every
		// action failed.
		RaiseEvent(dispatchedEventName);
        RaiseEvent(dispatchedInvoker);
	}

	/// <summary>
	/// Actions available by name.
	/// </summary>
	public override Dictionary<string, Action> actionsList {
		get {
			// Built once and cached, so later changes to the action set are not reflected.
			if(_actionsList == null) {
				Dictionary<string, Action> actions = new Dictionary<string, Action>();
				// Only Dispatch is exposed by name, and it always honours the conditions.
				actions.Add(dispatchActionName, () => Dispatch(false));
				_actionsList = actions;
			}
			return _actionsList;
		}
	}

	#endregion

	//	Behaviour's Events list (SuperTriggerEvent events enabled)
	#region EventsList

	private const string dispatchedEventName = "Trigger Dispatched";
	private const string dispatchedEventDesc = "Trigger was dispatched for configured event.";

	//	Invokers
	private EventHandler<EventArgs> dispatchedInvoker;
	private EventHandler<EventArgs> pageOpenedInvoker;
	private EventHandler<EventArgs> pageClosedInvoker;

    /// <summary>
    /// Event raised when the trigger is dispatched.
    /// </summary>
    [SuperTriggerEvent(dispatchedEventName, dispatchedEventDesc)]
	public event EventHandler<EventArgs> dispatchedEvent {

		add { dispatchedInvoker += value; }
		remove { dispatchedInvoker -= value; }
	}

    /// <summary>
    /// Event for when a page is opened.
    /// </summary>
	[SuperTriggerPageOpenedEventAnchor]
    public event EventHandler<EventArgs> pageOpenedEvent {
        add { pageOpenedInvoker += value; }
        remove { pageOpenedInvoker -= value; }
    }

    /// <summary>
    /// Event for when a page is closed.
    /// </summary>
    [SuperTriggerPageClosedEventAnchor]
    public event EventHandler<EventArgs> pageClosedEvent {
        add { pageClosedInvoker += value; }
        remove { pageClosedInvoker -= value; }
    }

	/// <summary>
	/// Events available by name.
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList {
		get {
			if(_eventsList == null) {
				Dictionary<string, EventHandler<EventArgs>> events = new Dictionary<string, EventHandler<EventArgs>>();
				// The handler is stored as null here; subscribers are held by dispatchedInvoker
				// instead.
				events.Add(dispatchedEventName, null);
				_eventsList = events;
			}
			return _eventsList;
		}
	}

    #endregion

    //	Trigger controller
    #region Trigger

    [SerializeField]
	public SuperTriggerEvent triggerEvent;

    //	Event's reflection information and handler
    private EventInfo eventInfo = null;
	private EventHandler<EventArgs> triggerEventHandler;

	//	Multiple actions can be triggered by a list of objects
	[SerializeField]
	public List<SuperTriggerActionArray> triggerActions = new List<SuperTriggerActionArray>();

    /// <summary>
    /// Awake method.
    /// </summary>
	private new void Awake() {

		base.Awake();

		// An event with no source object description or no member key is treated as unconfigured.
		if(triggerEvent == null || triggerEvent.eventSource == null
			|| string.IsNullOrEmpty(triggerEvent.eventSource.key)) {
			triggerEvent = null;
		}

		if(triggerEvent == null) {
			UnifyDebugger.LogWarning("SuperTrigger has no event source configured.", this.gameObject);
		}
		else {

			// The delegate is created once and kept so OnDisable can remove the same instance
			// OnEnable added.
			triggerEventHandler = OnEventReceived;

			// Built without cloning, so the runtime tree shares data sources with the serialized
			// event.
			triggerEvent = triggerEvent.ToTree(false);

			try {
				eventInfo = triggerEvent.eventSource.TryGetType().GetEvent(
					triggerEvent.eventSource.key, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			}
			catch(Exception e) {
				UnifyDebugger.LogError("Error while generating Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
			}
		}

		//	Handling special case for page opened and page closed events
		if(eventInfo != null) {

			// Only a single SuperTriggerEventAttribute is considered; events with none or several
			// skip the page remapping.
			object[] customAttributes = eventInfo.GetCustomAttributes(typeof(SuperTriggerEventAttribute), false);

			if(customAttributes.Length == 1) {

				Type attributeType = null;

				SuperTriggerEventAttribute attribute = customAttributes.FirstOrDefault() as SuperTriggerEventAttribute;
				// Page events are matched by display name, so these strings must equal the names
				// used on those attributes.
				if(attribute.name == "Page Opened") {
					attributeType = typeof(SuperTriggerPageOpenedEventAnchorAttribute);
				}
				else if(attribute.name == "Page Closed") {
					attributeType = typeof(SuperTriggerPageClosedEventAnchorAttribute);
				}

				//	Check if user has added an event that uses the given attribute and 
				//	unify the implementation for mapping and hooking the events.
				if(attributeType != null) {

					// Only public instance events are searched, so a non-public anchored event is
					// never picked up.
					foreach(EventInfo eventInfo_ in this.GetType().GetEvents(BindingFlags.Instance | BindingFlags.Public)) {

						if(Attribute.GetCustomAttribute(eventInfo_, attributeType) != null) {

							// Redirects the source onto this behaviour, so the page event is
							// raised by OnPageChanged rather than by the original object.
							triggerEvent.eventSource.obj = this;
							triggerEvent.eventSource.objType = this.GetType().ToString();
							triggerEvent.eventSource.key = eventInfo_.Name;

							break;
						}
					}

					// Re-resolved because the source now points to this type and a different key.
					try {
						eventInfo = triggerEvent.eventSource.TryGetType().GetEvent(
                            triggerEvent.eventSource.key, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					}
					catch(Exception e) {
						UnifyDebugger.LogError("Error while generating Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
					}
				}
			}
		}

		//	We also validate all the trigger actions
		for(int i = 0; i < triggerActions.Count; i++) {

			if(triggerActions[i] != null) {
				// Trees are rebuilt from the nodes on every Awake; null entries are left without a
				// tree.
				triggerActions[i].actionTree = triggerActions[i].ToTree(false);
			}
		}
	}

    /// <summary>
    /// OnEnable method.
    /// </summary>
	private void OnEnable() {

		try {
			if(eventInfo != null) {
				// Subscribed through reflection because the event's declaring type is only known
				// at run time.
				eventInfo.GetAddMethod().Invoke(triggerEvent.eventSource.obj, new object[] { triggerEventHandler });
			}
		}
		catch(Exception e) {
            UnifyDebugger.LogError("Error while registering to Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
        }

        // NavController takes priority; OnDisable uses the same order so it removes the handler
        // from the controller it was added to.
        if(NavController.instance != null) {
            NavController.instance.PageChange += OnPageChanged;
        }
        else if(LessonAppController.instance != null) {
            LessonAppController.instance.PageChange += OnPageChanged;
        }
	}

    /// <summary>
    /// OnDisable method.
    /// </summary>
	private void OnDisable() {

		try {
			if(eventInfo != null) {
				eventInfo.GetRemoveMethod().Invoke(triggerEvent.eventSource.obj, new object[] { triggerEventHandler });
			}
		}
		catch(Exception e) {
            UnifyDebugger.LogError("Error while unregistering from Event: " + e.Message + "\n" + e.StackTrace, this.gameObject);
        }

        if (NavController.instance != null) {
            NavController.instance.PageChange -= OnPageChanged;
        }
        else if (LessonAppController.instance != null) {
            LessonAppController.instance.PageChange -= OnPageChanged;
        }
	}

    /// <summary>
    /// Handler for the configured event.
    /// </summary>
	private void OnEventReceived(object sender, EventArgs args) {
		// Goes through the full checks, so conditions apply to events received from the source.
		Dispatch();
	}

    /// <summary>
    /// Handler for when a page is changed.
    /// </summary>
	public void OnPageChanged(object sender, PageChangeEventArgs args) {

		// Page changes with missing page or lesson data are ignored.
		if(args == null || args.Page == null || args.Page.Lesson == null) {
            return;
		}

		// Only changes to the page that owns this trigger fire the page events.
		if(myComponent.lesson != args.Page.Lesson.Unit || myComponent.pageNum != args.Page.PageNum || myComponent.isHPage != args.Page.isSidePage) {
			return;
		}

        if(args.state == PageChangeEventArgs.PageChangeState.OPEN) {

            if(pageOpenedInvoker != null) {
                pageOpenedInvoker(this, EventArgs.Empty);
            }
        }
        else if(args.state == PageChangeEventArgs.PageChangeState.CLOSE) {

            if (pageClosedInvoker != null) {
                pageClosedInvoker(this, EventArgs.Empty);
            }
        }
    }

    #endregion

    /// <summary>
    /// Update the trigger's event and dispatched action.
    /// </summary>
    public void SetTrigger(SuperTriggerDataSource eventSource, SuperTriggerDataSource actionSource) {

        // The sources are cloned so later edits to the caller's objects do not alter this trigger.
        triggerEvent = new SuperTriggerEvent();
        triggerEvent.eventSource = eventSource.Clone();

        triggerActions = new List<SuperTriggerActionArray>();
        // Creates a single action with key 0 as root (parent -1) and no parameters.
        triggerActions.Add(new SuperTriggerActionArray(new SuperTriggerActionNode[] { new SuperTriggerActionNode(actionSource.Clone(), 0, -1) }));

        // Unsubscribes from the old event before Awake resolves the new one, then subscribes
        // again.
        OnDisable();
        Awake();
        OnEnable();
    }

    /// <summary>
    /// Gets the string property with the trigger (event) description.
    /// </summary>
    private string GetTriggerDescription() {

		string description = string.Empty;

		return description;
	}
}

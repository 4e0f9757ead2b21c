/*
 * Coordinates the UI buttons listed in a group so they can be restarted together. itemList is
 * built once from the group's objects, keeping the UIButtonComponent of each one that is managed,
 * or of every one found outside play mode. RestartButtons returns every button except the given
 * source to its first state, and raises change-started before and change-finished after.
 * RestartAllButtons restarts all of them and then raises the restart notification. The restart
 * action is reachable both by name through actionsList and through the SuperTriggerAction
 * attribute that reflection-based lookup reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButtonGroupingManager : BaseGroupingManager {

    #region values

    private const string restartAllButtonsActionName = "Restart all Buttons";
    private const string restartAllButtonsActionDesc = "Restart all Buttons to their first states";

    private const string allImagesHiddenEventName = "Buttons Restarted";
    private const string allImagesHiddenEventDesc = "Triggered when all of buttons are restarted";
    private const string changeStartedEventName = "Change Started";
    private const string changeStartedEventDesc = "Triggered when a change starte";
    private const string changeFinishedEventName = "Change Finished";
    private const string changeFinishedEventDesc = "Triggered when a change starte";

    #endregion

    #region variables

    /// <summary>
    /// Backing delegates for the three custom event accessors below; handlers subscribed through
    /// those events are stored here and are what the restart methods invoke.
    /// </summary>
    EventHandler<EventArgs> buttonsRestartedInvoker;
    EventHandler<EventArgs> changeStartedInvoker;
    EventHandler<EventArgs> changeFinishedInvoker;
	
	public static readonly string evButtonsRestarted = "Buttons Restarted";
	public static readonly string evChangeStarted = "Change Started";
	public static readonly string evChangeFinished = "Change Finished";

    #endregion

    [SuperTriggerEvent("Buttons Restarted", "Triggered when all of buttons are restarted")]
    public event EventHandler<EventArgs> allImagesHiddenEvent {
        add { buttonsRestartedInvoker += value; }
        remove { buttonsRestartedInvoker -= value; }
    }
    [SuperTriggerEvent("Change Started", "Triggered when a change starte")]
    public event EventHandler<EventArgs> changeStartedEvent {
        add { changeStartedInvoker += value; }
        remove { changeStartedInvoker -= value; }
    }
    [SuperTriggerEvent("Change Finished", "Triggered when a change starte")]
    public event EventHandler<EventArgs> changeFinishedEvent {
        add { changeFinishedInvoker += value; }
        remove { changeFinishedInvoker -= value; }
    }

    /// <summary>
    /// Example: with buttons A, B and C and source B, A and C go back to their first state and B
    /// keeps its state; with a null source all three are restarted.
    /// </summary>
    public void RestartButtons(UIButtonComponent source) {
        //Broadcast change has begun
        RaiseEvent(changeStartedInvoker);

        UIButtonComponent button;
        // The cast below relies on itemList holding only UIButtonComponent items, which this
        // class's getter ensures.
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UIButton
            button = item as UIButtonComponent;
            //Filter out the source button
            if (button != source) {
                //Restart button
                button.GoFirst(false);
            }
        }
        //Broadcast change has finished
        RaiseEvent(changeFinishedInvoker);
    }

    [SuperTriggerAction(restartAllButtonsActionName, restartAllButtonsActionDesc)]
    //Restart all buttons to thier first states
    public void RestartAllButtons() {
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UIButton and reset the button
            (item as UIButtonComponent).GoFirst(false);
        }
        //Broadcast that all buttons are restarted
        RaiseEvent(evButtonsRestarted);
        // Notifies twice, first by name through eventsList and then through the delegate
        // subscribed via allImagesHiddenEvent.
        RaiseEvent(buttonsRestartedInvoker);
    }

    #region properties

    public override string name {
        get { return "UI Button Manager"; }
    }

    protected override List<ActionReceiver> itemList {
        get {
            // Built on first access and cached, so later changes to the group's objects are not
            // seen while _itemList stays non-null.
            if (_itemList == null) {
                _itemList = new List<ActionReceiver>();
                foreach (BaseComponent b in groupComponent.listObjects) {
                    //Get the UI Button
                    UIButtonComponent ib = b.GetComponent<UIButtonComponent>();
                    if (ib != null) {
                        // In play mode only buttons marked as managed join; in edit mode every
                        // button found is included.
                        if (ib.isManagedProperty || !Application.isPlaying)
                            _itemList.Add(ib);
                    }
                }
                if (_itemList.Count == 0)
                {
                    // A manager without buttons removes itself; the empty list is still cached and
                    // returned to this caller, so loops over it do nothing.
                    Destroy(this);
                }
            }
            return _itemList;
        }
    }
    public override Dictionary<string, Action> actionsList {
        get {
            if (_actionsList == null) {
                // Created once; the key is the same name used in the SuperTriggerAction attribute,
                // so a lookup by that name runs RestartAllButtons.
                _actionsList = new Dictionary<string, Action>()
                {
                    {restartAllButtonsActionName, RestartAllButtons}
                };
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>()
                {
                    {evButtonsRestarted, null}
                };
            }
            return _eventsList;
        }
    }

    #endregion

}

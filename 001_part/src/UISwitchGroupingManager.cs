/*
 * Makes the UI switches of a group act together, so that turning one on can switch the others off,
 * or all can be turned off at once. The switch list comes lazily from the group's objects, using
 * each UISwitchComponent that is managed, or every one found while not playing. TurnOthersOff
 * calls TurnOff on all switches but the source, between change-started and change-finished
 * notifications. TurnAllOff switches every one off and then signals completion by name and through
 * its subscribed delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISwitchGroupingManager : BaseGroupingManager {

    #region values

    private const string turnAllOffActionName = "Turn All Off";
    private const string turnAllOffActionDesc = "Turn all switches off";

    private const string switchesOffEventName = "Swtches Off";
    private const string switchesOffEventDesc = "Triggered when 'Turn All Off' action ended";
    private const string changeStartedEventName = "Change Started";
    private const string changeStartedEventDesc = "Triggered when a change starte";
    private const string changeFinishedEventName = "Change Finished";
    private const string changeFinishedEventDesc = "Triggered when a change starte";

    #endregion

    #region variables

    /// <summary>
    /// Delegates behind the custom event accessors below; subscribers added through those events
    /// are kept here and invoked by the switching methods.
    /// </summary>
    EventHandler<EventArgs> switchesOffInvoker;
    EventHandler<EventArgs> changeStartedInvoker;
    EventHandler<EventArgs> changeFinishedInvoker;

	public static readonly string evSwitchesOff = "Switches Off";
	public static readonly string evChangeStarted = "Change Started";
	public static readonly string evChangeFinished = "Change Finished";
	
    #endregion

    [SuperTriggerEvent("Swtches Off", "Triggered when 'Turn All Off' action ended")]
    public event EventHandler<EventArgs> switchesOffEvent {
        add { switchesOffInvoker += value; }
        remove { switchesOffInvoker -= value; }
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
    /// Example: with switches A, B and C and source A, B and C get TurnOff and A keeps its state;
    /// TurnOff is called even on a switch that is already off.
    /// </summary>
    public void TurnOthersOff(UISwitchComponent source) {
        //Broadcast change has begun
        RaiseEvent(changeStartedInvoker);

        UISwitchComponent switchC;
        // The cast below assumes the list holds only UISwitchComponent items, which the itemList
        // getter ensures.
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UISwitch
            switchC = item as UISwitchComponent;
            //Filter out the source switch
            if (switchC != source) {
                switchC.TurnOff();
            }
        }
        //Broadcast change has finished
        RaiseEvent(changeFinishedInvoker);
    }

    [SuperTriggerAction(turnAllOffActionName, turnAllOffActionDesc)]
    //Turn all of the switches off
    public void TurnAllOff() {
        // Unlike TurnOthersOff, no switch is excluded and no change-started or change-finished
        // notification is sent.
        foreach (ActionReceiver item in itemList) {
            //Get the ActionReceiver as UISwitch and turn the switch off
            (item as UISwitchComponent).TurnOff();
        }
        //Broadcast that all switches are off
        RaiseEvent(evSwitchesOff);
        // After the name-based raise through eventsList, handlers subscribed via switchesOffEvent
        // are invoked directly.
        RaiseEvent(switchesOffInvoker);
    }

    #region properties

    public override string name {
        get { return "UI Switch Manager"; }
    }

    protected override List<ActionReceiver> itemList {
        get {
            // Computed on first use and then cached; later changes to the group's objects are not
            // reflected.
            if (_itemList == null) {
                _itemList = new List<ActionReceiver>();
                foreach (BaseComponent b in groupComponent.listObjects) {
                    //Get the UI Switch
                    UISwitchComponent ib = b.GetComponent<UISwitchComponent>();
                    if (ib != null) {
                        // During play only switches marked as managed are grouped; in the editor
                        // all found switches are kept.
                        if (ib.isManagedProperty || !Application.isPlaying)
                            _itemList.Add(ib);
                    }
                }
                if (_itemList.Count == 0)
                {
                    // If no switch qualifies the manager destroys itself, yet the empty list is
                    // cached and returned, so callers loop over nothing.
                    Destroy(this);
                }
            }
            return _itemList;
        }
    }
    public override Dictionary<string, Action> actionsList {
        get {
            if (_actionsList == null) {
                // Built once; its key equals the SuperTriggerAction name, so a lookup by that name
                // runs TurnAllOff.
                _actionsList = new Dictionary<string, Action>()
                {
                    {turnAllOffActionName, TurnAllOff}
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
                    {evSwitchesOff, null}
                };
            }
            return _eventsList;
        }
    }

    #endregion

}

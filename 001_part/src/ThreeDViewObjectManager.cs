using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for objects shown inside a 3D view; it publishes no action or event dictionaries and relays
/// its events through the nearest ancestor ThreeDViewComponent.
/// </summary>
public abstract class ThreeDViewObjectManager : ActionReceiver {
    public override Dictionary<string, Action> actionsList {
        get { return null; }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get { return null; }
    }

    private ThreeDViewComponent _myComponent;

    public delegate void SimpleAction();

    private ThreeDViewComponent myComponent {
        get {
            // Only the search is retried while nothing is found, so an object with no
            // ThreeDViewComponent above it walks the whole parent chain on every access.
            if (_myComponent == null) {
                //Try to find the parent ThreeDViewComponent
                Transform tempT = transform.parent;
                //Iterate through every parental layer
                while (tempT != null) {
                    //Check if parent has a ThreeDViewComponent
                    if (tempT.GetComponent <ThreeDViewComponent>() != null) {
                        //Save it for next time
                        _myComponent = tempT.GetComponent<ThreeDViewComponent>();
                        // The nearest ancestor wins; the walk starts at the parent, so a
                        // ThreeDViewComponent on this same object is never used.
                        break;
                    }
                    tempT = tempT.parent;
                }
            }
            //Return saved ThreeDViewComponent
            return _myComponent;
        }
    }

    //Display action buttons if not in 3D
    private void OnGUI() {
        // Buttons are drawn only outside a 3D view, so actions can still be triggered by hand
        // there.
        if (myComponent == null) {
            string[] names;
            SimpleAction[] actions;
            //Get Actions
            GetActions(out names, out actions);
            //Check each action and display button to trigger it
            for (int i = 0; i < names.Length; i++) {
                if (GUILayout.Button(names[i])) {
                    // Relies on GetActions returning names and methods of equal length in matching
                    // order.
                    actions[i]();
                }
            }
        }
    }

    #region ObjectManager

    public virtual void GetEvents(out string[] eventNames) {
        eventNames = new string[0];
    }

    /// <summary>
    /// Overrides must fill both arrays with the same length, index for index; OnGUI pairs them by
    /// position.
    /// </summary>
    public virtual void GetActions(out string[] actionNames, out SimpleAction[] actionMethods) {
        actionNames = new string[0];
        actionMethods = new SimpleAction[0];
    }

    protected void RaiseEvent(string eventName) {
        if (myComponent != null) {
            //Relay the event to the ThreeDViewComponent
            myComponent.RaiseEvent(eventName);
        }
        else {
            //Debug to console if something goes wrong or we are not in 3D view!
            UnifyDebugger.Message(string.Format("Raising event \"{0}\"", eventName));
        }
    }

    public void RaiseEvent(EventHandler<EventArgs> eventHandler) {
        if (myComponent != null) {
            //Raise complicated event through the ThreeDViewComponent
            myComponent.RaiseEvent(eventHandler);
        }
        else {
            UnifyDebugger.Message(string.Format("Raising event \"{0}\"", eventHandler));
        }
    }

    public virtual void OnTapCollider(string colliderName) { }

    #endregion
}

using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Linq;

/// <summary>
/// Base for anything that exposes named actions and events, plus lists of its members found by
/// reflection from SuperTrigger attributes.
/// </summary>
public abstract class ActionReceiver : MonoBehaviour {
    #region variables

    public abstract Dictionary<string, Action> actionsList { get; }
    public abstract Dictionary<string, EventHandler<EventArgs>> eventsList { get; }

    #endregion

    #region action-event methods

    protected Dictionary<string, Action> _actionsList;
    protected Dictionary<string, EventHandler<EventArgs>> _eventsList;

    /// <summary>
    /// Does nothing outside play mode or for an unknown key; a key mapped to a null action would
    /// throw.
    /// </summary>
    public void FireAction(string actionKey) {
        if (!Application.isPlaying) {
            return;
        }
        if (actionsList.ContainsKey(actionKey)) {
            //Call the method related with action
            actionsList[actionKey]();
        }
    }

    /// <summary>
    /// Invokes the handler stored under the key, so subscribers added through event accessors are
    /// reached only when they were also written into eventsList.
    /// </summary>
    public void RaiseEvent(string eventKey) {
        //Don't execute events when we are stopped
        if (!Application.isPlaying) {
            return;
        }

        if (eventsList.ContainsKey(eventKey)) {
            EventHandler<EventArgs> ev = eventsList[eventKey];
            //Only invoke when there are subscribers
            if (ev != null)
                ev(this, EventArgs.Empty);
        }
    }
    public void RaiseEvent(EventHandler<EventArgs> eventHandler) {
        //Don't execute events when we are stopped
        if (!Application.isPlaying) {
            return;
        }
        if (eventHandler != null)
            eventHandler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same as the by-name RaiseEvent, but passes the selected index in a SlideshowEventArgs.
    /// </summary>
    public void RaiseSlideshowSpecialEvent(string eventKey, int selected) {
        //Don't execute events when we are stopped
        if (!Application.isPlaying) {
            return;
        }

        if (eventsList.ContainsKey(eventKey)) {
            EventHandler<EventArgs> ev = eventsList[eventKey];
            //Only invoke when there are subscribers
            if (ev != null)
                ev(this, new SlideshowEventArgs(selected));
        }
    }
    #endregion

    #region parent methods

    /// <summary>
    /// Starts on this object itself, so another ActionReceiver on the same GameObject is returned
    /// before any parent.
    /// </summary>
    public ActionReceiver GetNextParent() {
        Transform tempT = transform;
        while (tempT != null) {
            ActionReceiver tempA = tempT.GetComponent<ActionReceiver>();
            if (tempA != null && tempA != this) {
                return tempA;
            }
            tempT = tempT.parent;
        }
        return null;
    }
    public BaseComponent GetNextParentComponent() {
        Transform tempT = transform;
        while (tempT != null) {
            BaseComponent tempC = tempT.GetComponent<BaseComponent>();
            // Compares against this receiver, so a BaseComponent on this same object other than
            // this one is returned first.
            if (tempC != null && tempC != this) {
                return tempC;
            }
            tempT = tempT.parent;
        }
        return null;
    }
    #endregion

    #region Super Trigger Methods
    /// <summary>
    /// Only public members carrying the matching attribute are listed; static ones only when
    /// includeStatic is set.
    /// </summary>
    public List<SuperTriggerReflectionItem> GetProperties(bool includeStatic = false) {
        List<SuperTriggerReflectionItem> properties = new List<SuperTriggerReflectionItem>();

        //Get the binding flags for this type of member reflection
        var bindings = BindingFlags.Public | BindingFlags.Instance;
        if (includeStatic)
            bindings |= BindingFlags.Static;

        //Get all the properties from this type
        var propInfos = this.GetType().GetProperties(bindings);
        foreach (var p in propInfos) {
            //Check if this member has a SuperTriggerPropertyAttribute attached to it
            SuperTriggerPropertyAttribute att = Attribute.GetCustomAttribute(p, typeof(SuperTriggerPropertyAttribute)) as SuperTriggerPropertyAttribute;
            if (att != null) {
                //Create a reflection item and add it to properties
                properties.Add(new SuperTriggerReflectionItem(p, att, SuperTriggerReflectionType.PROPERTY));
            }
        }
        return properties;
    }

    public List<SuperTriggerReflectionItem> GetActions(bool includeStatic = false) {
        List<SuperTriggerReflectionItem> actions = new List<SuperTriggerReflectionItem>();
        //Get the binding flags for this type of member reflection
        var bindings = BindingFlags.Public | BindingFlags.Instance;
        if (includeStatic)
            bindings |= BindingFlags.Static;

        //Get all the methods from this type
        var methodInfos = this.GetType().GetMethods(bindings);
        foreach (var m in methodInfos) {
            //Check if this member has a SuperTriggerActionAttribute attached to it
            SuperTriggerActionAttribute att = Attribute.GetCustomAttribute(m, typeof(SuperTriggerActionAttribute)) as SuperTriggerActionAttribute;
            if (att != null) {
                //Create a reflection item and add it to actions
                actions.Add(new SuperTriggerReflectionItem(m, att, SuperTriggerReflectionType.METHOD));
            }
        }
        return actions;
    }
    public List<SuperTriggerReflectionItem> GetEvents(bool includeStatic = false) {
        List<SuperTriggerReflectionItem> events = new List<SuperTriggerReflectionItem>();
        //Get the binding flags for this type of member reflection
        var bindings = BindingFlags.Public | BindingFlags.Instance;
        if (includeStatic)
            bindings |= BindingFlags.Static;

        //Get all the events from this type
        var eventInfos = this.GetType().GetEvents(bindings);
        foreach (var e in eventInfos) {
            //Check if this member has a SuperTriggerEventAttribute attached to it
            SuperTriggerEventAttribute att = Attribute.GetCustomAttribute(e, typeof(SuperTriggerEventAttribute)) as SuperTriggerEventAttribute;
            if (att != null) {
                //Create a reflection item and add it to events
                events.Add(new SuperTriggerReflectionItem(e, att, SuperTriggerReflectionType.EVENT));
            }
        }
        return events;
    }

    #endregion
}

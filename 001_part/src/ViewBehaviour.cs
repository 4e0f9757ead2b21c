/*
 * Shows or hides its game object depending on whether one of its tags equals the active component
 * view name. At run time that name comes from AppController; in the editor, when no AppController
 * exists, it comes from a static editor field. Refresh makes the whole decision. It runs on Awake,
 * which with ExecuteInEditMode also happens in the editor, and it is exposed as an action through
 * actionsList. View Activated or View Deactivated is raised only when the object's active state
 * actually flips.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// show or hide, based on configurable application states. Uses upper-componenty pattern.
/// </summary>
[ExecuteInEditMode]
#pragma warning disable 0618
public class ViewBehaviour : BaseBehaviour
{
    #region evs-acts-props
    // [ Properties
    [SuperTriggerProperty(tagsPropertyName, tagsPropertyDesc)]
    public List<string> viewTags
    {
        get { return _viewTags; }
        set { _viewTags = value; }
    }
    /// <summary>
    /// Serialized store behind viewTags. An empty list means Refresh never hides this view.
    /// </summary>
    [HideInInspector] [SerializeField] private List<string> _viewTags = new List<string>();
    const string tagsPropertyName = "Tags";
    const string tagsPropertyDesc = "Description for the <b>Tags</b> property.";
    
    // ]
    // [ Actions
    [SuperTriggerAction(refreshActionName, refreshActionDesc)]
    public void Refresh()
    {
        string activeComponentView;
        
        // In the editor with no AppController instance, the static activeComponentViewEditor
        // supplies the view name, so views can be previewed without a running app.
        if(Application.isEditor && AppController.instance == null) {
            activeComponentView = activeComponentViewEditor;
        } else {
            activeComponentView = AppController.instance.activeComponentView;
        }
        
        // No tags, or no active view name, falls through to the else branch, which forces the
        // object visible.
        if (viewTags.Count > 0 && !string.IsNullOrEmpty(activeComponentView))
        {
            // Exact, case-sensitive string match. For example, tags {"Menu","Map"} with active
            // view "Map" activate the object, while active view "Settings" deactivates it.
            if (viewTags.Any(tag => tag == activeComponentView))
            {
                // Events fire only on a real change, so calling Refresh repeatedly with the same
                // view raises nothing.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    // Each event is raised twice: once by its name string and once through the
                    // delegate that the public event accessors fill.
                    RaiseEvent(evViewActivated);
                    RaiseEvent(viewActivatedInvoker);
                }
            }
            else
            {
                if(gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    RaiseEvent(evViewDeactivated);
                    RaiseEvent(viewDeactivatedInvoker);
                }
            }
        }
        else
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                RaiseEvent(evViewActivated);
                RaiseEvent(viewActivatedInvoker);
            }
        }
    }
    const string refreshActionName = "Refresh";
    const string refreshActionDesc = "Refreshes the current active view.";
    // ]
    // [ Events
    [SuperTriggerEvent(evViewActivated, viewActivatedEventDesc)]
    public event System.EventHandler<System.EventArgs> viewActivatedEvent
    {
        add { viewActivatedInvoker += value; }
        remove { viewActivatedInvoker -= value; }
    }
    const string viewActivatedEventName = "View Activated";
    const string viewActivatedEventDesc = "The selected view has been activated.";
    public const string evViewActivated = viewActivatedEventName;
    
    [SuperTriggerEvent(evViewDeactivated, viewDeactivatedEventDesc)]
    public event System.EventHandler<System.EventArgs> viewDeactivatedEvent
    {
        add { viewDeactivatedInvoker += value; }
        remove { viewDeactivatedInvoker -= value; }
    }
    const string viewDeactivatedEventName = "View Deactivated";
    const string viewDeactivatedEventDesc = "The selected view has been deactivated.";    
    public const string evViewDeactivated = viewDeactivatedEventName;

    /// <summary>
    /// Backing delegates for the two public events. They stay null until something subscribes.
    /// </summary>
    private System.EventHandler<System.EventArgs> viewActivatedInvoker;
    private System.EventHandler<System.EventArgs> viewDeactivatedInvoker;
    // ]
    #endregion
    
    #region ux
    public static string activeComponentViewEditor = string.Empty; // used for editor refresh when no AppController is active
    #endregion
    
    #region base-overload-behaviour
    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // Base Awake runs first, then the view state is applied as soon as the object loads.
        base.Awake();
        Refresh();
    }
    
    /// <summary>
    /// Gets the view description for upper-componenty label.
    /// </summary>
    /// <returns>The view description.</returns>
    string GetViewDescription()
    {
        string desc;
        // Editor label is one of three forms: "None" in brackets for no tags, the single tag in
        // brackets, or "Various" in asterisks. The two words are looked up through TextManager.
        // For example, tags {"Home"} give "[Home]".
        if (viewTags.Count == 0)
        {
            desc = "[" + TextManager.GetText("None") + "]";
        }
        else if (viewTags.Count == 1)
        {
            desc = "[" + viewTags[0] + "]";
        }
        else
        {
            desc = "*" + TextManager.GetText("Various") + "*";
        }
        return desc;
    }
    
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public override string name
    {
        get { return "View"; }
    }
    
    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>The description.</value>
    public override string description
    {
        get { return GetViewDescription(); }
    }
    
    /// <summary>
    /// Gets the actions list.
    /// </summary>
    /// <value>The actions list.</value>
    public override Dictionary<string, System.Action> actionsList
    {
        get
        {
            // Built once on first access and cached in the inherited _actionsList, mapping the
            // action display name "Refresh" to the Refresh method.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, System.Action>()
                {
                    {refreshActionName, Refresh}
                };
            }
            return _actionsList;
        }
    }
    
    /// <summary>
    /// Gets the events list.
    /// </summary>
    /// <value>The events list.</value>
    public override Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Registers both event names with null handlers. The keys are the same strings the
                // events are raised with.
                _eventsList = new Dictionary<string, System.EventHandler<System.EventArgs>>()
                {
                    {evViewActivated, null},
                    {evViewDeactivated, null}
                };
            }
            return _eventsList;
        }
    }
    #endregion
}
#pragma warning restore 0618

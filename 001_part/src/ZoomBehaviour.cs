/*
 * Animates the object's local scale with iTween, between the scale it had at Start and that scale
 * multiplied per axis by a configured factor. ZoomIn and ZoomOut each start a coroutine that does
 * four things: it checks and flips the shared zooned flag, starts the tween (or sets the scale at
 * once when the object is inactive in the hierarchy), raises a Started event, and after the
 * tween's delay and time plus a margin raises a Completed event. ZoomSwitch picks one of the two
 * based on the flag. ResetZoom stops tweens and snaps back without animation. Start records
 * originalScale, which every zoom target and the reset read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZoomBehaviour : BaseBehaviour
{
    #region evs-acts-props
    // [ Properties
    // scale
    [SuperTriggerProperty(scalePropertyName, scalePropertyDesc)]
    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }
    /// <summary>
    /// Per-axis factor applied to the starting scale. Vector3.one leaves the size unchanged.
    /// </summary>
    [SerializeField] [HideInInspector] Vector3 _scale                                           = Vector3.one;
    const string scalePropertyName                                                              = "Scale";
    const string scalePropertyDesc                                                              = "Description for the <b>Scale</b> property.";
  
    // delay
    [SuperTriggerProperty(delayPropertyName, delayPropertyDesc)]
    public float delay
    {
        get { return _delay; }
        set { _delay = value; }
    }
    /// <summary>
    /// Seconds iTween waits before scaling. It is also added into the wait before each Completed
    /// event.
    /// </summary>
    [HideInInspector] [SerializeField] private float _delay;
    const string delayPropertyName = "Delay";
    const string delayPropertyDesc = "Description for the <b>Delay</b> property.";
  
    // time
    [SuperTriggerProperty(timePropertyName, timePropertyDesc)]
    public float time
    {
        get { return _time; }
        set { _time = value; }
    }
    /// <summary>
    /// Tween duration in seconds, 1 by default. It is also part of the Completed wait.
    /// </summary>
    [SerializeField] [HideInInspector] float _time = 1f;
    const string timePropertyName = "Time";
    const string timePropertyDesc = "Description for the <b>Time</b> property.";
  
    // easeType
    [SuperTriggerProperty(easeTypePropertyName, easeTypePropertyDesc)]
    public iTween.EaseType easeType
    {
        get { return _easeType; }
        set { _easeType = value; }
    }
    [HideInInspector] [SerializeField] private iTween.EaseType _easeType;
    const string easeTypePropertyName = "Ease Type";
    const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";
    // ]
    // [ Actions
    // zoomIn
    [SuperTriggerAction(zoomInActionName, zoomInActionDesc)]
    public void ZoomIn()
    {
        // StartCoroutine runs the coroutine up to its first yield right away, so zooned is already
        // set when ZoomIn returns.
        StartCoroutine(ZoomInCoroutine());
    }
    const string zoomInActionName                                                                  = "Zoom In";
    const string zoomInActionDesc                                                                  = "Fires the zoom in animation.";
  
    // zoomOut
    [SuperTriggerAction(zoomOutActionName, zoomOutActionDesc)]
    public void ZoomOut()
    {
        StartCoroutine(ZoomOutCoroutine());
    }
    const string zoomOutActionName = "Zoom Out";
    const string zoomOutActionDesc = "Fires the zoom out animation.";

    IEnumerator ZoomInCoroutine()
    {
        // When already zoomed in, nothing happens and no events are raised.
        if (zooned) yield break;
        // Target is the start scale times scale per axis. For example, start (2,2,1) with scale
        // (1.5,1.5,1) gives (3,3,1). The options use iTween's hashtable keys.
        Hashtable options = new Hashtable {{"scale", Vector3.Scale(originalScale, scale)}, {"delay", delay}, {"time", time}, {"easetype", easeType}, {"islocal", true}};
      
        // Without an active hierarchy, the target scale is applied directly with no animation, but
        // the events below still fire.
        if(gameObject.activeInHierarchy) {
            iTween.ScaleTo(gameObject, options);
        } else {
            gameObject.transform.localScale = Vector3.Scale(originalScale, scale);
        }
      
        // The flag flips when the animation starts, not when it ends, so a ZoomOut during the
        // tween is accepted.
        zooned = true;
        RaiseEvent(evZoomInStarted);
        RaiseEvent(zoomInStartedInvoker);
        // Completed is raised on a timer, not by iTween. For example, delay 0.5 and time 1 wait
        // 1.6 seconds, with the extra 0.1 s falling after the tween's nominal end.
        yield return new WaitForSeconds(delay + time + 0.1f);
        RaiseEvent(evZoomInCompleted);
        RaiseEvent(zoomInCompletedInvoker);
    }
    
    IEnumerator ZoomOutCoroutine()
    {
        // Only zooms out after a zoom in. Otherwise it returns without raising events.
        if (!zooned)
            yield break;
        // Target is the recorded start scale, which undoes the factor.
        Hashtable options = new Hashtable {{"scale", originalScale}, {"delay", delay}, {"time", time}, {"easetype", easeType}, {"islocal", true}};
        
        if(gameObject.activeInHierarchy) {
            iTween.ScaleTo(gameObject, options);
        } else {
            gameObject.transform.localScale = originalScale;
        }
        
        zooned = false;
        RaiseEvent(evZoomOutStarted);
        RaiseEvent(zoomOutStartedInvoker);
        yield return new WaitForSeconds(delay + time + 0.1f);
        RaiseEvent(evZoomOutCompleted);
        RaiseEvent(zoomOutCompletedInvoker);
    }
  
    // zoomSwitch
    [SuperTriggerAction(zoomSwitchActionName, zoomSwitchActionDesc)]
    public void ZoomSwitch()
    {
        // Chooses by the flag. Because the flag flips at the start of each zoom, alternating calls
        // toggle even while a tween is still running.
        if(!zooned) {
            ZoomIn();
        } else {
            ZoomOut();
        }
    }
    const string zoomSwitchActionName = "Zoom Switch";
    const string zoomSwitchActionDesc = "Toggles between zoom in and zoom out stated.";
  
    // resetZoom
    [SuperTriggerAction(resetZoomActionName, resetZoomActionDesc)]
    public void ResetZoom()
    {
        // iTween is stopped first so a running tween cannot keep overwriting the snapped scale.
        // Completion timers already started by the coroutines are not stopped here, so their
        // Completed events can still follow the reset event.
        iTween.Stop(gameObject);
        transform.localScale = originalScale;
        zooned = false;
        RaiseEvent(evZoomReseted);
        RaiseEvent(zoomResetedInvoker);
    }
    const string resetZoomActionName = "Reset Zoom";
    const string resetZoomActionDesc = "Resets the object size without animation.";
    // ]
    // [ Events
    // zoomInStarted
    public const string evZoomInStarted                                           = "Zoom In Started";
    
    [SuperTriggerEvent(evZoomInStarted, zoomInStartedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomInStartedEvent
    {
        add { zoomInStartedInvoker += value; }
        remove { zoomInStartedInvoker -= value; }
    }

    const string zoomInStartedEventName =                                                   "Zoom In Started";
    const string zoomInStartedEventDesc =                                                   "The zoom in animation has begun.";

    // zoomInFinished
    public const string evZoomInCompleted                                         = zoomInCompletedEventName;
    
    [SuperTriggerEvent(evZoomInCompleted, zoomInCompletedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomInCompletedEvent
    {
        add { zoomInCompletedInvoker += value; }
        remove { zoomInCompletedInvoker -= value; }
    }
    const string zoomInCompletedEventName                                                     = "Zoom In Completed";
    const string zoomInCompletedEventDesc                                                     = "The zoom in animation has completed.";

    // zoomOutStarted
    public const string evZoomOutStarted                                            = zoomOutStartedEventName;
    
    [SuperTriggerEvent(evZoomOutStarted, zoomOutStartedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomOutStartedEvent
    {
        add { zoomOutStartedInvoker += value; }
        remove { zoomOutStartedInvoker -= value; }
    }
    const string zoomOutStartedEventName                                                      = "Zoom Out Started";
    const string zoomOutStartedEventDesc                                                      = "The zoom out animation has begun.";

    // zoomOutFinished
    public const string evZoomOutCompleted                                          = zoomOutCompletedEventName;
    
    [SuperTriggerEvent(evZoomOutCompleted, zoomOutCompletedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomOutCompletedEvent
    {
        add { zoomOutCompletedInvoker += value; }
        remove { zoomOutCompletedInvoker -= value; }
    }
    const string zoomOutCompletedEventName                                                    = "Zoom Out Completed";
    const string zoomOutCompletedEventDesc                                                    = "The zoom out animation has completed.";

    // reseted
    public const string evZoomReseted                                               = zoomResetedEventName;
    
    [SuperTriggerEvent(evZoomReseted, zoomResetedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomResetedEvent
    {
        add { zoomResetedInvoker += value; }
        remove { zoomResetedInvoker -= value; }
    }
    const string zoomResetedEventName                                                         = "Zoom Reseted";
    const string zoomResetedEventDesc                                                         = "The object size has been reseted.";

    /// <summary>
    /// Backing delegates for the five public events. They stay null until something subscribes.
    /// </summary>
    private System.EventHandler<System.EventArgs>                                               zoomInStartedInvoker;
    private System.EventHandler<System.EventArgs>                                               zoomInCompletedInvoker;
    private System.EventHandler<System.EventArgs>                                               zoomOutStartedInvoker;
    private System.EventHandler<System.EventArgs>                                               zoomOutCompletedInvoker;
    private System.EventHandler<System.EventArgs>                                               zoomResetedInvoker;
    // ]
    #endregion
    public enum TouchType { TAP, DOUBLETAP, LONGTAP, PINCH }

    #region cache
    /// <summary>
    /// True from the start of a zoom in until a zoom out starts or a reset. Both coroutines check
    /// it before doing anything.
    /// </summary>
    private bool zooned                                                                         = false;
    /// <summary>
    /// Local scale captured in Start. Every zoom target and the reset are relative to it.
    /// </summary>
    private Vector3 originalScale;
    #endregion
  
    #region base-overload-behaviour
    // Use this for initialization
    void Awake()
    {
        base.Awake();
    }
  
    void Start()
    {
        // Captured here, so any scale set before Start becomes the base for zooming.
        originalScale = transform.localScale;
    }
  
    string GetZoomDescription() {
        string description;
        // A uniform x/y factor shows as a percentage: 1.5 gives "[100% -> 150%]". Otherwise the
        // raw factors show: (2,1) gives "[1 : 2,1]". The z factor is not shown in either case.
        if(scale.x == scale.y) {
            description = "[100% -> "+(scale.x*100f)+"%]";
        } else {
            description = "[1 : "+scale.x+","+scale.y+"]";
        }
        return description;
    }    
  
    public override string name
    {
        get { return "Zoom"; }
    }
    public override string description
    {
        get { return GetZoomDescription(); }
    }
    public override Dictionary<string, System.Action> actionsList
    {
        get
        {
            // Built once and cached in the inherited _actionsList, keyed by the action display
            // names.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, System.Action>()
                {
                    {zoomInActionName, ZoomIn},
                    {zoomOutActionName, ZoomOut},
                    {zoomSwitchActionName, ZoomSwitch},
                    {resetZoomActionName, ResetZoom}
                };
            }
            return _actionsList;
        }
    }
  
    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Registers the five event names with null handlers, keyed by the same strings the
                // coroutines and ResetZoom raise.
                _eventsList = new Dictionary<string, System.EventHandler<System.EventArgs>>()
                {
                    {evZoomInStarted, null},
                    {evZoomInCompleted, null},
                    {evZoomOutStarted, null},
                    {evZoomOutCompleted, null},
                    {evZoomReseted, null}
                };
            }
            return _eventsList;
        }
    }
    #endregion
}

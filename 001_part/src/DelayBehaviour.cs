//////////////////////////////////////////////////////////////////////
// DELAY
//////////////////////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using UnityEngine;

public class DelayBehaviour : BaseBehaviour
{
    private const string delayTimePropertyName = "Time";
    private const string delayTimePropertyDesc = "Sets the time for the delay.";
    private const string startCountActionName = "Start Countdown";
    private const string startCountActionDesc = "Starts the countdown.";
    private const string pauseCountActionName = "Pause Countdown";
    private const string pauseCountActionDesc = "Pauses the countdown.";
    private const string stopCountActionName = "Stop Countdown";
    private const string stopCountActionDesc = "Stops the countdown.";
    private const string countdownStartedEventName = "Countdown Started";
    private const string countdownStartedEventDesc = "Event called when countdown starts.";
    private const string countdownFinishedEventName = "Countdown Finished";
    private const string countdownFinishedEventDesc = "Event called when countdown ends.";

    #region fields
    /// <summary>
    /// Length of the countdown in seconds, compared against a timer that accumulates
    /// Time.deltaTime.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float _delayTime = 0;
    /// <summary>
    /// timer keeps its value through PauseCountdown, so a paused countdown resumes where it left
    /// off; only StopCountdown, completion and Start reset it.
    /// </summary>
    private float timer = 0;
    private bool counting = false;
    #endregion
    #region monobehaviour events

    /// <summary>
    /// Invoked when Countdown starts.
    /// </summary>
    [SuperTriggerEvent(countdownStartedEventName, countdownStartedEventDesc)]
    public event EventHandler<EventArgs> countdownStartedEvent
    {
        add
        {
            countdownStartedInvoker += value;
        }
        remove
        {
            countdownStartedInvoker -= value;
        }
    }
    /// <summary>
    /// Backing delegates that the explicit event accessors add to and remove from; RaiseEvent
    /// receives them directly.
    /// </summary>
    private EventHandler<EventArgs> countdownStartedInvoker;

    /// <summary>
    /// Invoked when Countdown finishes.
    /// </summary>
    [SuperTriggerEvent(countdownFinishedEventName, countdownFinishedEventDesc)]
    public event EventHandler<EventArgs> countdownFinishedEvent
    {
        add
        {
            countdownFinishedInvoker += value;
        }
        remove
        {
            countdownFinishedInvoker -= value;
        }
    }
    private EventHandler<EventArgs> countdownFinishedInvoker;

    /// <summary>
    /// Sets the time for the delay.
    /// </summary>
    [SuperTriggerProperty(delayTimePropertyName, delayTimePropertyDesc)]
    public float delayTime
    {
        get
        {
            return _delayTime;
        }
        set
        {
            _delayTime = value;
        }
    }

    /// <summary>
    /// Starts the countdown.
    /// </summary>
    [SuperTriggerAction(startCountActionName, startCountActionDesc)]
    public void StartCountdown()
    {
        // The started event fires on each change from not counting to counting. Calling
        // StartCountdown after PauseCountdown raises it again, while a second call during a
        // running countdown does not.
        if(!counting)
        {
            RaiseEvent(countdownStartedInvoker);
        }

        counting = true;
    }

    /// <summary>
    /// Pause the countdown.
    /// </summary>
    [SuperTriggerAction(pauseCountActionName, pauseCountActionDesc)]
    public void PauseCountdown()
    {
        counting = false;
    }

    /// <summary>
    /// Stops the countdown.
    /// </summary>
    [SuperTriggerAction(stopCountActionName, stopCountActionDesc)]
    public void StopCountdown()
    {
        // Unlike pausing, stopping clears the timer, so the next start waits the full delayTime.
        counting = false;
        timer = 0;
    }

    void Start()
    {
        // Counting begins from zero even if a timer value was serialized or set before the first
        // frame.
        timer = 0;
    }

    void Update()
    {
        if (counting)
        {
            // Example: delayTime 2 at a steady 60 frames per second finishes on about the 120th
            // counted frame.
            timer += Time.deltaTime;
            // A delay of zero or less finishes on the first counted frame. The countdown stops
            // and the timer is reset before the event is raised, so a handler that restarts the
            // countdown begins from zero and raises the started event.
            if (timer >= delayTime)
            {
                counting = false;
                timer = 0;
                RaiseEvent(countdownFinishedInvoker);
            }
        }
    }
    #endregion
    #region behaviour methods
    public string GetDescription()
    {
        return string.Empty;
    }
    #endregion
    #region override methods
    //override properties
    public override string name
    {
        get
        {
            return "Delay";
        }
    }
    public override string description
    {
        get
        {
            return GetDescription();
        }
    }
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                // Maps the trigger action names to the methods that run them; the names match the
                // SuperTriggerAction attributes.
                _actionsList = new Dictionary<string, Action>()
                {
					{startCountActionName, StartCountdown},
					{pauseCountActionName, PauseCountdown},
					{stopCountActionName, StopCountdown},
                };
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Both event names are registered with null values, under the same names as the
                // SuperTriggerEvent attributes.
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>()
                {
					{countdownStartedEventName, null},
					{countdownFinishedEventName, null},
                };
            }
            return _eventsList;
        }
    }
    public override SuperTriggerDataSource GetAutotriggerActionSource()
    {
		// Points the autotrigger wired in BaseBehaviour.Awake at StartCountdown, taking the key
		// from the delegate's method name so it stays "StartCountdown" and resolves by reflection
		// as a method.
		SuperTriggerDataSource source = new SuperTriggerDataSource();
        source.obj = this;
        source.key = new Action(StartCountdown).Method.Name;
        source.reflectionType = SuperTriggerReflectionType.METHOD;
		return source;
    }
    #endregion
}

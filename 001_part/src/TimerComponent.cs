/*
 * Runs a countdown or count-up timer on a UI text label, driven by a four-value state. Elapsed
 * time is never accumulated: each read takes the current UTC time minus a stored start stamp, so
 * pausing and resuming work by rebuilding that stamp. While running, Update calls processState
 * each frame, which compares elapsed time with the limit and either starts another lap or raises
 * Time is Up and stops. The actions save the state plus the start stamp or the elapsed span to
 * PlayerPrefs under the component's guid, and Start reloads them outside the editor.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class TimerComponent : BaseComponent
{
    /// <summary>
    /// The numeric values are written to PlayerPrefs as ints and cast back on load, so changing
    /// them changes how saved timers load; a missing key reads as 0, which is NEW.
    /// </summary>
    public enum TimerState
    {
        NEW = 0,
        STOPPED = 1,
        PAUSE = 2,
        RUNNING = 3

    }
    public const string actionStart = "Start";
    public const string actionStartDescription = "start timer if paused or stopped";

    public const string actionPause = "Pause";
    public const string actionPauseDescription = "pause timer";

    public const string actionStop = "Stop";
    public const string actionStopDescription = "Stop timer in any state";

    public const string actionReset = "Reset";
    public const string actionResetDescription = "Reset timer";

    public const string actionSetTimeName = "Set Time";
    public const string actionSetTimeDescription = "Description for the <b>Set Time</b> event.";
    private const string SetTimeActionParam0 = "seconds";

    private const string TimeStartedEventName = "Timer Started";
    private const string TimeStartedEventDesc = "Description for the <b>Timer Started</b> event.";
    public static readonly string evTimeStarted = TimeStartedEventName;

    private const string TimerIsUpEventName = "Time is Up";
    private const string TimerIsUpEventDesc = "Description for the <b>Time is Up</b> event.";
    public static readonly string evTimerIsUp = TimerIsUpEventName;

    private const string TimerAllLoopsAreOverEventName = "All Loops are Over";
    private const string TimerAllLoopsAreOverEventDesc = "Description for the <b>All Loops are Over</b> event.";
    public static readonly string evTimerAllLoopsAreOver = "All Loops Are Over";

    [SerializeField]
    private Text _label;
    /// <summary>
    /// When no Text is set in the inspector, the first read falls back to the Text on a child
    /// object named Label.
    /// </summary>
    public Text label
    {
        get
        {
            if (_label == null)
            {
                _label = transform.FindChild("Label").GetComponent<Text>();
            }

            return _label;
        }
    }

    public TimerState currentState;

    [SerializeField]
    private bool _isCountdown = true;
    public bool isCountdown
    {
        get { return _isCountdown; }
        set
        {
            if (_isCountdown == value) return;
            _isCountdown = value;

            updateLabel();
        }
    }

    [SerializeField]
    private string _formatTimer = "HH:mm:ss";
    public string formatTimer
    {
        get { return _formatTimer; }
        set
        {
            if (value == _formatTimer) return;
            _formatTimer = value;
            updateLabel();
        }
    }
   
    //State info output 1
    //user set how long to count
    [SerializeField]
    private int hour;
    [SerializeField]
    private int minute;
    [SerializeField]
    private int seconds;
    TimeSpan _limitTimeSpan;
    /// <summary>
    /// Rebuilt from the three serialized fields on every read. The setter keeps only the Hours,
    /// Minutes and Seconds parts, so days and fractions are dropped: 90.5 s becomes 00:01:30, and
    /// 25 hours becomes 1 hour.
    /// </summary>
    public TimeSpan limitTimeSpan
    {
        get 
        {
            _limitTimeSpan = new TimeSpan(hour, minute, seconds);
            return _limitTimeSpan; 
        }
        set
        {
            hour = value.Hours;
            minute = value.Minutes;
            seconds = value.Seconds;
            updateLabel();
        }
    }

    //State info output 2
    //DateTime of when I started.
    private  DateTime _timeStamp;
    public DateTime timeStamp
    {
        get { return _timeStamp; }
        set { _timeStamp = value; }
    }

    //State info output 3
    TimeSpan _timeSpan;
    /// <summary>
    /// Recomputed from the clock on every read, so two reads in one method can differ slightly.
    /// After ResetTimer the stamp is DateTime's default, which makes this span very large until
    /// StartTimer sets a real stamp.
    /// </summary>
    public TimeSpan timeSpan
    {
        get
        {
            _timeSpan = DateTime.UtcNow - timeStamp;
            return _timeSpan;
        }

    }
    [SerializeField]
    private bool _ExistsTimeLimit = true;
    public bool ExistsTimeLimit
    {
        get { return _ExistsTimeLimit; }
        set
        {
            _ExistsTimeLimit = value;
        }
    }

    //State info output 4
    TimeSpan _timeToShow;
    /// <summary>
    /// Each read calls UpdateTimeToShow, which leaves the last value in place while paused or
    /// stopped; that is what freezes the label.
    /// </summary>
    TimeSpan timeToShow
    {
        get
        {
            UpdateTimeToShow();
            return _timeToShow;
        }
    }
    [SerializeField]
    private bool _showTime;
    public bool showTime
    {
        get { return _showTime; }
        set
        {
            if (value == _showTime) return;
            _showTime = value;

            updateLabel();
        }
    }

    [SerializeField]
    private bool _loop;
    public bool loop
    {
        get { return _loop; }
        set { _loop = value; }
    }

    [SerializeField]
    private int _maxLoop;
    public int maxLoop
    {
        get { return _maxLoop; }
        set
        {
            _maxLoop = value;
        }
    }

    [SerializeField]
    private Font _labelFont;
    public Font labelFont
    {
        get { return _labelFont; }
        set
        {
            _labelFont = value;

            label.font = _labelFont;
        }
    }

    [SerializeField]
    private Color _labelColor;
    public Color labelColor
    {
        get { return _labelColor; }
        set
        {
            _labelColor = value;

            label.color = _labelColor;
        }
    }

    [SerializeField]
    private float _labelSize;
    public float labelSize
    {
        get { return _labelSize; }
        set
        {
            _labelSize = value;

            transform.localScale = Vector3.one * _labelSize;
        }
    }

    private BoxCollider _collider;
    public BoxCollider collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<BoxCollider>();
            }
            return _collider;
        }
    }

    private RectTransform _rectTransform;
    private RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    //Output 5 does the timer exist and is stopped, paused, or running
    public bool isPaused { get { return currentState == TimerState.PAUSE; } }
    public bool isRunning { get { return currentState == TimerState.RUNNING; } }
    public bool isStopped { get { return currentState == TimerState.STOPPED; } }

    /// <summary>
    /// For a running countdown the shown value is the limit minus elapsed time plus one second.
    /// With a 10 s limit and 0.3 s elapsed it is 10.7 s, drawn as 00:00:10 by HH:mm:ss, and it
    /// becomes zero once isDone is set. A running count-up shows elapsed time plus one second, so
    /// 0.3 s draws as 00:00:01; once done it holds the limit.
    /// </summary>
    private void UpdateTimeToShow()
    {
        if (currentState == TimerState.PAUSE) { return; }
        if (currentState == TimerState.STOPPED) { return; }
        // A timer that has not started shows its full limit when counting down and zero when
        // counting up.
        if (currentState == TimerState.NEW)
        {
            if (isCountdown)
            {
                _timeToShow = limitTimeSpan;
            }
            else
            {
                _timeToShow = TimeSpan.FromSeconds(0);
            }
            return;
        }

        if (isCountdown)
        {
            if (isDone)
            {
                _timeToShow = TimeSpan.FromSeconds(0);
            }
            else
            {
                _timeToShow = limitTimeSpan - timeSpan + TimeSpan.FromSeconds(1);
            }

        }
        else
        {
            if (isDone)
            {
                _timeToShow = limitTimeSpan;
            }
            else
            {
                _timeToShow = timeSpan + TimeSpan.FromSeconds(1);

            }
        }
    }

    /// <summary>
    /// Stores the state as an int, then a single value: the start stamp while running, otherwise
    /// the elapsed span at the moment of saving. The "F" pattern holds no fraction of a second, so
    /// a restored running timer can be off by under one second.
    /// </summary>
    void SavePersistentData()
    {
        UnifyDebugger.Log("Saving Timer Persistent Data");
        PlayerPrefs.SetInt("TimerState-" + guid, (int)currentState);

        string value;

        if (currentState == TimerState.RUNNING)
        {
            value = timeStamp.ToString("F", CultureInfo.InvariantCulture);
            PlayerPrefs.SetString("TimerValue-" + guid, value);
        }
        else
        {

            // Elapsed time is stored in the invariant TimeSpan pattern, whatever formatTimer shows.
            value = TimeSpantoString(timeSpan);
            PlayerPrefs.SetString("TimerValue-" + guid, value);

        }
    }

    /// <summary>
    /// Restores what SavePersistentData wrote. A running timer gets back its original stamp, so
    /// time spent while the app was closed counts. A paused or stopped one gets a stamp rebuilt
    /// from its saved elapsed span, so the closed period does not count. StartTimer also calls this
    /// to resume from PAUSE, which is how paused time is left out.
    /// </summary>
    void GetPersistentData()
    {
        UnifyDebugger.Log("Loading Timer Persistent Data");
        int persitentStateValue = PlayerPrefs.GetInt("TimerState-" + guid);
        currentState = (TimerState)persitentStateValue;

        string Value = PlayerPrefs.GetString("TimerValue-" + guid);

        switch (currentState)
        {
            case TimerState.RUNNING:
                if (!string.IsNullOrEmpty(Value))
                {
                    timeStamp = DateTime.ParseExact(Value, "F", CultureInfo.InvariantCulture);
                }
                else
                {
                    UnifyDebugger.Log("Didn't find timer persistent data.");
                }
                break;
            case TimerState.NEW:
                ResetTimer();
                break;
            case TimerState.STOPPED:
            case TimerState.PAUSE:
                {
                    TimeSpan pausedTimeSpan = StringToTimeSpan(Value);

                    int pauseDays = pausedTimeSpan.Days;
                    int pauseHours = pausedTimeSpan.Hours;
                    int pauseMins = pausedTimeSpan.Minutes;
                    int pauseSecs = pausedTimeSpan.Seconds;

                    // Whole seconds are kept. The start time is rebuilt so that the elapsed time
                    // equals the saved value; for 00:01:30 it is now minus 90 s.
                    timeStamp = DateTime.UtcNow.Add(-TimeSpan.FromSeconds(pauseSecs + pauseHours * 60 * 60 + pauseMins * 60 + pauseDays * 24 * 60 * 60));
                    // Sets the frozen display value directly, since UpdateTimeToShow does not
                    // change it in these states.
                    _timeToShow = DateTime.UtcNow - timeStamp;
                }
                break;
        }

        // A paused timer still goes through processState, so one whose saved elapsed time is past
        // the limit loops or finishes here; a stopped one is left as loaded.
        if (currentState != TimerState.STOPPED)
        {
            processState();
        }


        updateLabel();

    }

    string TimeSpantoString(TimeSpan ts)
    {
        string output;
        // The "c" pattern keeps every field, days included, apart from the display format.
        output = ts.ToString("c", CultureInfo.InvariantCulture);
        return output;
    }

    TimeSpan StringToTimeSpan(string ts)
    {
        // This throws FormatException when the text does not match the "c" pattern, which
        // includes an empty string.
        TimeSpan output = TimeSpan.ParseExact(ts, "c", CultureInfo.InvariantCulture);
        return output;
    }

    /// <summary>
    /// Set on each processState call and cleared by ResetTimer. UpdateTimeToShow reads it to pin
    /// the display at zero or at the limit.
    /// </summary>
    public bool isDone;
  
    /// <summary>
    /// Does nothing until the limit is passed. With looping on, loopCheck decides between another
    /// lap and the end. Otherwise the timer raises Time is Up, moves to STOPPED and redraws once
    /// more so the final value shows.
    /// </summary>
    void processState()
    {
        isDone = StopCondition();

        if (isDone)
        {
            if (loop && ExistsTimeLimit)
            {
                loopCheck();
                return;
            }
            else
            {
                RaiseTimerIsUpEvent();
                StopTimer();
                updateLabel();
                return;
            }
        }

    }

    /// <summary>
    /// The shown span's ticks become a DateTime counted from year 1, so formatTimer takes DateTime
    /// patterns: 1 h 5 min 30 s draws as 01:05:30 with HH:mm:ss, and HH wraps at 24 hours. Negative
    /// spans are only logged, since a DateTime cannot be built from negative ticks.
    /// </summary>
    void updateLabel()
    {
        label.enabled = showTime;
        if (timeToShow.Ticks >= 0)
             label.text = new DateTime(timeToShow.Ticks).ToString(formatTimer, CultureInfo.InvariantCulture);
        else
             UnifyDebugger.Log("Timer.updateLabel RUNNING: negative ticks!");
    }


    public int loopCount;

    /// <summary>
    /// Handles one or more laps passed since the stamp. With a 10 s limit and 25.5 s elapsed, nLoop
    /// is 2 and rest is 5.5. loopCount gains the skipped lap, and if the run goes on, the stamp
    /// moves to now minus 5.5 s so the next lap keeps the remainder. Checked each frame with
    /// maxLoop 3, the timer raises Time is Up after laps one and two, then All Loops are Over and
    /// Time is Up after lap three.
    /// </summary>
    void loopCheck()
    {
        UnifyDebugger.Log("loop checek timeSpan=" + timeSpan.TotalSeconds + " limit=" + limitTimeSpan.TotalSeconds);
        if (timeSpan.TotalSeconds > limitTimeSpan.TotalSeconds) 
        {
            int nLoop = (int)(timeSpan.TotalSeconds / limitTimeSpan.TotalSeconds);
             
            float rest = (float)(timeSpan.TotalSeconds % limitTimeSpan.TotalSeconds);

            loopCount += nLoop-1;
            if (loopCount >= (maxLoop-1))
            {
                loopCount = 0;
                RaiseTimerAllLoopsAreOverEvent();
                RaiseTimerIsUpEvent();
                StopTimer();
            }
            else
            {
                loopCount++;
                RaiseTimerIsUpEvent();
                if (nLoop > 0)
                {
                    timeStamp = DateTime.UtcNow.AddSeconds(-rest);
                }
            }
        }
    }

    /// <summary>
    /// True only when a limit is enabled and elapsed time is strictly greater than it; with no
    /// limit the timer runs on without finishing.
    /// </summary>
    bool StopCondition()
    {

        if (ExistsTimeLimit)
        {
            if (timeSpan.TotalSeconds > limitTimeSpan.TotalSeconds)
            {
                UnifyDebugger.Log("StopCondition: true ");
                return true;
            }
            else { return false; }
        }
        else
            return false;


    }

    #region actions

    /// <summary>
    /// Resuming from PAUSE reloads the saved elapsed span to rebuild the stamp, then saves as
    /// running. From NEW or STOPPED the timer is reset and starts from zero with the current time
    /// as stamp, raising Timer Started. A running timer is left alone.
    /// </summary>
    [SuperTriggerAction(actionStart, actionStartDescription)]
    public void StartTimer()
    {
        switch (currentState)
        {
            case TimerState.PAUSE:
                GetPersistentData();
                currentState = TimerState.RUNNING;
                SavePersistentData();
                break;
            case TimerState.RUNNING:
                break;
            case TimerState.NEW:
            case TimerState.STOPPED:
                ResetTimer();
                timeStamp = DateTime.UtcNow;
                currentState = TimerState.RUNNING;
                RaiseTimerStartedEvent();
                SavePersistentData();
                break;
        }

    }

    /// <summary>
    /// Only a running timer changes. The save here stores the elapsed span that StartTimer reads
    /// back to resume.
    /// </summary>
    [SuperTriggerAction(actionPause, actionPauseDescription)]
    public void PauseTimer()
    {
        switch (currentState)
        {
            case TimerState.PAUSE:
                return;

            case TimerState.RUNNING:
                currentState = TimerState.PAUSE;
                SavePersistentData();
                break;
        }
    }

    /// <summary>
    /// Only a running or paused timer moves to STOPPED. Starting again from STOPPED resets to zero,
    /// unlike resuming from PAUSE.
    /// </summary>
    [SuperTriggerAction(actionStop, actionStopDescription)]
    public void StopTimer()
    {
        switch (currentState)
        {
            case TimerState.RUNNING:
            case TimerState.PAUSE:
                currentState = TimerState.STOPPED;
                SavePersistentData();
                break;
        }
    }

    /// <summary>
    /// Returns the timer to NEW with a default stamp and zero laps, and saves that state;
    /// StartTimer calls this before setting a fresh stamp.
    /// </summary>
    [SuperTriggerAction(actionReset, actionResetDescription)]
    public void ResetTimer()
    {
        isDone = false;
        timeStamp = new DateTime();

        currentState = TimerState.NEW;
        loopCount = 0;
        UnifyDebugger.Log("Timer Reseted");
        SavePersistentData();
    }

    /// <summary>
    /// Both branches set the limit, and when the limit was disabled it is enabled first. The value
    /// passes through the limitTimeSpan setter, so fractions and whole days are dropped. Because it
    /// takes a parameter, it is not in actionsList, whose entries are parameterless.
    /// </summary>
    [SuperTriggerAction(actionSetTimeName, actionSetTimeDescription, SetTimeActionParam0)]
    public void SetTime(float value)
    {
        if (ExistsTimeLimit)
        {


            UnifyDebugger.Log("SetTime value=" + value);
            limitTimeSpan = TimeSpan.FromSeconds(value);

        }
        else
        {
            UnifyDebugger.Log("flag ExistsTimeLimit=false,");
            ExistsTimeLimit = true;
            UnifyDebugger.Log("SetTime value=" + value);
            limitTimeSpan = TimeSpan.FromSeconds(value);

        }
    }


    #endregion


    #region events

    [SuperTriggerEvent(TimeStartedEventName, TimeStartedEventDesc)]
    public event EventHandler<EventArgs> TimeStartedEvent;
    /// <summary>
    /// The initializing flag set in Start keeps restored state from raising events. Otherwise the
    /// event is raised both by its string key and through the C# event.
    /// </summary>
    public void RaiseTimerStartedEvent()
    {
        if (initializing)
        {
            UnifyDebugger.Log("dont call event on initializing=");
            return;
        }

        RaiseEvent(TimerComponent.evTimeStarted);
        RaiseEvent(TimeStartedEvent);
        UnifyDebugger.Log("event=" + TimerComponent.evTimeStarted);
    }

    [SuperTriggerEvent(TimerIsUpEventName, TimerIsUpEventDesc)]
    public event EventHandler<EventArgs> TimerIsUpEvent;
    public void RaiseTimerIsUpEvent()
    {
        if (initializing)
        {
            UnifyDebugger.Log("dont call event on initializing=");
            return;
        }
        RaiseEvent(TimerComponent.evTimerIsUp);
        RaiseEvent(TimerIsUpEvent);
        UnifyDebugger.Log("event=" + TimerComponent.evTimerIsUp);
    }

    [SuperTriggerEvent(TimerAllLoopsAreOverEventName, TimerAllLoopsAreOverEventDesc)]
    public event EventHandler<EventArgs> TimerAllLoopsAreOverEvent;
    public void RaiseTimerAllLoopsAreOverEvent()
    {
        if (initializing)
        {
            UnifyDebugger.Log("dont call event on initializing=");
            return;
        }
        RaiseEvent(TimerComponent.evTimerAllLoopsAreOver);
        RaiseEvent(TimerAllLoopsAreOverEvent);
        UnifyDebugger.Log("event=" + TimerComponent.evTimerAllLoopsAreOver);
    }
    #endregion

    void Awake()
    {
    }

    bool initializing;
    /// <summary>
    /// Events are muted while saved state loads. In the editor nothing is loaded, so the timer
    /// begins from its serialized fields.
    /// </summary>
    void Start()
    {
        initializing = true;
        UnifyDebugger.Log("Timer MONOBEHAVIOUR start");
        label.enabled = showTime;
        if (!Application.isEditor)
        {
            GetPersistentData();
        }
        initializing = false;
        updateLabel();

    }

    /// <summary>
    /// The label is redrawn every frame while shown, and only a running timer is checked against
    /// its limit.
    /// </summary>
    public void Update()
    {
        if (showTime)
        {
            updateLabel();
        }

        switch (currentState)
        {
            case TimerState.NEW:
            case TimerState.STOPPED:
            case TimerState.PAUSE:
                break;
            case TimerState.RUNNING:
                processState();
                break;
            default:
                UnifyDebugger.Log("state not implemented!");
                break;
        }
    }
    public override string name
    {
        get { return "Timer"; }
    }

    /// <summary>
    /// Built once, by copying the base entries and adding four parameterless actions;
    /// Dictionary.Add throws if the base already holds one of these keys.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);

                _actionsList.Add(actionStart, StartTimer);
                _actionsList.Add(actionPause, PauseTimer);
                _actionsList.Add(actionStop, StopTimer);
                _actionsList.Add(actionReset, ResetTimer);
            }

            return _actionsList;
        }
    }

    /// <summary>
    /// Built once; the timer's three keys map to null handlers and match the strings passed to
    /// RaiseEvent.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

                _eventsList.Add(evTimerIsUp, null);
                _eventsList.Add(evTimerAllLoopsAreOver, null);
                _eventsList.Add(evTimeStarted, null);
            }

            return _eventsList;
        }
    }

    public override void OnInstantiate()
    {
        base.OnInstantiate();
    }

    public override BoxCollider GetMainCollider()
    {
        return collider;
    }

    public override Vector2 GetMainSize()
    {
        return rectTransform.rect.size;
    }

    public override void OnRevert()
    {
    }

    public override void OnCluster()
    {
    }

    protected override void HideColliders_Child()
    {
    }

    protected override void HideMeshes()
    {
    }
    /// <summary>
    /// The Vector2 size converts to a Vector3 with zero depth, so the collider matches the rect's
    /// width and height.
    /// </summary>
    public override void UpdateCollider()
    {
        collider.size = rectTransform.rect.size;
    }

    /// <summary>
    /// Hiding the component also sets showTime, which disables the label and stops the per-frame
    /// redraw in Update.
    /// </summary>
    public override bool visibleSelf
    {
        get
        {
            return base.visibleSelf;
        }

        set
        {
            base.visibleSelf = value;

            showTime = value;
        }
    }

    /// <summary>
    /// The touch methods keep the box collider's enabled flag in step with touchability.
    /// </summary>
    public override void EnableTouch()
    {
        base.EnableTouch();

        collider.enabled = true;
    }

    public override void DisableTouch()
    {
        base.DisableTouch(); ;

        collider.enabled = false;
    }

    public override void SetTouchability(bool value)
    {
        base.SetTouchability(value);

        collider.enabled = value;
    }
}

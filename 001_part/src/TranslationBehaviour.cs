/*
 * Moves a game object's local position between its placed spot and an x,y offset using iTween, and
 * exposes play, reset and revert as named actions with began and ended events. Start fixes the two
 * endpoints from the move type and snaps the object to the start point. Each play or revert stops
 * any running coroutine before starting Move. Move hands the tween to iTween, or sets the position
 * directly when the object is inactive. It then raises the began event, waits out the tween's
 * delay and time, and raises the ended event.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class TranslationBehaviour : BaseBehaviour
{
    #region Static

    private const string offsetPropertyName = "Offset";
    private const string offsetPropertyDesc = "Description for the <b>Offset</b> property.";
    private const string delayPropertyName = "Delay";
    private const string delayPropertyDesc = "Description for the <b>Delay</b> property.";
    private const string timePropertyName = "Time";
    private const string timePropertyDesc = "Description for the <b>Time</b> property.";
    private const string moveTypePropertyName = "Move Type";
    private const string moveTypePropertyDesc = "Description for the <b>Move Type</b> property.";
    private const string loopTypePropertyName = "Loop Type";
    private const string loopTypePropertyDesc = "Description for the <b>Loop Type</b> property.";
    private const string easeTypePropertyName = "Ease Type";
    private const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";

    /* Actions */
    private const string playTransitionActionName = "Play Transition";
    private const string playTransitionActionDesc = "Description for the <b>Play Transition</b> action.";
    private const string pauseTransitionActionName = "Pause Transition";
    private const string pauseTransitionActionDesc = "Description for the <b>Pause Transition</b> action.";
    private const string resumeTransitionActionName = "Resume Transition";
    private const string resumeTransitionActionDesc = "Description for the <b>Resume Transition</b> action.";
    private const string resetTransitionActionName = "Reset Transition";
    private const string resetTransitionActionDesc = "Description for the <b>Reset Transition</b> action.";
    private const string revertTransitionActionName = "Revert Transition";
    private const string revertTransitionActionDesc = "Description for the <b>Revert Transition</b> action.";

    /* Events */
    private const string transitionBeganEventName = "Transition Began";
    private const string transitionBeganEventDesc = "Description for the <b>Transition Began</b> event.";
    private const string transitionEndedEventName = "Transition Ended";
    private const string transitionEndedEventDesc = "Description for the <b>Transition Ended</b> event.";
    public static readonly string evTransitionBegan = "Transition Began";
    public static readonly string evTransitionEnded = "Transition Ended";
    #endregion

    #region Enums

    public enum MoveType
    {
        IN,
        OUT
    }

    #endregion

    #region Variables

    #region Private variables

    [HideInInspector]
    [SerializeField]
    private Vector2 _offset = Vector2.zero;

    [SerializeField]
    [HideInInspector]
    private float _delay = 0.0f;

    [HideInInspector]
    [SerializeField]
    private float _time = 1.0f;

    [SerializeField]
    [HideInInspector]
    private MoveType _moveType = MoveType.IN;

    [HideInInspector]
    [SerializeField]
    private iTween.LoopType _loopType = iTween.LoopType.none;

    [SerializeField]
    [HideInInspector]
    private iTween.EaseType _easeType = iTween.EaseType.easeOutQuad;

    #endregion

    #region Protected variables
    /* Events */

    private EventHandler<EventArgs> transitionBeganInvoker;
    private EventHandler<EventArgs> transitionEndedInvoker;


    /// <summary>
    /// Both endpoints are computed once in Start, so later changes to offset or moveType do not
    /// move them.
    /// </summary>
    private Vector3 startPosition;
    private Vector3 endPosition;
    private Coroutine moveCoroutine;

    #endregion

    #endregion

    #region Events

    [SuperTriggerEvent(transitionBeganEventName, transitionBeganEventDesc)]
    public event EventHandler<EventArgs> transitionBeganEvent
    {
        add { transitionBeganInvoker += value; }
        remove { transitionBeganInvoker -= value; }
    }

    [SuperTriggerEvent(transitionEndedEventName, transitionEndedEventDesc)]
    public event EventHandler<EventArgs> transitionEndedEvent
    {
        add { transitionEndedInvoker += value; }
        remove { transitionEndedInvoker -= value; }
    }

    #endregion

    #region Properties

    [SuperTriggerProperty(offsetPropertyName, offsetPropertyDesc)]
    public Vector2 offset
    {
        get { return _offset; }
        set { _offset = value; }
    }

    [SuperTriggerProperty(delayPropertyName, delayPropertyDesc)]
    public float delay
    {
        get { return _delay; }
        set { _delay = value; }
    }

    [SuperTriggerProperty(timePropertyName, timePropertyDesc)]
    public float time
    {
        get { return _time; }
        set { _time = value; }
    }

    [SuperTriggerProperty(moveTypePropertyName, moveTypePropertyDesc)]
    public MoveType moveType
    {
        get { return _moveType; }
        set { _moveType = value; }
    }

    [SuperTriggerProperty(loopTypePropertyName, loopTypePropertyDesc)]
    public iTween.LoopType loopType
    {
        get { return _loopType; }
        set { _loopType = value; }
    }


    [SuperTriggerProperty(easeTypePropertyName, easeTypePropertyDesc)]
    public iTween.EaseType easeType
    {
        get { return _easeType; }
        set { _easeType = value; }
    }

    #endregion

    #region Action

    [SuperTriggerAction(playTransitionActionName, playTransitionActionDesc)]
    public void PlayTransition()
    {
        // Any earlier coroutine is stopped before the new one starts, so only the latest raises
        // its end event and ResetTransition can stop it through the stored handle.
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
        moveCoroutine = StartCoroutine(Move());
    }

    [SuperTriggerAction(resetTransitionActionName, resetTransitionActionDesc)]
    public void ResetTransition()
    {
        // Stops only iTween's "move" tweens on this object, then snaps to the start point.
        // Stopping the coroutine means a transition that already raised its began event never
        // raises its ended event.
        iTween.Stop(gameObject, "move");

        transform.localPosition = startPosition;

        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
    }

    [SuperTriggerAction(revertTransitionActionName, revertTransitionActionDesc)]
    public void RevertTransition()
    {
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
        // Same path as PlayTransition but aimed at startPosition, so an IN transition slides back
        // out to the offset.
        moveCoroutine = StartCoroutine(Move(true));
    }

    #endregion

    #region Methods

    #region Private Methods

    private void Awake()
    {
        // Calls the base Awake explicitly because this private Awake hides it.
        base.Awake();

        // The true argument includes inactive children, so images under disabled children also get
        // the mask effect.
        Image3D[] images = base.gameObject.GetComponentsInChildren<Image3D>(true);

        foreach (Image3D f in images)
            f.SetEffects(Image3D.EfxType.MASK);
    }

    private void Start()
    {
        // With IN the object starts at the offset and ends where it was placed; with OUT it is the
        // reverse. Example: placed at (0,0,5) with offset (300,0) and IN, start is (300,0,5) and
        // end is (0,0,5).
        switch (moveType)
        {
            case MoveType.IN:
                startPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
                endPosition = transform.localPosition;
                break;
            case MoveType.OUT:
                startPosition = transform.localPosition;
                endPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
                break;
        }

        // Puts the object at startPosition before any transition runs, so an IN element starts
        // hidden at its offset.
        ResetTransition();
    }

    private IEnumerator Move(bool revert = false)
    {
        Hashtable options = new Hashtable();
        // Keys follow iTween's hashtable option names; islocal makes the target a local position,
        // matching the localPosition used for both endpoints.
        options.Add("position", !revert ? endPosition : startPosition);
        options.Add("delay", delay);
        options.Add("time", time);
        options.Add("looptype", loopType);
        options.Add("easetype", easeType);
        options.Add("islocal", true);

        // iTween animates only active objects, so an inactive one is placed at the target at once.
        // The began and ended events still follow the same timing.
        if (gameObject.activeInHierarchy)
            iTween.MoveTo(gameObject, options);
        else
            gameObject.transform.localPosition = !revert ? endPosition : startPosition;

        OnMoveStart();

        // The 0.1 s margin lets the tween's nominal end pass before the ended event. With delay
        // 0.5 and time 1 the wait is 1.6 s, and it uses scaled time.
        yield return new WaitForSeconds(delay + time + 0.1f);

        OnMoveComplete();
    }

    private void OnMoveStart()
    {
        // Each event is raised twice: once by its name and once through the invoker delegate that
        // the public event accessors fill.
        RaiseEvent(evTransitionBegan);
        RaiseEvent(transitionBeganInvoker);
    }

    void OnMoveUpdate()
    {

    }

    void OnMoveComplete()
    {
        RaiseEvent(evTransitionEnded);
        RaiseEvent(transitionEndedInvoker);
    }

    private string GetTransitionDescription()
    {
        string value = string.Empty;

        switch (moveType)
        {
            case MoveType.IN:
                // Builds the label from translated words. For IN with offset (120, -40) it reads
                // "[" + GetText("In") + " " + GetText("from") + " (120, -40)]".
                value = "[" + TextManager.GetText("In") + " " + TextManager.GetText("from") + " (" + offset.x + ", " + offset.y + ")]";
                break;
            case MoveType.OUT:
                value = "[" + TextManager.GetText("Out") + " " + TextManager.GetText("to") + " (" + offset.x + ", " + offset.y + ")]";
                break;
        }

        return value;
    }

    #endregion

    #endregion

    #region Override methods

    /// <summary>
    /// Built lazily on first access and then cached in the base class field. Only play, reset and
    /// revert are registered here.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>();

                /* Actions */
                _actionsList.Add(playTransitionActionName, PlayTransition);
                _actionsList.Add(resetTransitionActionName, ResetTransition);
                _actionsList.Add(revertTransitionActionName, RevertTransition);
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
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>();

                /* Events */
                _eventsList.Add(evTransitionBegan, null);
                _eventsList.Add(evTransitionEnded, null);
            }

            return _eventsList;
        }
    }

    public override string name
    {
        get
        {
            return "Translation";
        }
    }

    public override string description
    {
        get
        {
            // The description is rebuilt on every read, so it reflects the current moveType and
            // offset rather than the endpoints fixed in Start.
            return GetTransitionDescription();
        }
    }

    #endregion
}

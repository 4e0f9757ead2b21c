/*
 * Moves its object through a list of local-space waypoints with iTween.MoveTo, driven by
 * trigger-system actions that play, pause, resume, reset and reverse the move. Start copies
 * waypointList into waypointArray, which every move reads, so Start must run first and list edits
 * only take effect after the next Start. iTween calls back by name at the start and end of each
 * move to raise the began and ended events. Unless vectorFront is NONE, it also calls back on each
 * update to turn the object toward its heading. Editor helpers edit the list and draw it as
 * gizmos.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;



// Component pour déplacement via path
[System.Serializable]
public class PathTranslationBehaviour : BaseBehaviour{
	[HideInInspector]
	[SerializeField]
	private List<Vector3> _waypointList;
    private const string waypointListPropertyName = "Waypoint List";
    private const string waypointListPropertyDesc = "Description for the <b>Waypoint List</b> property.";
    [SuperTriggerProperty(waypointListPropertyName, waypointListPropertyDesc)]
    public List<Vector3> waypointList{
		// Created on first access, so callers never see null.
		get{ if(_waypointList == null) { _waypointList = new List<Vector3>(); } return _waypointList;  }
	}

	[SerializeField]
	[HideInInspector]
	private float _delay = 0;
    private const string delayPropertyName = "Delay";
    private const string delayPropertyDesc = "Description for the <b>Delay</b> property.";
    [SuperTriggerProperty(delayPropertyName, delayPropertyDesc)]
    public float delay{
		get{ return _delay; }
		set{ _delay = value; }
	}
	
	[HideInInspector]
	[SerializeField]
	private float _time = 1F;
    private const string timePropertyName = "Time";
    private const string timePropertyDesc = "Description for the <b>Time</b> property.";
    [SuperTriggerProperty(timePropertyName, timePropertyDesc)]
    public float time{
		get{ return _time; }
		set{ _time = value; }
	}
	
	/// <summary>
	/// Names the side of the object that should lead while it moves; the numeric value sets the
	/// rotation offset in OnTransitionUpdate, and NONE turns the rotation off.
	/// </summary>
	public enum Direction{
		NONE	=	0,
		RIGHT	=	1,
		UP		=	2,
		LEFT	=	3,
		DOWN	=	4,
	}
	
	[SerializeField]
	[HideInInspector]
	private Direction _vectorFront = Direction.RIGHT;
    private const string vectorFrontPropertyName = "Vector Front";
    private const string vectorFrontPropertyDesc = "Description for the <b>Vector Front</b> property.";
    [SuperTriggerProperty(vectorFrontPropertyName, vectorFrontPropertyDesc)]
    public Direction vectorFront{
		get{ return _vectorFront; }
		set{ _vectorFront = value; }
	}
	
	[HideInInspector]
	[SerializeField]
	private iTween.LoopType _loopType;
    private const string loopTypePropertyName = "Loop Type";
    private const string loopTypePropertyDesc = "Description for the <b>Loop Type</b> property.";
    [SuperTriggerProperty(loopTypePropertyName, loopTypePropertyDesc)]
    public iTween.LoopType loopType{
		get{ return _loopType; }
		set{ _loopType = value; }
	}
	
	[SerializeField]
	[HideInInspector]
	private iTween.EaseType _easeType = iTween.EaseType.linear;
    private const string easeTypePropertyName = "Ease Type";
    private const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";
    [SuperTriggerProperty(easeTypePropertyName, easeTypePropertyDesc)]
    public iTween.EaseType easeType{
		get{ return _easeType; }
		set{ _easeType = value; }
	}

	[HideInInspector]
	public Vector2 waypointScrollPos = Vector2.zero;
	
	/// <summary>
	/// Snapshot of waypointList taken in Start, read by every move and by ResetTransition.
	/// </summary>
	Vector3[] waypointArray;

	/// <summary>
	/// Position at the previous update; its difference from currentPosition gives the heading.
	/// </summary>
	Vector3 lastPosition;
	Vector3 currentPosition;

	int pingIndex;
	DateTime pingTime;
	
	/*
	triggers
	-----------------------
	Transition Ended - fired when transition ends
	Transition Began - fired when transtion begins

	actions
	-----------------------
	Play Transition - initiate transition;
	Pause Transition - interrupt transition, keeping track of current position
	Resume Transition - resume transition, keeping track of current position
	Reset Transition - forget last position, bring back object to its first configured position

	the player flow for transitions
	 - play transition
	 	- itween 
		- transition ends
     */
	public static readonly string evTransitionBegan = "Transition Began";
	public static readonly string evTransitionEnded = "Transition Ended";

    private const string playTransitionActionName = "Play Transition";
    private const string playTransitionActionDesc = "Description for the <b>Play Transition</b> action.";
    [SuperTriggerAction(playTransitionActionName, playTransitionActionDesc)]
    public void PlayTransition(){
		Move();
	}
    private const string pauseTransitionActionName = "Pause Transition";
    private const string pauseTransitionActionDesc = "Description for the <b>Pause Transition</b> action.";
    [SuperTriggerAction(pauseTransitionActionName, pauseTransitionActionDesc)]
    public void PauseTransition(){
		// Pauses only tweens of type move on this object; ResumeTransition continues them from
		// where they stopped.
		iTween.Pause(gameObject, "move");
	}
    private const string resumeTransitionActionName = "Resume Transition";
    private const string resumeTransitionActionDesc = "Description for the <b>Resume Transition</b> action.";
    [SuperTriggerAction(resumeTransitionActionName, resumeTransitionActionDesc)]
    public void ResumeTransition(){
		iTween.Resume(gameObject, "move");
	}
    private const string resetTransitionActionName = "Reset Transition";
    private const string resetTransitionActionDesc = "Description for the <b>Reset Transition</b> action.";
    [SuperTriggerAction(resetTransitionActionName, resetTransitionActionDesc)]
    public void ResetTransition(){
		// Stops the move and puts the object back on the first snapshot point, so the next Play
		// starts from the beginning.
		iTween.Stop(gameObject, "move");
		
		transform.localPosition = waypointArray[0];
	}
    private const string revertTransitionActionName = "Revert Transition";
    private const string revertTransitionActionDesc = "Description for the <b>Revert Transition</b> action.";
    [SuperTriggerAction(revertTransitionActionName, revertTransitionActionDesc)]
    public void RevertTransition(){
		Move(true);
	}

    private const string transitionBeganEventName = "Transition Began";
    private const string transitionBeganEventDesc = "Description for the <b>Transition Began</b> event.";
    private EventHandler<EventArgs> transitionBeganInvoker;
    [SuperTriggerEvent(transitionBeganEventName, transitionBeganEventDesc)]
    public event EventHandler<EventArgs> transitionBeganEvent {
        remove {
            transitionBeganInvoker -= value;
        }
        add {
            transitionBeganInvoker += value;
        }
    }

    private const string transitionEndedEventName = "Transition Ended";
    private const string transitionEndedEventDesc = "Description for the <b>Transition Ended</b> event.";
    private EventHandler<EventArgs> transitionEndedInvoker;
    [SuperTriggerEvent(transitionEndedEventName, transitionEndedEventDesc)]
    public event EventHandler<EventArgs> transitionEndedEvent {
        remove {
            transitionEndedInvoker -= value;
        }
        add {
            transitionEndedInvoker += value;
        }
    }

	void Awake(){
		base.Awake();
	}
	
	void Start () {
		// Needs at least one waypoint. For a looping move the first point is appended when the
		// path is not already closed: [A, B, C] becomes [A, B, C, A], so each loop returns to its
		// start.
		if(loopType == iTween.LoopType.loop && waypointList[0] != waypointList[waypointList.Count - 1]){
			waypointList.Add(waypointList[0]);
		}

		waypointArray = waypointList.ToArray();
		transform.localPosition = waypointArray[0];
	}
	
	void Move(bool revert = false){
		
		// Starting reference for the heading computed in OnTransitionUpdate.
		lastPosition = transform.localPosition;
		
		Hashtable parameters;
		
		Vector3[] path = waypointArray;
		if(revert){
			// Reversing a clone keeps waypointArray in forward order; reversing it in place would
			// flip the stored path on every revert.
			path = (Vector3[])waypointArray.Clone();
			Array.Reverse(path);
		}
		
		// islocal matches the local positions stored in the waypoints; movetopath false skips the
		// lead-in curve from the current position to the path's first point; orienttopath is off
		// because OnTransitionUpdate handles rotation.
		parameters = new Hashtable(){
			{"path", path},
			{"delay", delay},
			{"time", time},
			{"looptype", loopType},
			{"easetype", easeType},
			{"islocal", true},
			{"movetopath", false},
			{"orienttopath", false},
			{"onstart", "OnTransitionStart"},
			{"oncomplete", "OnTransitionComplete"},
		};
		
		// Without this callback the object keeps its rotation for the whole move.
		if(vectorFront != Direction.NONE){
			parameters.Add("onupdate", "OnTransitionUpdate");
		}
		
		iTween.MoveTo(gameObject, parameters);
	}
	
	void OnTransitionStart(){
		// evTransitionBegan holds the same text as transitionBeganEventName, so both raises refer
		// to one event.
		RaiseEvent(evTransitionBegan);
		RaiseEvent(transitionBeganInvoker);
	}
	
	void OnTransitionUpdate(){
		currentPosition = transform.localPosition;
		
		Vector3 diff = currentPosition - lastPosition;
		// Heading of the last step in degrees, counter-clockwise from the x axis; a step of zero
		// length gives Atan2(0, 0) = 0.
		float rot = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
		// Subtracting 90 × (vectorFront − 1) turns the chosen side toward the heading: RIGHT
		// subtracts 0, UP 90, LEFT 180, DOWN 270. Moving straight up (rot 90) gives 0 degrees with
		// UP and 90 degrees with RIGHT.
		transform.rotation = Quaternion.Euler(0, 0, rot - 90 * ((int)vectorFront - 1) );
		
		lastPosition = currentPosition;
	}
	
	void OnTransitionComplete(){
		RaiseEvent(evTransitionEnded);
		RaiseEvent(transitionEndedInvoker);
	}
	
	/// <summary>
	/// UI Support
	/// </summary>
	/// 
	
	public void AddWaypoint(){
		// Appends a point built from the x and y of myComponent.position and the local z of
		// myComponent's transform; the move uses it only after Start copies the list again.
		waypointList.Add(new Vector3(myComponent.position.x, myComponent.position.y, myComponent.transform.localPosition.z));
	}
	
	public void RemoveWaypoint(int index){
		waypointList.RemoveAt(index);
	}
	
	public void SetWaypoint(int index, float pointX, float pointY){
		// Keeps the waypoint's current z and changes only x and y.
		SetWaypoint(index, pointX, pointY, waypointList[index].z);
	}
	
	public void SetWaypoint(int index, float pointX, float pointY, float pointZ){
		waypointList[index] = new Vector3( pointX, pointY, pointZ );
	}
	
	public void PingWaypoint(int index){
		pingIndex = index;
		pingTime = DateTime.Now;
	}
	
	void OnDrawGizmos(){
		// Grouped components draw in their first group's space, and others draw in their parent's
		// space.
		Gizmos.matrix = myComponent.isGrouped ? myComponent.GetFirstGroup().transform.localToWorldMatrix : myComponent.transform.parent.localToWorldMatrix;
		
		// A path needs two points, so a single waypoint gets only its sphere.
		if(waypointList.Count >= 2)
			iTween.DrawPath(waypointList.ToArray(), Color.cyan);
		
		for(int i = 0; i < waypointList.Count; i++){
			Vector3 curr = waypointList[i];
			
			// Colour runs from cyan at the first point to blue at the last: with 5 points, i = 2
			// gives 2 / 4 = 0.5; the Max keeps a single point from dividing by zero.
			Gizmos.color = Color.Lerp(Color.cyan, Color.blue, ((float)i) / Mathf.Max((float)waypointList.Count - 1f, 1f));
			Gizmos.DrawWireSphere(curr, 50);
		}
	}
	
	private string GetAnimationDescription(){
		
		// Always empty, so this behaviour shows no description.
		string description = string.Empty;
		
		return description;
    }

    public override string name {
        get {
            return "Path Animation";
        }
    }

    public override string description {
        get {
            return GetAnimationDescription();
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.Action> actionsList {
        get {
            if (_actionsList == null) {
                // Built once and cached; maps each action's display name to its method for the
                // trigger system.
                _actionsList = new System.Collections.Generic.Dictionary<string, System.Action>() {
                    { playTransitionActionName, PlayTransition },
                    { pauseTransitionActionName, PauseTransition },
                    { resumeTransitionActionName, ResumeTransition },
                    { resetTransitionActionName, ResetTransition },
                    { revertTransitionActionName, RevertTransition },
                };
            }

            return _actionsList;
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                _eventsList = new System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>>(){
                    { evTransitionBegan, null },
                    { evTransitionEnded, null },
                };
            }

            return _eventsList;
        }
    }
}

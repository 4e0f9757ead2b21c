/*
 * Models an area that drag widgets can be dropped onto and snapped into. DropTest is the entry
 * point: it checks that the drag is in the allowed list and inside the chosen shape (circle,
 * rectangle or ellipse around the area's position), then applies the completion rule and records
 * the drag in snappedDragList. It also raises the named events and the matching delegate events
 * for completed, right, wrong and fully completed. UnDrop and ResetArea remove drags again. When
 * the area belongs to a group, a DropAreaGroupingManager on the first group's GameObject is told
 * of every completion and removal. Start must run before DropTest or UnDrop, because it creates
 * snappedDragList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TouchScript;
using TouchScript.Hit;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;
using TouchScript.Gestures.Transform;
using TouchScript.Utils;
using TouchScript.InputSources;

/// <summary>
/// Class that defines a drop area.
/// </summary>
public class DropAreaComponent : BaseComponent
{
	/// <summary>
	/// Only resetAreaActionName is read in code, as the key of the action in actionsList; the event
	/// and property attributes pass the same texts as literals.
	/// </summary>
	private const string allowedDragListPropertyName = "Allowed Drag List";
	private const string allowedDragListPropertyDesc = "Description for the <b>Allowed Drag List</b> property.";
	private const string completeOptionPropertyName = "Complete Option";
	private const string completeOptionPropertyDesc = "Description for the <b>Complete Option</b> property.";
	private const string snapOptionPropertyName = "Snap Option";
	private const string snapOptionPropertyDesc = "Description for the <b>Snap Option</b> property.";
	private const string snapOnCompletePropertyName = "Snap on Complete";
	private const string snapOnCompletePropertyDesc = "Description for the <b>Snap on Complete</b> property.";
	private const string snapRadiusPropertyName = "Snap Radius";
	private const string snapRadiusPropertyDesc = "Description for the <b>Snap Radius</b> property.";
	private const string rectSizePropertyName = "Rect Size";
	private const string rectSizePropertyDesc = "Description for the <b>Rect Size</b> property.";
	private const string ellipseRadiusPropertyName = "Ellipse Radius";
	private const string ellipseRadiusPropertyDesc = "Description for the <b>Ellipse Radius</b> property.";
	private const string resetAreaActionName = "Reset Area";
	private const string resetAreaActionDesc = "Description for the <b>Reset Area</b> action.";
	private const string areaFullyCompletedEventName = "Area Fully Completed";
	private const string areaFullyCompletedEventDesc = "Description for the <b>Area Fully Completed</b> event.";
	private const string areaCompletedEventName = "Area Completed";
	private const string areaCompletedEventDesc = "Description for the <b>Area Completed</b> event.";
	private const string areaCompletedRightEventName = "Area Completed Right";
	private const string areaCompletedRightEventDesc = "Description for the <b>Area Completed Right</b> event.";
	private const string areaCompletedWrongEventName = "Area Completed Wrong";
	private const string areaCompletedWrongEventDesc = "Description for the <b>Area Completed Wrong</b> event.";
	private const string areaResetedEventName = "Area Reseted";
	private const string areaResetedEventDesc = "Description for the <b>Area Reseted</b> event.";
	private const string allCompletedThisRightEventName = "All Areas Completed - This Right";
	private const string allCompletedThisRightEventDesc = "Description for the <b>All Areas Completed - This Right</b> event.";
	private const string allCompletedThisWrongEventName = "All Areas Completed - This Wrong";
	private const string allCompletedThisWrongEventDesc = "Description for the <b>All Areas Completed - This Wrong</b> event.";

	
	/// <summary>
	/// Option for completing a drop area.
	/// </summary>
	public enum CompleteOption
	{ 
		/// <summary>
		/// Once any drag is snapped, DropTest refuses every other drag until the area is emptied.
		/// </summary>
		LOCKONFIRST, 
		/// <summary>
		/// A new drag is accepted, and each drag already snapped gets ResetDrag before the new one
		/// is added.
		/// </summary>
		ALLOWSINGLE, 
		/// <summary>
		/// Any number of allowed drags may stay snapped; isRight is then true whenever at least one
		/// is snapped.
		/// </summary>
		ALLOWMANY 
	}

	/// <summary>
	/// Option for linking drag widgets to the class instance.
	/// </summary>
	public enum SnapOption 
	{ 
		/// <summary>
		/// Hit if the drag's position is within snapRadius of the area's position.
		/// </summary>
		RADIUS, 
		/// <summary>
		/// Hit if the drag's position lies in a rectSize box centred on the area's position.
		/// </summary>
		RECT, 
		/// <summary>
		/// Hit if the drag's position lies in an axis-aligned ellipse with half-axes
		/// ellipseRadius.x and ellipseRadius.y.
		/// </summary>
		ELLIPSE 
	}

	/// <summary>
	/// These settings are serialized but hidden, so they are edited through the properties below
	/// rather than drawn by the default inspector.
	/// </summary>
	[SerializeField, HideInInspector]
	private CompleteOption _completeOption;
	[SerializeField, HideInInspector]
	private SnapOption _snapOption;
	[SerializeField, HideInInspector]
	private bool _snapOnComplete = true;
	/// <summary>
	/// Default snap circle radius, in the same units as the positions compared in DropTest.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _snapRadius = 100;
	[SerializeField, HideInInspector]
	private Vector2 _rectSize = new Vector2(200, 200);
	[SerializeField, HideInInspector]
	private Vector2 _ellipseRadius = new Vector2(100, 100);

	/// <summary>
	/// May hold null entries after editing; Start removes them.
	/// </summary>
	[SerializeField]
	private List<DragBehaviour> _allowedDragList;
	
	/// <summary>
	/// These strings are the keys registered in eventsList and passed to RaiseEvent, so they must
	/// stay identical to the names in the SuperTriggerEvent attributes.
	/// </summary>
	public static readonly string evAreaFullyCompleted = "Area Fully Completed";
	public static readonly string evAreaCompleted = "Area Completed";
	public static readonly string evAreaCompletedRight = "Area Completed Right";
	public static readonly string evAreaCompletedWrong = "Area Completed Wrong";
	public static readonly string evAreaReseted = "Area Reseted";
	public static readonly string evAllCompleted_ThisRight = "All Areas Completed - This Right";
	public static readonly string evAllCompleted_ThisWrong = "All Areas Completed - This Wrong";

	/// <summary>
	/// Backing delegates for the public events; each is raised right after the named event of the
	/// same meaning.
	/// </summary>
	private EventHandler<EventArgs> areaFullyCompletedInvoker;
	private EventHandler<EventArgs> areaCompletedInvoker;
	private EventHandler<EventArgs> areaCompletedRightInvoker;
	private EventHandler<EventArgs> areaCompletedWrongInvoker;
	private EventHandler<EventArgs> areaResetedInvoker;
	private EventHandler<EventArgs> allCompletedThisRightInvoker;
	private EventHandler<EventArgs> allCompletedThisWrongInvoker;

	[HideInInspector]
	public Vector2 dragScrollPos = Vector2.zero;

	/// <summary>
	/// Called when [area fully completed].
	/// </summary>
	[SuperTriggerEvent("Area Fully Completed", "Description for the <b>Area Fully Completed</b> event.")]
	public event EventHandler<EventArgs> areaFullyCompletedEvent
	{
		add { areaFullyCompletedInvoker += value; }
		remove { areaFullyCompletedInvoker -= value; }
	}
	/// <summary>
	/// Called when [area completed].
	/// </summary>
	[SuperTriggerEvent("Area Completed", "Description for the <b>Area Completed</b> event.")]
	public event EventHandler<EventArgs> areaCompletedEvent
	{
		add { areaCompletedInvoker += value; }
		remove { areaCompletedInvoker -= value; }
	}
	/// <summary>
	/// Called when [area completed right].
	/// </summary>
	[SuperTriggerEvent("Area Completed Right", "Description for the <b>Area Completed Right</b> event.")]
	public event EventHandler<EventArgs> areaCompletedRightEvent
	{
		add { areaCompletedRightInvoker += value; }
		remove { areaCompletedRightInvoker -= value; }
	}
	/// <summary>
	/// Called when [area completed wrong].
	/// </summary>
	[SuperTriggerEvent("Area Completed Wrong", "Description for the <b>Area Completed Wrong</b> event.")]
	public event EventHandler<EventArgs> areaCompletedWrongEvent
	{
		add { areaCompletedWrongInvoker += value; }
		remove { areaCompletedWrongInvoker -= value; }
	}
	/// <summary>
	/// Called when [area reseted].
	/// </summary>
	[SuperTriggerEvent("Area Reseted", "Description for the <b>Area Reseted</b> event.")]
	public event EventHandler<EventArgs> areaResetedEvent
	{
		add { areaResetedInvoker += value; }
		remove { areaResetedInvoker -= value; }
	}
	/// <summary>
	/// Called when [all areas completed this right].
	/// </summary>
	[SuperTriggerEvent("All Areas Completed - This Right", "Description for the <b>All Areas Completed - This Right</b> event.")]
	public event EventHandler<EventArgs> allCompletedThisRightEvent
	{
		add { allCompletedThisRightInvoker += value; }
		remove { allCompletedThisRightInvoker -= value; }
	}
	/// <summary>
	/// Called when [all areas completed this wrong].
	/// </summary>
	[SuperTriggerEvent("All Areas Completed - This Wrong", "Description for the <b>All Areas Completed - This Wrong</b> event.")]
	public event EventHandler<EventArgs> allCompletedThisWrongEvent
	{
		add { allCompletedThisWrongInvoker += value; }
		remove { allCompletedThisWrongInvoker -= value; }
	}

	/// <summary>
	/// List of drags that are allowed to be snapped to this drop area.
	/// </summary>
	[SuperTriggerProperty("Allowed Drag List", "Description for the <b>Allowed Drag List</b> property.")]
	public List<DragBehaviour> allowedDragList{
		get{ 
			// Created on first read, so callers such as Start and DropTest never see null.
			if (_allowedDragList == null) {
				_allowedDragList = new List<DragBehaviour>();
			}
			return _allowedDragList; 
		}
	}
	/// <summary>
	/// Option for completing a drop area.
	/// </summary>
	[SuperTriggerProperty("Complete Option", "Description for the <b>Complete Option</b> property.")]
	public CompleteOption completeOption {
		get { return _completeOption; }
		set { _completeOption = value; }
	}
	/// <summary>
	/// Option for linking drag widgets to the class instance.
	/// </summary>
	[SuperTriggerProperty("Snap Option", "Description for the <b>Snap Option</b> property.")]
	public SnapOption snapOption {
		get { return _snapOption; }
		set { _snapOption = value; }
	}

	/// <summary>
	/// Snap drag inside the area or not.
	/// </summary>
	[SuperTriggerProperty("Snap on Complete", "Description for the <b>Snap on Complete</b> property.")]
	public bool snapOnComplete
	{
		get { return _snapOnComplete; }
		set { _snapOnComplete = value; }
	}
	/// <summary>
	/// Radius of the area in case the select snap is <i>Radius</i>.
	/// </summary>
	[SuperTriggerProperty("Snap Radius", "Description for the <b>Snap Radius</b> property.")]
	public float snapRadius
	{
		get { return _snapRadius; }
		// Negative input is clamped, so a radius of -5 is stored as 0 and only a drag exactly on
		// the centre passes the radius test.
		set { _snapRadius = Mathf.Max(value, 0); }
	}
	/// <summary>
	/// Size of the area in case the select snap is <i>Rect</i>.
	/// </summary>
	[SuperTriggerProperty("Rect Size", "Description for the <b>Rect Size</b> property.")]
	public Vector2 rectSize
	{
		get { return _rectSize; }
		set { _rectSize = value; }
	}
	/// <summary>
	/// Radius of the area in case the select snap is <i>Ellipse</i>.
	/// </summary>
	[SuperTriggerProperty("Ellipse Radius", "Description for the <b>Ellipse Radius</b> property.")]
	public Vector2 ellipseRadius
	{
		get { return _ellipseRadius; }
		set { _ellipseRadius = value; }
	}

	/// <summary>
	/// Set by OnCluster; null while the area is not grouped, and each notification checks for that.
	/// </summary>
	[SerializeField, HideInInspector]
	private DropAreaGroupingManager groupManager;

	/// <summary>
	/// Resets this instance.
	/// </summary>
	[SuperTriggerAction("Reset Area", "Description for the <b>Reset Area</b> action.")]
	public void ResetArea()
	{
		// Loops over a copy so that changes OnReset may make to snappedDragList cannot break the
		// loop; the list is cleared afterwards either way.
		foreach (var d in snappedDragList.ToArray())
		{
			d.OnReset(false, false);
		}
		snappedDragList.Clear();

		// Raised even when nothing was snapped, so listeners get a reset notice on every call.
		RaiseEvent(evAreaReseted);
		RaiseEvent(areaResetedInvoker);
	}

	/// <summary>
	/// Gets a value indicating whether this instance is complete.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
	/// </value>
	public bool isComplete
	{
		// Depends on snappedDragList, so it throws if read before Start has created the list.
		get { return snappedDragList.Count > 0; }
	}
	/// <summary>
	/// Gets a value indicating whether this instance is right.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is right; otherwise, <c>false</c>.
	/// </value>
	public bool isRight{
		// With one drag held, the area is right when that first drag lists this area among its
		// right drop areas. With ALLOWMANY, any snapped drag counts as right.
		get{ return completeOption != CompleteOption.ALLOWMANY? isComplete && snappedDragList.First().rightDropAreaList.Contains(this): isComplete; }
	}
	
	/// <summary>
	/// Drags currently snapped here, in drop order; the first entry decides isRight for the
	/// non-ALLOWMANY options.
	/// </summary>
	public List<DragBehaviour> snappedDragList;

	#region API

	/// <summary>
	/// <see cref="BaseComponent.Awake"/>
	/// </summary>
	protected override void Awake(){ 
		base.Awake();
	}
	/// <summary>
	/// <see cref="BaseComponent.Start"/>
	/// </summary>
	protected override void Start(){ 
		base.Start(); 

		// A new list on each Start; every method that reads this list depends on it.
		snappedDragList = new List<DragBehaviour>();

		for( int i = 0; i < allowedDragList.Count; i++ )
		{
			if( allowedDragList[i] == null )
			{
				// Stepping i back re-checks the same index after the shift; for [a, null, null, b]
				// both nulls are removed and [a, b] remains.
				allowedDragList.RemoveAt(i--);
			}
		}
	}
	/// <summary>
	/// See in drag drop classes.
	/// </summary>
	/// <param name="drag"></param>
	public bool DropTest( DragBehaviour drag ){
		// The area's reference point depends on the dragged widget: a detachable drag is compared
		// against the page-relative position, others against the plain position.
		Vector2 pos = drag.detachable?GetPositionRelativeToPage() :position;
		// Built centred on pos, so with rectSize 200x200 at (0,0) it spans -100 to 100 on each
		// axis.
		Rect rect = new Rect( pos.x-rectSize.x/2, pos.y-rectSize.y/2, rectSize.x, rectSize.y );

		// Drags outside the allowed list are refused before any shape test or state change.
		if( !allowedDragList.Contains(drag) ) {
			return false;
		}
			
		bool success = false;
		switch( snapOption ){
			case SnapOption.RADIUS:
				// Example: with pos (0,0), snapRadius 100 and the drag at (60,80), the distance is
				// exactly 100, so the drop succeeds.
				success = Vector2.Distance(drag.myComponent.position, pos) <= snapRadius;
				break;
			case SnapOption.RECT:
				// Only this case uses the rect built above; the test point is the drag component's
				// position.
				success = rect.Contains(drag.myComponent.position);

				break;
			case SnapOption.ELLIPSE:
				// Normalised ellipse test: with half-axes (100,50) and an offset of (60,40), the
				// sum is 0.36 + 0.64 = 1, which still counts as inside.
				success = Mathf.Pow(drag.myComponent.position.x-pos.x, 2)/Mathf.Pow(ellipseRadius.x, 2) +
						Mathf.Pow(drag.myComponent.position.y-pos.y, 2)/Mathf.Pow(ellipseRadius.y, 2) <= 1;
				break;
		}

		if( !success ){
			return false;
		}
		// A drag that is already snapped here reports success again without raising events a
		// second time.
		if( snappedDragList.Contains( drag ) ) {
			return true;
		}
		// Checked before the drag is taken from any other area, so a refused drag stays where it
		// was.
		if( completeOption == CompleteOption.LOCKONFIRST && snappedDragList.Count > 0 ){
			return false;
		}

		// Takes the drag out of its previous area first, so a drag is held in only one area's list
		// at a time.
		if( drag.isComplete && drag.snappedDropArea != this ){
			drag.snappedDropArea.UnDrop(drag);
		}
		
		// Clears out the earlier holders before the newcomer is added.
		if( completeOption == CompleteOption.ALLOWSINGLE && snappedDragList.Count > 0 ){
			snappedDragList.ForEach( delegate(DragBehaviour snappedDrag) {
				snappedDrag.ResetDrag();
			});
		}	
			
		// The snap target is the area's reference point. The drag only jumps there now when
		// snapOnComplete is set, and snapToSource follows the same flag.
		drag.dragScroll.snapToSource = snapOnComplete;
		drag.dragScroll.SetSnapPosition( pos );
		
		if(snapOnComplete)
			drag.dragScroll.GoToSnapPosition();
			
		// Added before the events below, so isRight already sees this drag and the list is
		// non-empty.
		snappedDragList.Add( drag );

		// COMPLETED is reported on every successful new drop; ALLOWMANY may report it a second
		// time below.
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
		
		RaiseEvent(evAreaCompleted);
		RaiseEvent(areaCompletedInvoker);

		// Exactly one of the right or wrong event pairs follows each new drop.
		if (isRight)
		{
			RaiseEvent(evAreaCompletedRight);
			RaiseEvent(areaCompletedRightInvoker);
		}
		else
		{
			RaiseEvent(evAreaCompletedWrong);
			RaiseEvent(areaCompletedWrongInvoker);
		}

		if (completeOption == CompleteOption.ALLOWMANY)
		{
			// True only when every allowed drag is snapped. Any later allowed drag is then already
			// in the list and returns early, so this fires once until something is removed.
			bool areAllDropAreaCompleted = allowedDragList.All(allowedDrag => snappedDragList.Contains(allowedDrag));
			
			if (areAllDropAreaCompleted)
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

				RaiseEvent(evAreaFullyCompleted);
				RaiseEvent(areaFullyCompletedInvoker);
			}
		}
		
		if (groupManager != null)
		{
			// Lets the group manager re-evaluate the whole group after this area changes.
			groupManager.OnComplete(this);
		}

		return true;
	}
	/// <summary>
	/// See in drag drop classes.
	/// </summary>
	public void UnDrop( DragBehaviour drag ){
		// Dropping a drag that is not held here is harmless: nothing is removed, but the
		// notifications below still run.
		if( snappedDragList.Contains( drag ) ){
			
			snappedDragList.Remove( drag );
		}
		// The named reset event fires only when the area is left empty, while the delegate event
		// and the group notice follow on every call.
		if (snappedDragList.Count == 0) {
			RaiseEvent(evAreaReseted);
		}
		RaiseEvent(areaResetedInvoker);

		
		if (groupManager != null)
		{
			groupManager.OnReset(this);
		}
	}

	#endregion


	#region General

	void OnDrawGizmos(){
		Gizmos.color = Color.red;
		// Draws in the area's local space, so the shapes follow its position, rotation and scale.
		Gizmos.matrix = transform.localToWorldMatrix;

		float x, y;
		Vector2[] points;
		switch (snapOption) {
			case SnapOption.RADIUS:
				// A sphere outline stands for the snap circle.
				Gizmos.DrawWireSphere( Vector3.zero, snapRadius );
				break;
			case SnapOption.RECT:
				// The box outline plus two centre lines show rectSize.
				Gizmos.DrawWireCube( Vector2.zero, rectSize );
				Gizmos.DrawLine( new Vector2( -rectSize.x/2, 0 ), new Vector2( rectSize.x/2, 0 ) );
				Gizmos.DrawLine( new Vector2( 0, -rectSize.y/2 ), new Vector2( 0, rectSize.y/2 ) );
				break;
			case SnapOption.ELLIPSE:
				Gizmos.DrawLine( new Vector2( -ellipseRadius.x, 0 ), new Vector2( ellipseRadius.x, 0 ) );
				Gizmos.DrawLine( new Vector2( 0, -ellipseRadius.y ), new Vector2( 0, ellipseRadius.y ) );

				// Approximates the ellipse with 36 points at 10-degree steps; for example, point 9
				// is at 90 degrees, at (0, ellipseRadius.y).
				points = new Vector2[36];
				for( int i=0; i<points.Length; i++ ){
					x = ellipseRadius.x*Mathf.Cos( 2*Mathf.PI/points.Length*i );
					y = ellipseRadius.y*Mathf.Sin( 2*Mathf.PI/points.Length*i );
					points[i] = new Vector2(x, y);

					if( i > 0 ){
						Gizmos.DrawLine( points[i-1], points[i] );
					}
				}
				// Closes the outline from the last point back to the first.
				Gizmos.DrawLine( points[points.Length-1], points[0] );


				break;
		}

	}

	/// <summary>
	/// <see cref="BaseComponent.Reset"/>
	/// </summary>
	public override void Reset()
	{
		base.Reset();
	}

	/// <summary>
	/// <see cref="BaseComponent.name"/>
	/// </summary>
	public override string name{
		get{
			// Fixed display name for this component type.
			return "Drop Area";
		}
	}

	/// <summary>
	/// <see cref="BaseComponent.OnInstantiate"/>
	/// </summary>
	public override void OnInstantiate()
	{
		base.OnInstantiate();
		
		// Runs OnCluster right away, so an area created inside a group gets its group manager
		// immediately.
		isManagedProperty = true;

		OnCluster();
	}

	/// <summary>
	/// <see cref="BaseComponent.GetMainTexture"/>
	/// </summary>
	/// <returns></returns>
	public override Texture GetMainTexture(){ 
		// A drop area has no texture, collider or size of its own; its extent comes only from the
		// snap settings.
		return null;
	}
	/// <summary>
	/// <see cref="BaseComponent.GetMainCollider"/>
	/// </summary>
	/// <returns></returns>
	public override BoxCollider GetMainCollider(){ 
		return null;
	}
	/// <summary>
	/// <see cref="BaseComponent.UpdateCollider"/>
	/// </summary>
	public override void UpdateCollider(){
	}
	/// <summary>
	/// <see cref="BaseComponent.GetMainSize"/>
	/// </summary>
	/// <returns></returns>
	public override Vector2 GetMainSize(){ 
		return Vector2.zero;	
	}

	/// <summary>
	/// <see cref="BaseComponent.OnRevert"/>
	/// </summary>
	public override void OnRevert(){
    }

	/// <summary>
	/// <see cref="BaseComponent.OnCluster"/>
	/// </summary>
	public override void OnCluster(){
        // Keeps groupManager in step with grouping. A grouped area reuses or creates the manager
        // on the first group's GameObject; an ungrouped one detaches from any previous manager.
        if (isGrouped)
		{
			groupManager = GetFirstGroup().gameObject.GetComponent<DropAreaGroupingManager>();
			if (groupManager == null) {
				groupManager = GetFirstGroup().gameObject.AddComponent<DropAreaGroupingManager>();
			}
            // Refresh runs each time, so the manager can take this area into account.
            groupManager.Refresh();
		}
		else
		{
			if (groupManager != null) {
				// The manager is told to drop this area before the reference is cleared.
				groupManager.Destroy(this);
				groupManager = null;
			}
		}
	}

	protected override void HideColliders_Child()
	{
	}

	protected override void HideMeshes()
	{
	}
	
	#endregion

	
	/// <summary>
	/// <see cref="BaseComponent.actionsList"/>
	/// </summary>
	public override Dictionary<string, Action> actionsList{
		get{
			if( _actionsList == null){
				// Built once and cached; it copies the base actions and adds ResetArea under its
				// name. Dictionary.Add throws if the base already has that key.
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				_actionsList.Add(resetAreaActionName, ResetArea);
			}
			return _actionsList;
		}
	}
	/// <summary>
	/// <see cref="BaseComponent.eventsList"/>
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList{
		get{
			if( _eventsList == null){
				// Each event name is registered with a null handler, as a key the event system can
				// look up; the actual raising goes through RaiseEvent.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				_eventsList.Add(evAreaCompleted, null);
				_eventsList.Add(evAreaCompletedRight, null);
				_eventsList.Add(evAreaCompletedWrong, null);
				_eventsList.Add(evAreaReseted, null);
				_eventsList.Add(evAreaFullyCompleted, null);
				_eventsList.Add(evAllCompleted_ThisRight, null);
				_eventsList.Add(evAllCompleted_ThisWrong, null);
			}
			return _eventsList;
		}
	}
}

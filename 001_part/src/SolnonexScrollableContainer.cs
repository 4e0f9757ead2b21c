/*
 * Keeps a grid of scrollable segments keyed by a two-part Point, tracks which one is current, and
 * forwards navigation calls (jump, move, next, previous) to that current segment. On Start it
 * gives sequential indexes first to the inspector array and then to child scrollables, can lay the
 * children out end to end, and then selects segment (0, defaultIndex2D). Selecting a segment can
 * be mirrored up a chain of outer containers. Every added segment's user events are re-raised with
 * this container as sender. Awake must run before any registration, since it creates the
 * dictionary.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TouchScript;

public class SolnonexScrollableContainer : MonoBehaviour {

	public enum AutoPosition{None, TopPivot, CenterPivot, BottonPivot};

	public float inBetweenSpace;
	public AutoPosition autoPosition = AutoPosition.None;
	public SolnonexScrollableContainer outterContainer;
	public int defaultIndex2D = 0;
	public bool autoFindOnChildrens = true;
	[SerializeField]
	public SolnonexScrollable[] scrollables;

	/// <summary>
	/// Maps a (primary, secondary) Point to its segment; it is created in Awake, so Count and the
	/// lookups throw if called before Awake.
	/// </summary>
	private Dictionary<Point, SolnonexScrollable> segments;

	/// <summary>
	/// Bounding box of every index ever added; Awake seeds Min at int.MaxValue and Max at
	/// int.MinValue so the first AddScrollable sets both to its own point, and removal does not
	/// shrink them.
	/// </summary>
	public Point Min { get; private set;}
	public Point Max { get; private set;}
	public Vector3 snapPosition{ get; private set; }
	public int Count{ get { return segments.Count; } }
	public Vector3 beginPosition{get; private set;}

	/// <summary>
	/// Segment the user last touched; it is separate from currentSegment and only drives the
	/// snapping and dragging checks and snap interruption.
	/// </summary>
	private SolnonexScrollable touchedSegment;
	public SolnonexScrollable currentSegment { get; private set; }

	protected EventHandler<UserEventArgs> userEventInvoker;

	public event EventHandler<UserEventArgs> UserEvent
    {
        add { userEventInvoker += value; }
        remove { userEventInvoker -= value; }
    }

    /// <summary>
    /// Re-raises a segment's event with the container as sender, so listeners see one source for
    /// all segments.
    /// </summary>
    protected virtual void ProxyUserEvent(object sender, UserEventArgs e)
    {
        if (userEventInvoker != null) userEventInvoker (this, e);
    }


	/// <summary>
	/// Primary index of the current segment, or 0 when none is selected, which looks the same as a
	/// real segment 0.
	/// </summary>
	public int currentIndex{
		get{ 
			if (currentSegment == null)
				return 0;
			
			return currentSegment.primarySegment;
		}
	}
	public int current2DIndex{
		get{ 
			if (currentSegment == null)
				return 0;
			
			return currentSegment.secondarySegment;
		}
	}

	/// <summary>
	/// Absolute jump handled by the current segment; returns false when none is selected.
	/// </summary>
	public bool JumpTo(int index, int index2d){
		
		if (currentSegment == null)
			return false;
		
		return currentSegment.JumpTo (index, index2d);
	}
	public bool JumpTo(int index){
		return JumpTo (index, 0);
	}

	/// <summary>
	/// Turns the absolute primary index into an offset from currentIndex, e.g. current 2 and
	/// MoveTo(5) passes 3; argument order follows orientation, and any other segment type returns
	/// false.
	/// </summary>
	public bool MoveTo(int index, int index2d){
		
		if (currentSegment == null)
			return false;

		if (currentSegment.type == SolnonexScrollable.Type.ONLY_HORIZONTAL) {
			return currentSegment.Goto (index2d, index - currentIndex, true);
		} else if (currentSegment.type == SolnonexScrollable.Type.ONLY_VERTICAL){
			return currentSegment.Goto (index - currentIndex, index2d, true);
		}
		
		return false;
	}
	public bool MoveTo(int index){
		return MoveTo (index, 0);
	}


	public void SetSnapPosition(Vector3 pos){
		snapPosition = pos;
	}

	/// <summary>
	/// A snap still running on the previously touched segment is interrupted before that segment is
	/// replaced.
	/// </summary>
	public void SetSegmentTouched(SolnonexScrollable touched){

		if (isSegmentSnapping())
			touchedSegment.InterruptSnap ();


		touchedSegment = touched;
	}
		
	/// <summary>
	/// Outer containers are updated first, recursively since true is passed on; if any of them
	/// fails, an error is logged and this container's current segment stays unchanged.
	/// </summary>
	public bool SetCurrentSegment(SolnonexScrollable scr, bool setOutterContainer = true){
		
		if (!segments.ContainsValue (scr))
			return false;
		
		if (setOutterContainer && outterContainer){
			if (!outterContainer.SetCurrentSegment (scr, true)) {

				UnifyDebugger.LogError("OutterContainer is not Syncronized!!!", outterContainer.gameObject);
				return false;
			}
		}
			
		currentSegment = scr;

		return true;
	}
	public bool SetCurrentSegment(Point index, bool setOutterContainer = true){
		
		if (!HasScrollableAt (index))
			return false;
		
		if (setOutterContainer && outterContainer){
			if (!outterContainer.SetCurrentSegment (index, true)) {
				
				UnifyDebugger.LogError("OutterContainer is not Syncronized!!!", outterContainer.gameObject);
				return false;
			}
		}


		UnifyDebugger.Log (">>" + index.row + ":" + index.col);

		if (index != Point.One)
			UnifyDebugger.Log ("Mudou");
		
		currentSegment = GetScrollableAt (index);
		
		return true;
	}

	public bool isSegmentSnapping(){
		return touchedSegment && touchedSegment.isSnapping;
	}

	public bool isSegmentDragging(){
		return touchedSegment && touchedSegment.isDragging;
	}

	/// <summary>
	/// A point that already exists gets the new segment in place of the old one, and the new
	/// segment's events are relayed through ProxyUserEvent.
	/// </summary>
	public void AddScrollable(SolnonexScrollable scroll, int index, int index2){
		
		Point newPoint = new Point (index, index2);
		
		Min = new Point (Mathf.Min (Min.a, index), Mathf.Min (Min.b, index2));
		Max = new Point (Mathf.Max (Max.a, index), Mathf.Max (Max.b, index2));
		
		if (segments.ContainsKey (newPoint))
			segments.Remove(newPoint);
		
		segments.Add (newPoint, scroll);

		scroll.UserEvent += ProxyUserEvent;
	}
	public void AddScrollable(SolnonexScrollable scroll, int index){
		AddScrollable (scroll, index, 0);
	}

	/// <summary>
	/// Unsubscribes the relay before removing; returns false when nothing is stored at that point.
	/// </summary>
	public bool RemoveScrallable(int index, int index2){
		
		Point newPoint = new Point (index, index2);

		SolnonexScrollable scr = GetScrollableAt (newPoint);

		if (scr == null)
			return false;

		scr.UserEvent -= ProxyUserEvent;

		return segments.Remove (newPoint);
	}
	public bool RemoveScrallable(int index){
		return RemoveScrallable (index, 0);
	}

	public bool HasScrollableAt(int index, int index2){
		return HasScrollableAt (new Point (index, index2));
	}
	public bool HasScrollableAt(int index){
		return HasScrollableAt (index, 0);
	}
	public bool HasScrollableAt(Point index){
		return segments.ContainsKey (index);
	}

	public SolnonexScrollable GetScrollableAt(int index, int index2){
		return GetScrollableAt (new Point (index, index2));
	}
	public SolnonexScrollable GetScrollableAt(int index){
		return GetScrollableAt (index, 0);
	}
	public SolnonexScrollable GetScrollableAt(Point index){
		SolnonexScrollable retorno;
		
		if (segments.TryGetValue (index, out retorno))
			return retorno;
		
		return null;
	}

	void Awake(){
		segments = new Dictionary<Point, SolnonexScrollable>();

		Min = new Point (int.MaxValue, int.MaxValue);
		Max = new Point (int.MinValue, int.MinValue);
	}


	/// <summary>
	/// Makes Start run once; Restart clears it so initialization runs again.
	/// </summary>
	bool started = false;
	
	/// <summary>
	/// Restart this instance.
	/// </summary>
	public void Restart(){
		started = false;
		Start ();
	}


	// Use this for initialization
	void Start () {
		if (started)
			return;
		started = true;
		
		// The starting local position becomes both the snap target and the position Reset returns
		// to.
		SetSnapPosition (transform.localPosition);
		beginPosition = transform.localPosition;

		// One counter serves both loops, so child scrollables are numbered after the inspector
		// array entries.
		int newIndex = 0;

		if (scrollables != null) {
			foreach (SolnonexScrollable scr in scrollables) {
				if(outterContainer)
					scr.SetContainers (this, outterContainer, newIndex++, defaultIndex2D);
				else
					scr.SetContainer (this, newIndex++, defaultIndex2D);
			}
		}


		if (autoFindOnChildrens) {

			// Passing true includes inactive children.
			SolnonexScrollable[] autofind = GetComponentsInChildren<SolnonexScrollable> (true);

			Vector3 pos = Vector3.zero;

			foreach (SolnonexScrollable scr in autofind) {
				
				if (outterContainer)
					scr.SetContainers (this, outterContainer, newIndex++, defaultIndex2D);
				else
					scr.SetContainer (this, newIndex++, defaultIndex2D);
				
				if (autoPosition != AutoPosition.None) {
					
					// newIndex is already incremented, so this branch hits the first child only if
					// the inspector array added none. TopPivot leaves pos at zero, CenterPivot
					// starts half a step in, BottonPivot a full step.
					if (newIndex == 1) {
						switch (autoPosition) {
						case AutoPosition.CenterPivot:
							pos = scr.mStepSize * 0.5f;
							break;
						case AutoPosition.BottonPivot:
							pos = scr.mStepSize;
							break;
						}
					} else {
						// Later segments advance half their own step here and half again after
						// placement, so each one sits half the previous step plus half its own
						// past the last. Example, vertical, TopPivot, 100-high steps: positions 0,
						// -100, -200.
						if (scr.type == SolnonexScrollable.Type.ONLY_VERTICAL)
							pos.y += (scr.mStepSize.y * 0.5f);
						else if (scr.type == SolnonexScrollable.Type.ONLY_HORIZONTAL)
							pos.x += (scr.mStepSize.x * 0.5f);
					}
					
					// Only the scrolling axis is offset; the cross axis stays at the container
					// origin.
					if (scr.type == SolnonexScrollable.Type.ONLY_VERTICAL)
						pos.x = 0;
					else if (scr.type == SolnonexScrollable.Type.ONLY_HORIZONTAL)
						pos.y = 0;
					
					
					// y is negated so segments stack downward from the origin.
					scr.transform.localPosition = Vector3.zero;
					scr.transform.Translate (pos.x, -pos.y, 0);

					if (scr.type == SolnonexScrollable.Type.ONLY_VERTICAL)
						pos.y += (scr.mStepSize.y * 0.5f);
					else if (scr.type == SolnonexScrollable.Type.ONLY_HORIZONTAL)
						pos.x += (scr.mStepSize.x * 0.5f);

				}
			}
		}

		Reset ();
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset(){
		// Selects primary 0 at the default secondary index without touching outer containers, then
		// moves the container back to its start position; if nothing exists at that point, the
		// current segment is left unchanged.
		Point index = new Point(0, defaultIndex2D);
		
		SetCurrentSegment(index, false);
		transform.localPosition = beginPosition;
		SetSnapPosition (beginPosition);
	}
	

	/// <summary>
	/// False when nothing is selected; otherwise the segment's own result.
	/// </summary>
	public bool Next(bool use2D = false){
		return currentSegment && currentSegment.Next(use2D);
	}

	public bool Previous(bool use2D = false){
		return currentSegment && currentSegment.Previous(use2D);
	}
}

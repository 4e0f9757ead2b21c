/*
 * Snaps dropped members of a group onto the completePosition of another member and reports when
 * the whole group is placed. OnDrop picks the nearest member whose radius contains the dropped
 * position, skipping members that are already complete and right. It snaps the source there and
 * records the pairing on both sides through theOneISnappedOn and theOneWhichSnappedOnMe. It then
 * scans every member and, if all are complete, raises a right or wrong event on the manager and on
 * each member. A drop near no member resets the source instead. OnComplete and OnReset break the
 * source's pairing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FitGroupingManager : BaseGroupingManager
{
	public static readonly string evCompletedRight = "Completed Right";
    public static readonly string evCompletedWrong = "Completed Wrong";

    [SuperTriggerEvent(completedRightEventName, completedRightEventDesc)]
	public event EventHandler<System.EventArgs> completedRightEvent
	{
		add { completedRightInvoker += value; }
		remove { completedRightInvoker -= value; }
	}

	[SuperTriggerEvent(completedWrongEventName, completedWrongEventDesc)]
	public event EventHandler<System.EventArgs> completedWrongEvent
	{
		add { completedWrongInvoker += value; }
		remove { completedWrongInvoker -= value; }
	}

	private const string resetAllActionName = "Reset All";
	private const string resetAllActionDesc = "Description for the <b>Reset All</b> action.";

    private const string completeAllActionName = "Complete All";
    private const string completeAllActionDesc = "Description for the <b>Complete All</b> action.";

    private const string completedRightEventName = "Completed Right";
	private const string completedRightEventDesc = "Description for the <b>Completed Right</b> event.";

	private const string completedWrongEventName = "Completed Wrong";
	private const string completedWrongEventDesc = "Description for the <b>Completed Wrong</b> event.";

	/// <summary>
	/// Backing delegates for the two public events, invoked through RaiseEventForAll.
	/// </summary>
	private EventHandler<System.EventArgs> completedRightInvoker;
	private EventHandler<System.EventArgs> completedWrongInvoker;

	public void OnDrop(FitBehaviour source)
	{
		FitBehaviour fitbehaviourComponent;
		// Nearest qualifying member so far. It stays null when no member's completePosition lies
		// within that member's own radius of the dropped position.
		FitBehaviour theOneTooClose = null;
		float distance;
		// Starts at float.MaxValue so that the first in-range distance always wins.
		float minDistance = float.MaxValue;
		bool complete = true;
		bool right = true;

		foreach (ActionReceiver item in itemList)
		{
			fitbehaviourComponent = item as FitBehaviour;

			// If the obj is already completed and right, then skip it
			if (fitbehaviourComponent.isComplete && fitbehaviourComponent.isRight)
				continue;

			// Measured in 2D from the dropped component's position to each member's
			// completePosition; the source itself is also tested unless it is already complete and
			// right.
			distance = Vector2.Distance(source.myComponent.position, fitbehaviourComponent.completePosition);

			// If the object is close to me...
			if (distance <= fitbehaviourComponent.radius && distance < minDistance)
			{
				minDistance = distance;
				theOneTooClose = fitbehaviourComponent;
			}
		}

		if (theOneTooClose != null)
		{
			// If the target already holds a different member and the source asks to reset others,
			// that occupant is reset first, so only the source is paired with the target.
			if (source.resetOthersOnComplete && theOneTooClose.theOneWhichSnappedOnMe != null && theOneTooClose.theOneWhichSnappedOnMe != source)
				theOneTooClose.theOneWhichSnappedOnMe.ResetOne();

			// The source is completed at the target's position before both sides of the pairing
			// are recorded.
			source.OnComplete(theOneTooClose.completePosition);
			source.theOneISnappedOn = theOneTooClose;
			theOneTooClose.theOneWhichSnappedOnMe = source;
		}

		// This second pass runs after snapping, so it sees the new state. complete turns false on
		// any incomplete member, and right turns false only on a complete but wrong member.
		// Example: states (complete, right), (complete, wrong) and (incomplete) leave complete
		// false, so no event is raised.
		foreach (ActionReceiver item in itemList)
		{
			fitbehaviourComponent = item as FitBehaviour;
            if (!fitbehaviourComponent.isComplete)
				complete = false;
            else if (!fitbehaviourComponent.isRight)
				right = false;
		}
        // Group events fire only for a drop that snapped; a drop with no member in range resets
        // the source instead.
        if (theOneTooClose != null)
        {
            if (complete)
            {
                RaiseEventForAll(right ? evCompletedRight : evCompletedWrong);
			    RaiseEventForAll(right ? completedRightInvoker : completedWrongInvoker);
            }
        }
        else
            source.OnReset();
	}

	/// <summary>
	/// Clears the pairing on both sides so that neither member keeps a reference to the other.
	/// </summary>
	public void OnComplete(FitBehaviour source)
	{
		if (source.theOneISnappedOn != null)
		{
			source.theOneISnappedOn.theOneWhichSnappedOnMe = null;
			source.theOneISnappedOn = null;
		}
	}

	/// <summary>
	/// Performs the same unpairing as OnComplete, for a source that is being reset.
	/// </summary>
	public void OnReset(FitBehaviour source)
	{
		if (source.theOneISnappedOn != null)
		{
			source.theOneISnappedOn.theOneWhichSnappedOnMe = null;
			source.theOneISnappedOn = null;
		}
	}

	/// <summary>
	/// Raises the key on the manager first and then on each member in list order.
	/// </summary>
	private void RaiseEventForAll(string eventKey)
	{
		RaiseEvent(eventKey);
		foreach (ActionReceiver component in itemList)
			component.RaiseEvent(eventKey);
	}

	private void RaiseEventForAll(EventHandler<System.EventArgs> eventHandler)
	{
		RaiseEvent(eventHandler);
		foreach (ActionReceiver component in itemList)
			component.RaiseEvent(eventHandler);
	}

	/// <summary>
	/// Resets each member; unlike CompleteAll, it raises no group event.
	/// </summary>
	[SuperTriggerAction(resetAllActionName, resetAllActionDesc)]
	public void ResetAll()
	{
		foreach (ActionReceiver item in itemList)
			(item as FitBehaviour).ResetOne();
	}

    /// <summary>
    /// Completes each member and then reports the group as right, without checking any member's
    /// isRight.
    /// </summary>
    [SuperTriggerAction(completeAllActionName, completeAllActionDesc)]
    public void CompleteAll()
    {
        foreach (ActionReceiver item in itemList)
            (item as FitBehaviour).CompleteOne();
        RaiseEventForAll(evCompletedRight);
        RaiseEventForAll(completedRightInvoker);
    }

    #region implemented abstract members of BaseGroupingManager

    public override string name { get { return "Fit Manager"; }}

	#endregion

	#region implemented abstract members of BaseComponent
	/// <summary>
	/// Built once and cached. Unlike the other managers, this list applies no isManagedProperty
	/// filter, so at runtime every group object that carries a FitBehaviour is kept.
	/// </summary>
	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null){
				_itemList = new List<ActionReceiver>();
				foreach (BaseComponent element in groupComponent.listObjects)
				{
					FitBehaviour component = element.GetComponent<FitBehaviour>();
                    if (component != null || !Application.isPlaying)
                    {
						_itemList.Add(component);
					}
				}
			}
			return _itemList;
		}
	}

	/// <summary>
	/// Maps both action display names to their methods, matching the SuperTriggerAction attributes.
	/// </summary>
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null){
				_actionsList = new Dictionary<string, Action>{
					{resetAllActionName, ResetAll},
                    {completeAllActionName, CompleteAll}
				};	
			}
			return _actionsList;
		}
	}


	/// <summary>
	/// Lists the two event keys with null handler values; the table is built once.
	/// </summary>
	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get {
			if (_eventsList == null){
                _eventsList = new Dictionary<string, EventHandler<System.EventArgs>>
                {
                    { evCompletedRight, null },
                    { evCompletedWrong, null }
				};
			}
			return _eventsList;
		}
	}
	#endregion
}

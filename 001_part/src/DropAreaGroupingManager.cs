/*
 * Coordinates a group's drop areas. Each area calls OnComplete or OnReset on this manager, which
 * checks every managed area and raises group events. When every area is complete, the manager
 * first tells each area whether it was right or wrong. It then raises the group completed event
 * followed by either the right or the wrong event, each both by key and through its subscribed
 * invoker. The reset events fire only once no area is still complete, or after ResetAll clears
 * every area. The managed list is built on first access and cached in _itemList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DropAreaGroupingManager : BaseGroupingManager
{
    /// <summary>
    /// Event keys raised by name through RaiseEvent(string) and listed in eventsList; their text
    /// matches the display names of the attributed events below.
    /// </summary>
    public static readonly string evAreasCompleted = "Areas Completed";
    public static readonly string evAreasCompletedRight = "Areas Completed Right";
    public static readonly string evAreasCompletedWrong = "Areas Completed Wrong";
	public static readonly string evAreasReseted = "Areas Reseted";

	/// <summary>
	/// Each public event only forwards subscriptions to a private invoker field, so
	/// RaiseEvent(handler) can later call the combined delegate.
	/// </summary>
	[SuperTriggerEvent(areasCompletedEventName, areasCompletedEventDesc)]
	public event EventHandler<System.EventArgs> areasCompletedEvent
	{
		add { areasCompletedInvoker += value; }
		remove { areasCompletedInvoker -= value; }
	}

	[SuperTriggerEvent(areasCompletedRightEventName, areasCompletedRightEventDesc)]
	public event EventHandler<System.EventArgs> areasCompletedRightEvent
	{
		add { areasCompletedRightInvoker += value; }
		remove { areasCompletedRightInvoker -= value; }
	}

	[SuperTriggerEvent(areasCompletedWrongEventName, areasCompletedWrongEventDesc)]
	public event EventHandler<System.EventArgs> areasCompletedWrongEvent
	{
		add { areasCompletedWrongInvoker += value; }
		remove { areasCompletedWrongInvoker -= value; }
	}

	[SuperTriggerEvent(areasResetedEventName, areasResetedEventDesc)]
	public event EventHandler<System.EventArgs> areasResetedEvent
	{
		add { areasResetedInvoker += value; }
		remove { areasResetedInvoker -= value; }
	}

	private const string resetAllActionName = "Reset All";
	private const string resetAllActionDesc = "Description for the <b>Reset All</b> action.";

	private const string areasCompletedEventName = "Areas Completed";
	private const string areasCompletedEventDesc = "Description for the <b>Areas Completed</b> event.";

	private const string areasCompletedRightEventName = "Areas Completed Right";
	private const string areasCompletedRightEventDesc = "Description for the <b>Areas Completed Right</b> event.";

	private const string areasCompletedWrongEventName = "Areas Completed Wrong";
	private const string areasCompletedWrongEventDesc = "Description for the <b>Areas Completed Wrong</b> event.";

	private const string areasResetedEventName = "Areas Reseted";
	private const string areasResetedEventDesc = "Description for the <b>Areas Reseted</b> event.";

	/// <summary>
	/// Scratch reference reused while walking itemList in OnComplete and OnReset; it is assigned
	/// before every use, so its value between calls is never read.
	/// </summary>
	private DropAreaComponent dropArea;

	private EventHandler<System.EventArgs> areasCompletedInvoker;
	private EventHandler<System.EventArgs> areasCompletedRightInvoker;
	private EventHandler<System.EventArgs> areasCompletedWrongInvoker;
	private EventHandler<System.EventArgs> areasResetedInvoker;

	public void OnComplete(DropAreaComponent source)
	{
		// Nothing happens until every managed area reports isComplete. With an empty list, All
		// returns true, so the completed and right events fire at once.
		if (itemList.Select(item => item as DropAreaComponent).All(drop => drop.isComplete))
		{
			// Starts true and turns false at the first wrong area, but the loop keeps going so
			// every area still gets its own notice. Example: areas with isRight true, false, true
			// receive ThisRight, ThisWrong and ThisRight, and the group then raises its Wrong
			// events.
			bool Isright = true;
			foreach (var item in itemList)
			{
				dropArea = item as DropAreaComponent;
				if (dropArea.isRight)
					dropArea.RaiseEvent(DropAreaComponent.evAllCompleted_ThisRight);
				else
				{
					dropArea.RaiseEvent(DropAreaComponent.evAllCompleted_ThisWrong);
					Isright = false;
				}
			}
			// The group events come after the per-area ones, and the general completed event
			// always precedes the right or wrong one.
			RaiseEvent(evAreasCompleted);
			RaiseEvent(areasCompletedInvoker);
			RaiseEvent(Isright ? evAreasCompletedRight: evAreasCompletedWrong );
			RaiseEvent(Isright ? areasCompletedRightInvoker: areasCompletedWrongInvoker);
		}
	}

	/// <summary>
	/// Returns early while any area is still complete, so the group reset event fires only when the
	/// last completed area has been cleared.
	/// </summary>
	public void OnReset(DropAreaComponent source)
	{
		foreach (var item in itemList)
		{
			dropArea = item as DropAreaComponent;
			if (dropArea.isComplete)
				return;
		}
        RaiseEvent(evAreasReseted);
		RaiseEvent(areasResetedInvoker);
	}

	/// <summary>
	/// Resets every area and then raises the reset events unconditionally, without the completeness
	/// check that OnReset makes.
	/// </summary>
	[SuperTriggerAction(resetAllActionName, resetAllActionDesc)]
	public void ResetAll()
	{
		foreach (var item in itemList)
			(item as DropAreaComponent).ResetArea();
        RaiseEvent(evAreasReseted);
		RaiseEvent(areasResetedInvoker);
	}

	#region implemented abstract members of BaseGroupingManager

	public override string name { get { return "Drop Area Manager"; }}

	#endregion

	#region implemented abstract members of BaseComponent
	/// <summary>
	/// Built once and then cached. Objects without a DropAreaComponent are skipped. At runtime only
	/// components with isManagedProperty set are kept, while outside play mode every drop area in
	/// the group is listed.
	/// </summary>
	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null){
				_itemList = new List<ActionReceiver>();
				foreach (BaseComponent element in groupComponent.listObjects)
				{
					DropAreaComponent component = element.GetComponent<DropAreaComponent>();
					if(component != null){
						if (component.isManagedProperty || !Application.isPlaying){
							_itemList.Add(component);
						}
					}	
				}
			}
			return _itemList;
		}
	}

	/// <summary>
	/// Maps the action's display name to ResetAll, matching the SuperTriggerAction attribute on
	/// that method.
	/// </summary>
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null){
				_actionsList = new Dictionary<string, Action>{
					{resetAllActionName, ResetAll}
				};	
			}
			return _actionsList;
		}
	}


	/// <summary>
	/// Lists the four event keys, each with a null handler value; the table is built once and
	/// cached.
	/// </summary>
	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get {
			if (_eventsList == null){
                _eventsList = new Dictionary<string, EventHandler<System.EventArgs>>
                {
                    { evAreasCompleted, null },
                    { evAreasCompletedRight, null },
                    { evAreasCompletedWrong, null },
                    { evAreasReseted, null }
                };
            }
			return _eventsList;
		}
	}
	#endregion
}

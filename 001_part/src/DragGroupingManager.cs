/*
 * Coordinates a group of drag items: it shuffles their starting positions, checks whether all of
 * them are complete and right, and raises group events for completion, right or wrong outcome, and
 * reset. Each event is raised twice, once by name for the container and once through its own
 * delegate. The item list comes lazily from the group's objects. The drag field is reused as
 * scratch by several methods and holds whichever item was last looked at.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;

public class DragGroupingManager : BaseGroupingManager {
	
	private const string resetAllActionName = "ResetAll";
	private const string resetAllActionDesc = "Description for the <b>ResetAll</b> action.";
	
	private const string shuffleAllActionName = "ShuffleAll";
	private const string shuffleAllActionDesc = "Description for the <b>ShuffleAll</b> action.";
	
	private const string colorTextsActionName = "ActionName";
	private const string colorTextsActionDesc = "Description for the <b>ActionName</b> action.";
	
	private const string dragsCompletedEventName = "Drags Completed";
	private const string dragsCompletedEventDesc = "Description for the <b>Drags Completed</b> event.";
	public static readonly string evDragsCompleted = dragsCompletedEventName;
	[SuperTriggerEvent(dragsCompletedEventName, dragsCompletedEventDesc)]
	public event EventHandler<EventArgs> dragsCompletedEvent {
		add {
			dragsCompletedInvoker += value;
		}
		remove {
			dragsCompletedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> dragsCompletedInvoker;
	
	private const string dragsCompletedRightEventName = "Drags Completed Right";
	private const string dragsCompletedRightEventDesc = "Description for the <b>Drags Completed Right</b> event.";
	public static readonly string evDragsCompletedRight = dragsCompletedRightEventName;
	[SuperTriggerEvent(dragsCompletedRightEventName, dragsCompletedRightEventDesc)]
	public event EventHandler<EventArgs> dragsCompletedRightEvent {
		add {
			dragsCompletedRightInvoker += value;
		}
		remove {
			dragsCompletedRightInvoker -= value;
		}
	}
	private EventHandler<EventArgs> dragsCompletedRightInvoker;
	
	private const string dragsCompletedWrongEventName = "Drags Completed Wrong";
	private const string dragsCompletedWrongEventDesc = "Description for the <b>Drags Completed Wrong</b> event.";
	public static readonly string evDragsCompletedWrong = dragsCompletedWrongEventName;
	[SuperTriggerEvent(dragsCompletedWrongEventName, dragsCompletedWrongEventDesc)]
	public event EventHandler<EventArgs> dragsCompletedWrongEvent {
		add {
			dragsCompletedWrongInvoker += value;
		}
		remove {
			dragsCompletedWrongInvoker -= value;
		}
	}
	private EventHandler<EventArgs> dragsCompletedWrongInvoker;
	
	private const string dragsResetedEventName = "Drags Reseted";
	private const string dragsResetedEventDesc = "Description for the <b>Drags Reseted</b> event.";
	public static readonly string evDragsReseted = dragsResetedEventName;
	[SuperTriggerEvent(dragsResetedEventName, dragsResetedEventDesc)]
	public event EventHandler<EventArgs> dragsResetedEvent {
		add {
			dragsResetedInvoker += value;
		}
		remove {
			dragsResetedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> dragsResetedInvoker;

	private DragBehaviour drag;

	/// <summary>
	/// Only items flagged with startShuffle and not yet complete are shuffled here, without a
	/// forced reset.
	/// </summary>
	private void Awake () {
		Shuffle(false);
	}
	
	/// <summary>
	/// Does nothing until every item reports complete; then each item raises its own right or wrong
	/// event before the group events, and one wrong item makes the whole result wrong.
	/// </summary>
	public void OnComplete(DragBehaviour source) {
		IEnumerable<DragBehaviour> dragsComplete = itemList.Select(item => item as DragBehaviour).Where(drag => drag.isComplete);
		if (dragsComplete.Count() != itemList.Count) {
			return;
		}

		bool isCorrect = true;
		foreach (ActionReceiver item in itemList) {
			drag = item as DragBehaviour;
			if ( drag.isRight ) {
				drag.RaiseEvent( DragBehaviour.evAllCompleted_ThisRight );
			} else {
				drag.RaiseEvent( DragBehaviour.evAllCompleted_ThisWrong );
				isCorrect = false;
			}
		}
		
		RaiseEvent(evDragsCompleted);
		RaiseEvent(dragsCompletedInvoker);
		
		// The right or wrong event follows the general completion event, so listeners of both see
		// completion first.
		RaiseEvent(!isCorrect ? evDragsCompletedWrong : evDragsCompletedRight);
		RaiseEvent(!isCorrect ? dragsCompletedWrongInvoker : dragsCompletedRightInvoker);
	}
	
	/// <summary>
	/// The reset event fires only once no item is complete, so it marks the group as a whole being
	/// back out of completion rather than each single reset.
	/// </summary>
	public void OnReset(DragBehaviour source) {
		foreach (ActionReceiver item in itemList) {
			drag = item as DragBehaviour;
			if (drag.isComplete) {
				return;
			}
		}

		RaiseEvent(evDragsReseted);
		RaiseEvent(dragsResetedInvoker);
	}
	
	/// <summary>
	/// Permutes positions among the eligible items only: items A, B and C at p1, p2 and p3 may end
	/// at p3, p1 and p2, leaving the set of occupied spots unchanged.
	/// </summary>
	private void Shuffle(bool force) {
		List<DragBehaviour> drags = itemList.Select(item => item as DragBehaviour).Where(drag => drag != null && !drag.isComplete && (force || drag.startShuffle)).ToList();
		
		if (drags.Count < 1) {
			return;
		}
		
		// A forced shuffle first resets each item without animation, so the positions shuffled are
		// those after the reset rather than where the items were left.
		if (force) {
			drags.ForEach(drag => drag.ResetDragWithoutAnimation());
		}
		
		Vector2[] positions = drags.Select (drag => drag.myComponent.position).ToArray();
		ComponentUtils.ShuffleArray(ref positions);
		
		for (int i = 0; i < drags.Count; i++) {  
			drags[i].myComponent.position = positions[i];
		}
	}

	/// <summary>
	/// Resets every item and raises the reset event at once, without the all-incomplete check of
	/// OnReset.
	/// </summary>
	[SuperTriggerAction(resetAllActionName, resetAllActionDesc)]
	public void ResetAll() {
		foreach (ActionReceiver item in itemList) {
			
			(item as DragBehaviour).ResetDrag();
		}

		RaiseEvent(evDragsReseted);
		RaiseEvent(dragsResetedInvoker);
	}
	
	[SuperTriggerAction(shuffleAllActionName, shuffleAllActionDesc)]
	public void ShuffleAll() {
		Shuffle(true);
	}

	[SuperTriggerAction(colorTextsActionName, colorTextsActionDesc)]
	public void ColorTexts() {
		foreach (ActionReceiver item in itemList) {
			drag = item as DragBehaviour;
			
			TextComponent text = item.GetComponent<TextComponent>();
			if ( text == null || !drag.isComplete ) {
				continue;
			}
		}
	}
	
	public override string name { get { return "Drag Manager"; } }
	
	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null) {
				_itemList = new List<ActionReceiver>();
				
				foreach (BaseComponent child in groupComponent.listObjects) {
					DragBehaviour drag = child.GetComponent<DragBehaviour>();
					
					// During play only objects with a DragBehaviour are listed; outside play mode
					// every group object gets an entry.
					if (drag != null || !Application.isPlaying) {
						_itemList.Add(drag);
					}
				}
			}

			return _itemList;
		}
	}
	
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null) {
				_actionsList = new Dictionary<string, Action> {
					{"Reset All", ResetAll},
					{"Shuffle All", ShuffleAll}
				};
			}
			
			return _actionsList;
		}
	}
	
	/// <summary>
	/// Each event name is listed with a null handler; the names match those raised in this class.
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList { 
		get {
			if (_eventsList == null) {
				_eventsList = new Dictionary<string, EventHandler<EventArgs>> {
					{evDragsCompleted, null},
					{evDragsCompletedRight, null},
					{evDragsCompletedWrong, null},
					{evDragsReseted, null}
				};
			}
			
			return _eventsList;
		}
	}
}

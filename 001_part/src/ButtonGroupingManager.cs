/*
 * Makes grouped two-state buttons behave as a set where at most one is on: a press toggles the
 * pressed button and turns every other one off. The group raises an All Buttons Off event, both by
 * name and through its delegate, when nothing stays on. The button list is built on first use from
 * the group's objects and cached until Refresh.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class ButtonGroupingManager : BaseGroupingManager {
	
	private const string turnAllButtonsOffActionName = "Turn All Buttons Off";
	private const string turnAllButtonsOffActionDesc = "Description for the <b>Turn All Buttons Off</b> action.";
	
	private const string allButtonsOffEventName = "All Buttons Off";
	private const string allButtonsOffEventDesc = "Description for the <b>All Buttons Off</b> event.";
	public static readonly string evAllButtonsOff = allButtonsOffEventName;
	[SuperTriggerEvent(allButtonsOffEventName, allButtonsOffEventDesc)]
	public event EventHandler<EventArgs> allButtonsOffEvent {
		add {
			allButtonsOffInvoker += value;
		}
		remove {
			allButtonsOffInvoker -= value;
		}
	}	
	private EventHandler<EventArgs> allButtonsOffInvoker;
	
	public void OnButtonPress(ButtonComponent source) {
		foreach (ActionReceiver item in itemList) {
			ButtonComponent button = item as ButtonComponent;
			
			if (button == source) {
				source.ToggleState();
			} else {
				button.TurnButtonOff();
			}
		}
	}
	
	/// <summary>
	/// Unlike OnButtonPress, the source is left as it is; the all-off event fires only when the
	/// source itself is not pressed, since the others were just turned off.
	/// </summary>
	public void TurnAllOffButMe(ButtonComponent source) {
		foreach (ActionReceiver item in itemList) {
			ButtonComponent button = item as ButtonComponent;
			
			if (button != source) {
				button.TurnButtonOff();
			}
		}
		
		if (!source.pressed) {
			RaiseEvent(evAllButtonsOff);
			RaiseEvent(allButtonsOffInvoker);
		}
	}
	
	[SuperTriggerAction(turnAllButtonsOffActionName, turnAllButtonsOffActionDesc)]
	public void TurnAllButtonsOff() {
		foreach (ActionReceiver item in itemList) {
			(item as ButtonComponent).TurnButtonOff();
		}
		
		RaiseEvent(evAllButtonsOff);
		RaiseEvent(allButtonsOffInvoker);
	}

	public override string name { get { return "Button Manager"; } }

	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null) {
				_itemList = new List<ActionReceiver>();
				
				foreach (BaseComponent child in groupComponent.listObjects) {
					ButtonComponent button = child.GetComponent<ButtonComponent>();
					
					// During play only managed buttons with two states join the group; outside
					// play mode every button is listed, so editor tools see all of them.
					if (button != null && (button.isManagedProperty && button.states == ButtonComponent.States.TWO || !Application.isPlaying)) {
						_itemList.Add(button);
					}
				}
				// An empty group in play leaves nothing to manage, so the manager removes itself.
				if (_itemList.Count == 0) {
					Destroy(this);
				}
			}

			return _itemList;
		}
	}

	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null) {
				_actionsList = new Dictionary<string, Action> {
					{turnAllButtonsOffActionName, TurnAllButtonsOff}
				};
			}
			
			return _actionsList;
		}
	}
	
	public override Dictionary<string, EventHandler<EventArgs>> eventsList { 
		get {
			if (_eventsList == null) {
				_eventsList = new Dictionary<string, EventHandler<EventArgs>> {
					{evAllButtonsOff, null}
				};
			}
			
			return _eventsList;
		}
	}
}

/*
 * Keeps one selected label among a group's managed text labels and lets triggered actions move the
 * selection, change the selected value or save every value together. The label list is gathered
 * with a stack through nested groups, sorted by groupOrder and cached. The event table holds one
 * numbered selection event per label. Each selection change raises the numbered event for the new
 * index plus the shared selected-label invoker. ComposeTimeAndSave joins every label's value and
 * format into one string stored in PlayerPrefs, and ClearList drops the cached lists so they are
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LabelFieldGroupingManager : BaseGroupingManager
{
	public static readonly string evSelectedLabel = "Selecionado Label";

	[SuperTriggerEvent(selectedLabelEventName, selectedLabelEventDesc)]
	public event EventHandler<System.EventArgs> selectedLabelEvent
	{
		add { selectedLabelInvoker += value; }
		remove { selectedLabelInvoker -= value; }
	}

	private const string incrementSelectionActionName = "Increment Selection";
	private const string incrementSelectionActionDesc = "Description for the <b>Increment Selection</b> action.";

	private const string decrementSelectionActionName = "Decrement Selection";
	private const string decrementSelectionActionDesc = "Description for the <b>Decrement Selection</b> action.";

	private const string selectNextActionName = "Select Next";
	private const string selectNextActionDesc = "Description for the <b>Select Next</b> action.";

	private const string selectPreviousActionName = "Select Previous";
	private const string selectPreviousActionDesc = "Description for the <b>Select Previous</b> action.";

	private const string composeTimeAndSaveActionName = "Compose Time and Save";
	private const string composeTimeAndSaveActionDesc = "Description for the <b>Compose Time and Save</b> action.";

	private const string selectedLabelEventName = "Selecionado Label";
	private const string selectedLabelEventDesc = "Description for the <b>Selecionado Label</b> event.";

	private EventHandler<System.EventArgs> selectedLabelInvoker;

	/// <summary>
	/// Index into the sorted itemList; SelectNext and SelectPrevious keep it within 0 to Count-1 by
	/// wrapping around.
	/// </summary>
	private int currentSelected;

	/// <summary>
	/// Unity start hook that selects the first label and announces it, so listeners learn the
	/// initial selection.
	/// </summary>
	private void Start(){
		currentSelected = 0;
		RaiseEvent(GetEventName(currentSelected));
		RaiseEvent(selectedLabelInvoker);
	}

    /// <summary>
    /// Drops the cached items and events so the next access rebuilds both from the current group;
    /// the action table does not depend on the items and is kept.
    /// </summary>
    public void ClearList(){
        _eventsList = null;
        _itemList = null;
    }

    public int GetListCount(){
        return itemList.Count;
    }

	/// <summary>
	/// Numbers are one-based: index 0 yields "Selecionado Label #1".
	/// </summary>
	private string GetEventName(int i){
		return evSelectedLabel + " #" + (i+1);
	}

	[SuperTriggerAction(incrementSelectionActionName, incrementSelectionActionDesc)]
	public void IncrementSelection()
	{
		TextComponent component = itemList[currentSelected] as TextComponent;
		component.Increment();
		
		// After a checkbox is incremented, every other managed checkbox in the group returned by
		// GetFirstGroup is zeroed, so at most that one keeps a value from this action.
		if (component.labelType == TextComponent.LabelType.CHECKBOX) {
			foreach (BaseComponent element in component.GetFirstGroup().listObjects) {
				TextComponent otherLabel = element.GetComponent<TextComponent>();
				if (otherLabel != null && otherLabel.isManagedProperty && otherLabel.labelType == TextComponent.LabelType.CHECKBOX && otherLabel != component) {
					otherLabel.ZeroValue();
				}
			}
		}
	}

	[SuperTriggerAction(decrementSelectionActionName, decrementSelectionActionDesc)]
	public void DecrementSelection()
	{
		TextComponent component = itemList[currentSelected] as TextComponent;
		component.Decrement();
	}
	
	[SuperTriggerAction(selectNextActionName, selectNextActionDesc)]
	public void SelectNext()
	{
		// Wraps forward. With three labels, index 2 returns to 0.
		if (currentSelected < itemList.Count - 1)
			currentSelected++;
		else
			currentSelected = 0;
		RaiseEvent(GetEventName(currentSelected));
		RaiseEvent(selectedLabelInvoker);
	}
	
	[SuperTriggerAction(selectPreviousActionName, selectPreviousActionDesc)]
	public void SelectPrevious()
	{
		// Wraps backward. From index 0 it jumps to Count-1, which is 2 for three labels.
		if (currentSelected > 0)
			currentSelected--;
		else
			currentSelected = itemList.Count - 1;
		RaiseEvent(GetEventName(currentSelected));
		RaiseEvent(selectedLabelInvoker);
	}

	[SuperTriggerAction(composeTimeAndSaveActionName, composeTimeAndSaveActionDesc)]
	public void ComposeTimeAndSave()
	{
		string result = string.Empty;
		string format = string.Empty;
		// Appends each label's value and format followed by ':'. Example: values 10 and 30 with
		// formats A and B build "10:30:" and "A:B:", which end as "10:30#2#A:B".
		foreach (var item in itemList)
		{
			result = result + (item as TextComponent).labelValue + ':';
			format = format + (item as TextComponent).format + ':';
		}
		// Cuts the trailing ':' from each string, which requires at least one label.
		result = result.Remove(result.Length - 1, 1);
		format = format.Remove(format.Length - 1, 1);
		result = result + '#' + 2 + '#' + format;
		// The string is stored under the identifier of the first label in groupOrder.
		PlayerPrefs.SetString((itemList[0] as BaseComponent).identifier, result);
	}

	#region implemented abstract members of BaseGroupingManager

	public override string name { get { return "Label Field Manager"; }}

	#endregion

	#region implemented abstract members of BaseComponent

	/// <summary>
	/// Built once. A stack walks the group and every nested group, collecting TextComponents that
	/// are managed, or all of them outside play mode; an object that is neither a label nor a group
	/// is ignored.
	/// </summary>
	protected override List<ActionReceiver> itemList {
		get {
			if (_itemList == null)
			{
                try {
                    _itemList = new List<ActionReceiver>();
					Stack<GroupComponent> groupStack = new Stack<GroupComponent>();
					groupStack.Push(groupComponent);
					while (groupStack.Count > 0) {
						GroupComponent currentGroup = groupStack.Pop();
						foreach (BaseComponent label in currentGroup.listObjects) {
							TextComponent component = label.GetComponent<TextComponent>();
							if (component != null) {
								if (component.isManagedProperty || !Application.isPlaying){
									_itemList.Add(component);
								}
							} else {
								GroupComponent comp = label.GetComponent<GroupComponent>();
								if (comp != null) {
									groupStack.Push(comp);
								}
							}
						}
					}
					// An empty result removes this manager component. Otherwise the labels are
					// ordered by groupOrder, so index 0 holds the lowest value.
					if (_itemList.Count == 0)
						Destroy(this);
					else
                        _itemList.Sort((ActionReceiver comp1, ActionReceiver comp2) => (comp1 as TextComponent).groupOrder.CompareTo((comp2 as TextComponent).groupOrder));
				}catch (Exception) {}
			}
			return _itemList;
		}
	}

	/// <summary>
	/// Maps the five action display names to their methods, matching the SuperTriggerAction
	/// attributes.
	/// </summary>
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null)
				_actionsList = new Dictionary<string, Action>{
					{selectNextActionName, SelectNext},
					{selectPreviousActionName, SelectPrevious},
					{incrementSelectionActionName, IncrementSelection},
					{decrementSelectionActionName, DecrementSelection},
					{composeTimeAndSaveActionName, ComposeTimeAndSave}
				};

			return _actionsList;
		}
	}

	/// <summary>
	/// Holds one entry per label, keyed by GetEventName, so the number of events follows itemList.
	/// </summary>
	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get {
			if (_eventsList == null){
                _eventsList = new Dictionary<string, EventHandler<System.EventArgs>>();
				for (int i = 0; i < itemList.Count; i++) {
					_eventsList.Add(GetEventName(i), null);
				}
			}
			return _eventsList;
		}
	}
	#endregion
}

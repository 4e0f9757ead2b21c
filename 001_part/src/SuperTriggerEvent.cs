using System.Collections.Generic;
using System;

/// <summary>
/// Class that contains tree-based hierarchy with the user configured actions for comparison parameters' calls.
/// In a sense, the result is a comparison of the results of all API calls.
/// </summary>
[Serializable]
public class SuperTriggerEvent {

	public SuperTriggerDataSource eventSource;
	public bool useCondition;
	public List<SuperTriggerEventCondition> eventConditions = new List<SuperTriggerEventCondition>();

    /// <summary>
    /// Runs the comparison of <see cref="SuperTriggerEventCondition.comparisonType"/> values.
    /// </summary>
    public bool RunComparison() {

		foreach(SuperTriggerEventCondition item in eventConditions) {

			// Both sides are evaluated before comparing; all conditions must pass, and an empty
			// list passes.
			object result1 = item.comparisonSource.actionTree.Invoke();
			object result2 = item.comparisonTarget.actionTree.Invoke();

            // The comparison type is taken from the first non-null result, so the source side
            // fixes the comparison kind when it has a value.
            Type resultType = result1 != null ? result1.GetType() : (result2 != null ? result2.GetType() : typeof(object));
            if (!GenericPropertyComparer.CompareProperties(resultType, result1, result2, item.comparisonType)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Converts the condition arrays to tree-based API call hierarchies.
    /// </summary>
    public SuperTriggerEvent ToTree(bool clone = true) {

        SuperTriggerEvent triggerEvent = new SuperTriggerEvent();
        // Without cloning, the returned event shares its data source with this one.
        triggerEvent.eventSource = !clone ? eventSource : eventSource.Clone();
        triggerEvent.useCondition = useCondition;

        foreach (SuperTriggerEventCondition item in eventConditions) {
            triggerEvent.eventConditions.Add(item.ToTree(clone));
        }

        return triggerEvent;
    }

    public SuperTriggerEvent ToArray() {

        SuperTriggerEvent triggerEvent = new SuperTriggerEvent();
        triggerEvent.eventSource = eventSource.Clone();
        triggerEvent.useCondition = useCondition;

        foreach (SuperTriggerEventCondition item in eventConditions) {
            triggerEvent.eventConditions.Add(item.ToArray());
        }

        return triggerEvent;
    }
}

/// <summary>
/// Class that represents a comparison between the results of two API calls trees.
/// </summary>
[Serializable]
public class SuperTriggerEventCondition {

    public SuperTriggerActionArray comparisonSource;
    public SuperTriggerActionArray comparisonTarget;

    public SuperTriggerBehaviour.ComparisonType comparisonType;

    /// <summary>
    /// Builds the tree-based API call hierarchies from the arrays.
    /// </summary>
    public SuperTriggerEventCondition ToTree(bool clone) {

        SuperTriggerEventCondition condition = new SuperTriggerEventCondition();

        condition.comparisonType = comparisonType;

        // When cloning, new arrays are made so the tree is not stored on the original arrays.
        if (clone || comparisonSource == null) {
            condition.comparisonSource = new SuperTriggerActionArray(new SuperTriggerActionNode[0]);
        }
        else {
            condition.comparisonSource = comparisonSource;
        }

        if (clone || comparisonTarget == null) {
            condition.comparisonTarget = new SuperTriggerActionArray(new SuperTriggerActionNode[0]);
        }
        else {
            condition.comparisonTarget = comparisonTarget;
        }

        // A missing side gets an empty tree, which evaluates to null.
        if(comparisonSource == null) {
            condition.comparisonSource.actionTree = new SuperTriggerActionTree();
        }
        else {
            condition.comparisonSource.actionTree = comparisonSource.ToTree(clone);
        }

        if (comparisonTarget == null) {
            condition.comparisonTarget.actionTree = new SuperTriggerActionTree();
        }
        else {
            condition.comparisonTarget.actionTree = comparisonTarget.ToTree(clone);
        }

        return condition;
    }

    public SuperTriggerEventCondition ToArray() {

        SuperTriggerEventCondition condition = new SuperTriggerEventCondition();
        // Requires both sides to already hold trees built by ToTree.
        condition.comparisonSource = comparisonSource.actionTree.ToArray();
        condition.comparisonTarget = comparisonTarget.actionTree.ToArray();
        condition.comparisonType = comparisonType;

        return condition;
    }
}

//	Attributes for special events

/// <summary>
/// Attribute for page opened event.
/// </summary>
[AttributeUsage(AttributeTargets.Event)]
public class SuperTriggerPageOpenedEventAnchorAttribute : Attribute {
}

/// <summary>
/// Attribute for page closed event.
/// </summary>
[AttributeUsage(AttributeTargets.Event)]
public class SuperTriggerPageClosedEventAnchorAttribute : Attribute {
}

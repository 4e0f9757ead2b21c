/*
 * Names the state a group action targets, or none.
 */
using UnityEngine;

public enum GroupActionTarget
{
	StartingState,
	FirstState,
	LastState,
	Disabled,
	None
}

using UnityEngine;

/// <summary>
/// Super trigger reflection type.
/// </summary>
public enum SuperTriggerReflectionType
{
	EVENT,
	METHOD,
	PROPERTY
}

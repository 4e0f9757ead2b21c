/*
 * Flags for analytics parameters; each member is a distinct power of two, so values combine with
 * bitwise OR.
 */
using UnityEngine;

[System.Serializable]
public enum AnalyticsParametersStatus
{
		location = 1 << 0, 
		packageName = 1 << 1, 
		pageNumber = 1 << 2, 
		eventDescriptor = 1 << 3, 
		userToken = 1 << 4, 
		editorKey = 1 << 5,
		timeValue = 1 << 6,
		intValue = 1 << 7,
		currencyValue = 1 << 9,
		stringValue = 1 << 10
}

/*
 * Which gyroscope axis is locked, if any; NONE is the default.
 */
using UnityEngine;
 
[System.Serializable]
public enum GyroscopeServiceAxisLock
{
	NONE,
	HORIZONTAL,
	VERTICAL
}

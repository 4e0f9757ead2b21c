/*
 * Lifecycle states of a camera service; DISABLED is the zero default.
 */
using UnityEngine;
 
[System.Serializable]
public enum CameraServiceStatus
{
	DISABLED,
	INITIALIZING,
	FAILED,
	RUNNING,
	STOPPED,
	PAUSED
}

using UnityEngine;
 
[System.Serializable]
public enum VirtualObjectManagerStatus
{
	DISABLED,
	INITIALIZING,
	RUNNING,
	STOPPED,
	FAILED
}

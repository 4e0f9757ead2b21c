/*
 * Run states of a gyroscope service; DISABLED is the zero default.
 */
using UnityEngine;

[System.Serializable]
public enum GyroscopeServiceStatus
{
	DISABLED,
	STOPPED,
	RUNNING,
	FAILED
}

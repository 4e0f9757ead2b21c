/*
 * Serializable Unity event that passes two ints and a float to listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ProgressEvent : UnityEvent<int, int, float>
{
}

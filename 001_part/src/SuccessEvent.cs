/*
 * Serializable Unity event that passes two strings to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class SuccessEvent : UnityEvent<string,string>
{
}

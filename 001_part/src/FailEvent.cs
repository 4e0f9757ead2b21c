/*
 * Serializable Unity event that passes an int and a string to listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class FailEvent : UnityEvent<int, string>
{

}

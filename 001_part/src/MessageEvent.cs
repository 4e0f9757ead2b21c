/*
 * A one-string UnityEvent; Serializable lets its listeners be wired in the Inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class MessageEvent : UnityEvent<string>
{
}

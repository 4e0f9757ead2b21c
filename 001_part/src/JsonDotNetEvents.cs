/*
 * Provides static hooks that hand JSON serialization to whatever handler has subscribed. Results
 * come back through the callback, not a return value. Each trigger returns false when nothing is
 * subscribed, so the caller can fall back, and returns true once the handler has been called.
 */
using System;
using UnityEngine;

public class JsonDotNetEvents : MonoBehaviour
{
	public delegate void DeserializeCallbackEvents(object eventParameters);

	public delegate void SerializeCallbackEvents(string content);

	public delegate void DeserializeEvents(string content, Type type, DeserializeCallbackEvents callback);

	public delegate void SerializeEvents(object content, SerializeCallbackEvents callback);

	public static event DeserializeEvents onDeserializeEvent;

	public static event SerializeEvents onSerializeEvent;

	public static bool OnDeserializeEventTrigger(string content, Type type, DeserializeCallbackEvents callback)
	{
		if (onDeserializeEvent != null)
		{
			onDeserializeEvent(content, type, callback);
			return true;
		}
		return false;
	}

	public static bool OnSerializeEventTrigger(object content, SerializeCallbackEvents callback)
	{
		if (onSerializeEvent != null)
		{
			onSerializeEvent(content, callback);
			return true;
		}
		return false;
	}
}

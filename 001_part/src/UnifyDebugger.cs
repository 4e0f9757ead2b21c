using System;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Unify Debugger: the project's log, written through UnityEngine.Debug
//////////////////////////////////////////////////////////////////////

public static class UnifyDebugger
{
	public static void Log(object message, UnityEngine.Object context = null)
	{
		Debug.Log(message, context);
	}

	public static void LogWarning(object message, UnityEngine.Object context = null)
	{
		Debug.LogWarning(message, context);
	}

	public static void LogError(object message, UnityEngine.Object context = null)
	{
		Debug.LogError(message, context);
	}

	public static void LogException(Exception exception, UnityEngine.Object context = null)
	{
		Debug.LogException(exception, context);
	}

	public static void LogAssert(object message)
	{
		Debug.LogAssertion(message);
	}

	// A message for whoever runs the book, as opposed to a developer's trace.
	public static void Message(object message)
	{
		Debug.Log("[Unify] " + message);
	}
}

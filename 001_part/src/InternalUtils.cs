/*
 * Uses reflection to reach members of InputField that are not public.
 */
using System.Reflection;
using UnityEngine.UI;

public class InternalUtils
{
	public static int GetCaretPosition(object inputField)
	{
		PropertyInfo property = typeof(InputField).GetProperty("caretPosition", BindingFlags.Instance | BindingFlags.NonPublic);
		object obj = null;
		if (property != null)
		{
			obj = property.GetValue(inputField, null);
		}
		else
		{
			UnifyDebugger.Log("caretPosition could not be found in InputField.");
		}
		// Returns 0 when the property is not found or has no value.
		return (obj != null) ? ((int)obj) : 0;
	}

	public static void UpdateInpufFieldLabel(InputField inputField)
	{
		MethodInfo method = typeof(InputField).GetMethod("UpdateLabel", BindingFlags.Instance | BindingFlags.NonPublic);
		// If UpdateLabel is not found, GetMethod returns null and this call throws.
		method.Invoke(inputField, null);
	}
}

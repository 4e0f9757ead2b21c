/*
 * Shows desktop alert and prompt dialogs by cloning a prefab loaded from Resources at the world
 * origin and passing the arguments to its Init. Each method first supplies a single OK button when
 * none is given. The prompt variants share one prompt prefab. They differ only in the
 * placeholders, the two flags and how they adapt the callback.
 */
using System;
using UnityEngine;

public class PIDialogBox_Desktop : PIDialogBox
{
	private static readonly string AlertDialogPrefabPath = "DialogWindows/AlertDialog";
	private static readonly string PromptDialogPrefabPath = "DialogWindows/PromptDialog";

	public override void ShowAlertDialogWithSingleButton(string title, string message, string button, Action<string> action)
	{
		// A null label and an empty label both fall back to OK, and the label is then wrapped in a
		// one-element array.
		if (string.IsNullOrEmpty(button)) button = "OK";

		// Instantiate on a component clones its whole GameObject and returns the copy's component,
		// so Init runs on the new dialog rather than on the loaded prefab.
		UIAlertDialog item = UnityEngine.Object.Instantiate(Resources.Load<UIAlertDialog> (AlertDialogPrefabPath), Vector3.zero, Quaternion.identity) as UIAlertDialog;
		item.Init (title, message, new string[] { button }, action);
	}

	public override void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> action)
	{
		if (buttons.Length == 0) buttons = new string[]{ "OK" };

		UIAlertDialog item = UnityEngine.Object.Instantiate(Resources.Load<UIAlertDialog> (AlertDialogPrefabPath), Vector3.zero, Quaternion.identity) as UIAlertDialog;
		item.Init (title, message, buttons, action);
	}

	public override void ShowPlainTextPromptDialog(string title, string message, string usernamePlaceholder, string[] buttons, Action<string, string> action)
	{
		if (buttons.Length == 0) buttons = new string[] { "OK" };

		UIPromptDialog item = UnityEngine.Object.Instantiate (Resources.Load<UIPromptDialog> (PromptDialogPrefabPath), Vector3.zero, Quaternion.identity) as UIPromptDialog;
		// The three-argument callback is narrowed to two by forwarding only the username. A null
		// action stays null instead of becoming an empty wrapper.
		item.Init (title, message, usernamePlaceholder, string.Empty, buttons, true, false, 
			(action != null) ? (Action<string, string, string>)((option, username, password) => { action(option, username); }) : null);
	}

	public override void ShowSecuredTextPromptDialog(string title, string message, string passwordPlaceholder, string[] buttons, Action<string, string> action)
	{
		if (buttons.Length == 0) buttons = new string[] { "OK" };

		UIPromptDialog item = UnityEngine.Object.Instantiate(Resources.Load<UIPromptDialog>(PromptDialogPrefabPath), Vector3.zero, Quaternion.identity) as UIPromptDialog;
		// Mirrors the plain prompt with the two flags reversed, an empty username placeholder, and
		// the password forwarded instead of the username.
		item.Init (title, message, string.Empty, passwordPlaceholder, buttons, false, true, 
			(action != null) ? (Action<string, string, string>)((option, username, password) => { action(option, password); }) : null);
	}

	public override void ShowLoginPromptDialog(string title, string message, string usernamePlaceholder, string passwordPlaceholder, string[] buttons, Action<string, string, string> action)
	{
		if (buttons.Length == 0) buttons = new string[] { "OK" };

		UIPromptDialog item = UnityEngine.Object.Instantiate (Resources.Load<UIPromptDialog> (PromptDialogPrefabPath), Vector3.zero, Quaternion.identity) as UIPromptDialog;
		item.Init (title, message, usernamePlaceholder, passwordPlaceholder, buttons, true, true, action);
	}
}

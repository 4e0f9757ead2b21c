using UnityEngine;
using System;

/// <summary>
/// The interface PIDialogBox is used to describe interactions with UnityThread for processing Dialog Boxes.
/// </summary>
public class PIDialogBox_Mobile : PIDialogBox
{

	//InvokeHandles
	public static event EventHandler<DialogRequestArgs> AlertSingleRequest
	{
		// Static events: handlers are shared by every instance and stay registered until removed.
		add { AlertSingleInvoker += value; }
		remove { AlertSingleInvoker -= value; }
	}
	public static event EventHandler<DialogRequestArgs> AlertMultipleRequest
	{
		add { AlertMultipleInvoker += value; }
		remove { AlertMultipleInvoker -= value; }
	}
	public static event EventHandler<DialogRequestArgs> PromptPlainRequest
	{
		add { PromptPlainInvoker += value; }
		remove { PromptPlainInvoker -= value; }
	}
	public static event EventHandler<DialogRequestArgs> PromptSecureRequest
	{
		add { PromptSecureInvoker += value; }
		remove { PromptSecureInvoker -= value; }
	}
	public static event EventHandler<DialogRequestArgs> PromptLoginRequest
	{
		add { PromptLoginInvoker += value; }
		remove { PromptLoginInvoker -= value; }
	}

	//InvokeEvents
	static EventHandler<DialogRequestArgs> AlertSingleInvoker;
	static EventHandler<DialogRequestArgs> AlertMultipleInvoker;
	static EventHandler<DialogRequestArgs> PromptPlainInvoker;
	static EventHandler<DialogRequestArgs> PromptSecureInvoker;
	static EventHandler<DialogRequestArgs> PromptLoginInvoker;

	/// <summary>
	/// Shows a dialog box with the message and only one button. As the trigger/event implies that all Unity relevant calls used to show the message are all on the main thread,
	/// the send method needs to be called on the main thread too.
	/// In case no custom button is set, a button by default is "OK" is shown.
	/// </summary>
	/// <param name="title">The Dialog box title.</param>
	/// <param name="message">Dialog box message.</param>
	/// <param name="button">Button text displayed</param>
	/// <param name="action">The action may return the button pressed. (This is required by the inferior methods of OS' which have at multiple default buttons.)</param>
	public override void ShowAlertDialogWithSingleButton(string title, string message, string button, Action<string> action)
	{
		// Null and empty both fall back to "OK", so the request always carries exactly one button.
		if (string.IsNullOrEmpty(button))
			button = "OK";

		// With no subscriber no dialog appears and the action is never called.
		if (AlertSingleInvoker != null)
			AlertSingleInvoker(this, new DialogRequestArgs(title, message, new string[] { button }, string.Empty, string.Empty, action, null, null));
	}

	/// <summary>
	/// Shows a dialog box with the message and at least more than one button.
	/// In case no custom button is set, a button by default is "OK" is shown.
	/// </summary>
	/// <param name="title">The Dialog box title.</param>
	/// <param name="message">Dialog box message.</param>
	/// <param name="buttons">Button text array. Could have more than one button</param>
	/// <param name="action">The action may return the button pressed.</param>
	public override void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> action)
	{
		// Only an empty array is replaced; the array is dereferenced here, so callers must pass a
		// non-null one.
		if (buttons.Length == 0)
			buttons = new string[] { "OK" };

		if (AlertMultipleInvoker != null)
			AlertMultipleInvoker(this, new DialogRequestArgs(title, message, buttons, string.Empty, string.Empty, action, null, null));
	}

	/// <summary>
	/// Shows a dialog box with the message and a text input field.
	/// In case no custom button is set, a button by default is "OK" is shown.
	/// </summary>
	/// <param name="title">Dialog Box title</param>
	/// <param name="message">Dialog Box message</param>
	/// <param name="usernamePlaceholder">Placeholderstring that is displayed within the input field.</param>
	/// <param name="buttons">Button text array. Could have more than one button</param>
	/// <param name="action">The action may return the button pressed and the input field content.</param>
	public override void ShowPlainTextPromptDialog(string title, string message, string usernamePlaceholder, string[] buttons, Action<string, string> action)
	{
		if (buttons.Length == 0)
			buttons = new string[] { "OK" };

		// A plain prompt fills only the username placeholder and the two-string action, leaving
		// the password placeholder empty.
		if (PromptPlainInvoker != null)
			PromptPlainInvoker(this, new DialogRequestArgs(title, message, buttons, usernamePlaceholder, string.Empty, null, action, null));
	}

	/// <summary>
	/// Shows a dialog box with the message and a secure (password) input field.
	/// In case no custom button is set, a button by default is "OK" is shown.
	/// </summary>
	/// <param name="title">Dialog Box title</param>
	/// <param name="message">Dialog Box message</param>
	/// <param name="passwordPlaceholder">Placeholderstring that is displayed within the input field.</param>
	/// <param name="buttons">Button text array. Could have more than one button</param>
	/// <param name="action">The action may return the button pressed and the input field content.</param>
	public override void ShowSecuredTextPromptDialog(string title, string message, string passwordPlaceholder, string[] buttons, Action<string, string> action)
	{
		if (buttons.Length == 0)
			buttons = new string[] { "OK" };

		// A secure prompt puts its placeholder in the password slot and leaves the username slot
		// empty.
		if (PromptSecureInvoker != null)
			PromptSecureInvoker(this, new DialogRequestArgs(title, message, buttons, string.Empty, passwordPlaceholder, null, action, null));
	}

	/// <summary>
	/// Shows a Dialog box with the message and both, a plain and secured input field.
	/// In case no custom button is set, a button by default is "OK" is shown.
	/// </summary>
	/// <param name="title">Dialog Box title</param>
	/// <param name="message">Dialog Box message</param>
	/// <param name="usernamePlaceholder">Placeholderstring that is displayed within the plain input field.</param>
	/// <param name="passwordPlaceholder">Placeholderstring that is displayed within the secured input field.</param>
	/// <param name="buttons">Button text array. Could have more than one button</param>
	/// <param name="action">The action may return the button pressed and the content of both input fields.</param>
	public override void ShowLoginPromptDialog(string title, string message, string usernamePlaceholder, string passwordPlaceholder, string[] buttons, Action<string, string, string> action)
	{
		if (buttons.Length == 0)
			buttons = new string[] { "OK" };

		// A login prompt is the only kind that fills both placeholders and uses the three-string
		// action.
		if (PromptLoginInvoker != null)
			PromptLoginInvoker(this, new DialogRequestArgs(title, message, buttons, usernamePlaceholder, passwordPlaceholder, null, null, action));
	}
}

/// <summary>
/// This class describes the Object that holds all dialog boxes input parameters that are used at the mobile platform.
/// </summary>
public class DialogRequestArgs : EventArgs
{
	/// <summary>
	/// Requests from the dialog methods set exactly one of action1, action2 and action3, so the
	/// non-null one tells a handler what kind of dialog it is.
	/// </summary>
	public string title { get; private set; }
	public string message { get; private set; }
	public string[] buttons { get; private set; }
	public string usernamePlaceholder { get; private set; }
	public string passwordPlaceholder { get; private set; }
	public Action<string> action1 { get; private set; }
	public Action<string, string> action2 { get; private set; }
	public Action<string, string, string> action3 { get; private set; }

	public DialogRequestArgs(string title, string message, string[] buttons, string usernamePlaceholder, string passwordPlaceholder, Action<string> action1, Action<string, string> action2, Action<string, string, string> action3)
	{
		this.title = title;
		this.message = message;
		// The array is stored by reference, so later changes made by the caller show through here.
		this.buttons = buttons;
		this.usernamePlaceholder = usernamePlaceholder;
		this.passwordPlaceholder = passwordPlaceholder;
		this.action1 = action1;
		this.action2 = action2;
		this.action3 = action3;
	}
}

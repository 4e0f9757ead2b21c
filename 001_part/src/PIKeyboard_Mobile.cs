using UnityEngine;

/// <summary>
/// The implementation of the PIKeyboard am Mobile iOS & Android platform.
/// It is used as a keyboard controller class that is able to be accessed from the main unity thread.
/// The specific method implementations use the corresponding Unity methods to interact with native keyboards.
/// </summary>
public class PIKeyboard_Mobile: PIKeyboard
{
    /// <summary>
    /// Holds the last keyboard opened by this instance and stays null until OpenKeyboard is called.
    /// </summary>
    private TouchScreenKeyboard keyboard;

	/// <summary>
	/// Opens the keyboard on the mobile platform.
	/// </summary>
	/// <param name="initialText">Initial text.</param>
	public override void OpenKeyboard(string initialText)
    {
        // hideInput is a static Unity setting shared by all keyboards, so it is reset here to stop
        // a value set by the other overload carrying over.
        TouchScreenKeyboard.hideInput = false;
        keyboard = TouchScreenKeyboard.Open(initialText);
    }

	/// <summary>
	/// Opens the keybaord on the mobile platform with specific parameters.
	/// </summary>
	/// <param name="initialText">Initial text.</param>
	/// <param name="hideInput">If set to <c>true</c> hide input.</param>
	/// <param name="keyboardType">Keyboard type.</param>
	/// <param name="autocorrection">If set to <c>true</c> autocorrection.</param>
	/// <param name="multiline">If set to <c>true</c> multiline.</param>
	/// <param name="secure">If set to <c>true</c> secure.</param>
	/// <param name="alert">If set to <c>true</c> alert.</param>
	/// <param name="textPlaceholder">Text placeholder.</param>
    public override void OpenKeyboard(string initialText, bool hideInput, KeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
    {
		TouchScreenKeyboard.hideInput = hideInput;
        // The cast relies on KeyboardType having the same numeric values as
        // TouchScreenKeyboardType.
        keyboard = TouchScreenKeyboard.Open(initialText, (TouchScreenKeyboardType)keyboardType, autocorrection, multiline, secure, alert, textPlaceholder);
    }

	/// <summary>
	/// Closes the keyboard.
	/// </summary>
	public override void CloseKeyboard()
    {
        // CloseKeyboard and ClearText need an earlier OpenKeyboard call, because keyboard is null
        // until then.
        keyboard.active = false;
    }

	/// <summary>
	/// Clears the text within the keyboards input field.
	/// </summary>
	public override void ClearText()
    {
        keyboard.text = string.Empty;
    }

	/// <summary>
	/// In case the last class instance has an instanciated and activated keyboard this method returns the input fields' text. Elsewise an empty string is returned.
	/// </summary>
	/// <returns>The text that is called from the last instanciated keyboard input field.</returns>
	public override string GetText()
    {
		// Once the keyboard is inactive this returns empty, even if text was typed before it
		// closed.
		return keyboard == null || !keyboard.active ? string.Empty : keyboard.text;
    }

	/// <summary>
	///	Returns the status of the last instanciated keyboard.
	/// </summary>
	/// <value><c>true</c> if is active; otherwise, <c>false</c>.</value>
	public override bool isActive
    {
        get { return keyboard != null && keyboard.active; }
    }

}

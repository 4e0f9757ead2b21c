/// <summary>
/// A cross-platform soft-keyboard class open keyboard when touching any UI input,
/// move the UI input window when UI input is blocked by keyboard.
/// e.g. http://www.raywenderlich.com/7059/how-to-create-a-kick-as-custom-keyboard-for-ios-part-1
/// </summary>
public abstract class PIKeyboard
{
    public abstract void OpenKeyboard(string initialText);

    public abstract void OpenKeyboard(string initialText, bool hideInput, KeyboardType keyboardType = KeyboardType.Default,
                                      bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false,
                                      string textPlaceholder = "");

    public abstract void CloseKeyboard();

    public abstract void ClearText();

    public abstract string GetText();

    /// <summary>
    /// Reports whether the soft keyboard is currently open.
    /// </summary>
    public abstract bool isActive { get; }

    public enum KeyboardType
    {
        Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress
    }
}

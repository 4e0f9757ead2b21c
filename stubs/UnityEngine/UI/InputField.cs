// Stand-in for UnityEngine.UI's InputField (engine stand-in; see README).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // Keeps the text and the input settings. Setting text fires onValueChanged and refreshes the
    // label (textComponent, with '*' for passwords) and the placeholder, as in Unity. There is no
    // keyboard here: a host or test sets text and invokes onEndEdit itself.
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2
        }

        public enum CharacterValidation
        {
            None = 0,
            Integer = 1,
            Decimal = 2,
            Alphanumeric = 3,
            Name = 4,
            EmailAddress = 5
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private string m_Text = string.Empty;
        private int m_CaretPosition;

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                // No character is checked against characterValidation here, unlike Unity, which
                // drops the characters the validation rejects when text is set.
                string v = value ?? string.Empty;
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
                    v = v.Substring(0, m_CharacterLimit);
                if (v == m_Text)
                    return;
                m_Text = v;
                if (m_CaretPosition > m_Text.Length)
                    m_CaretPosition = m_Text.Length;
                // This is invoked with no null check, so after onValueChanged is set to null,
                // changing the text throws; Unity checks for null before invoking.
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                    text = m_Text.Substring(0, m_CharacterLimit);
            }
        }

        // Setting a content type sets the line, input and keyboard types and the validation that go
        // with it; setting one of those by hand makes the content type Custom (Unity's rules).
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set
            {
                if (m_LineType == value)
                    return;
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected)
                    m_ContentType = ContentType.Custom;
            }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set
            {
                if (m_InputType == value)
                    return;
                m_InputType = value;
                m_ContentType = ContentType.Custom;
                UpdateLabel();
            }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get { return m_KeyboardType; }
            set
            {
                if (m_KeyboardType == value)
                    return;
                m_KeyboardType = value;
                m_ContentType = ContentType.Custom;
            }
        }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set
            {
                if (m_CharacterValidation == value)
                    return;
                m_CharacterValidation = value;
                m_ContentType = ContentType.Custom;
            }
        }

        // Non-public in the Unity version the project was written for (read there by reflection).
        protected int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    Enforce(m_LineType, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.None);
                    break;
                case ContentType.Autocorrected:
                    Enforce(m_LineType, InputType.AutoCorrect, TouchScreenKeyboardType.Default, CharacterValidation.None);
                    break;
                case ContentType.IntegerNumber:
                    Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer);
                    break;
                case ContentType.DecimalNumber:
                    Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal);
                    break;
                case ContentType.Alphanumeric:
                    Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric);
                    break;
                case ContentType.Name:
                    Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NamePhonePad, CharacterValidation.Name);
                    break;
                case ContentType.EmailAddress:
                    Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress);
                    break;
                case ContentType.Password:
                    Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None);
                    break;
                case ContentType.Pin:
                    Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer);
                    break;
            }
            UpdateLabel();
        }

        private void Enforce(LineType line, InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation)
        {
            m_LineType = line;
            m_InputType = input;
            m_KeyboardType = keyboard;
            m_CharacterValidation = validation;
        }

        // Shows the text in the label and the placeholder only while the text is empty.
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                // The mask character is always '*', where Unity takes it from the field's
                // asteriskChar setting.
                m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
    }
}

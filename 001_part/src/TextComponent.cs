using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;

public class TextComponent : BaseComponent
{
    /// <summary>
    /// Type of content displayed in the label
    /// </summary>
    public enum LabelType
    {
        /// <summary>
        /// Free text
        /// </summary>
        TEXT,
        /// <summary>
        /// Date, to be used in conjunction with TimeManager
        /// </summary>
        DATE,
        /// <summary>
        /// Time, to be used in conjunction with TimeManager
        /// </summary>
        TIME,
        /// <summary>
        /// Integer number
        /// </summary>
        INTNUMBER,
        /// <summary>
        /// Float number
        /// </summary>
        FLOATNUMBER,
        /// <summary>
        /// List of images
        /// </summary>
        IMAGEARRAY,
        /// <summary>
        /// List of checkboxes
        /// </summary>
        CHECKBOX,
        /// <summary>
        /// List of strings
        /// </summary>
        TEXTARRAY
    }

    /// <summary>
    /// Value changed event name
    /// </summary>
    public static readonly string evValueChanged = "Value Changed";
    
    /// <summary>
    /// Value min event name
    /// </summary>
    public static readonly string evValueMin = "Value Min";
    
    /// <summary>
    /// Value max event name
    /// </summary>
    public static readonly string evValueMax = "Value Max";

    /// <summary>
    /// Selected index = 0 event name (used for list of texts or images)
    /// </summary>
    public static readonly string evSelectedIndex0 = "Selected Index 0";

    /// <summary>
    /// Selected index = 1 event name (used for list of texts or images)
    /// </summary>
    public static readonly string evSelectedIndex1 = "Selected Index 1";
    
    /// <summary>
    /// Selected index = 2 event name (used for list of texts or images)
    /// </summary>
    public static readonly string evSelectedIndex2 = "Selected Index 2";

    /// <summary>
    /// Selected index = 3 event name (used for list of texts or images)
    /// </summary>
    public static readonly string evSelectedIndex3 = "Selected Index 3";

    /// <summary>
    /// Selected index = 4 event name (used for list of texts or images)
    /// </summary>
    public static readonly string evSelectedIndex4 = "Selected Index 4";

    #region CONST

    const string arraySizePropertyName = "Array Size";
    const string arraySizePropertyDesc = "Description for the <b>Array Size</b> property.";

    const string textureArrayPropertyName = "Texture Array";
    const string textureArrayPropertyDesc = "Description for the <b>Texture Array</b> property.";

    const string textArrayPropertyName = "Text Array";
    const string textArrayPropertyDesc = "Description for the <b>Text Array</b> property.";

    const string textureSizePropertyName = "Texture Size";
    const string textureSizePropertyDesc = "Description for the <b>Texture Size</b> property.";

    const string labelValuePropertyName = "Label Value";
    const string labelValuePropertyDesc = "Description for the <b>Label Value</b> property.";

    const string labelIntValuePropertyName = "Label Int Value";
    const string labelIntValuePropertyDesc = "Description for the <b>Label Int Value</b> property.";

    const string minValuePropertyName = "Min Value";
    const string minValuePropertyDesc = "Description for the <b>Min Value</b> property.";
    
    const string maxValuePropertyName = "Max Value";
    const string maxValuePropertyDesc = "Description for the <b>Max Value</b> property.";

    const string labelTypePropertyName = "Label Type";
    const string labelTypePropertyDesc = "Description for the <b>Label Type</b> property.";

    const string incrementValuePropertyName = "Increment Value";
    const string incrementValuePropertyDesc = "Description for the <b>Increment Value</b> property.";

    const string decimalPlacesPropertyName = "Decimal Places";
    const string decimalPlacesPropertyDesc = "Description for the <b>Decimal Places</b> property.";

    const string formatPropertyName = "Format";
    const string formatPropertyDesc = "Description for the <b>Format</b> property.";
    
    const string groupOrderPropertyName = "Group Order";
    const string groupOrderPropertyDesc = "Description for the <b>Group Order</b> property.";
    
    const string anchorPropertyName = "Anchor";
    const string anchorPropertyDesc = "Description for the <b>Anchor</b> property.";

    const string alignmentPropertyName = "Alignment";
    const string alignmentPropertyDesc = "Description for the <b>Alignment</b> property.";

    const string cycleValuePropertyName = "Cycle Value";
    const string cycleValuePropertyDesc = "Description for the <b>Cycle Value</b> property.";

    const string runClockPropertyName = "Uun Clock";
    const string runClockPropertyDesc = "Description for the <b>Uun Clock</b> property.";

    const string useCurrentDatePropertyName = "Use Current Date";
    const string useCurrentDatePropertyDesc = "Description for the <b>Use Current Date</b> property.";

    const string groupManagerCallPropertyName = "Group Manager Call";
    const string groupManagerCallPropertyDesc = "Description for the <b>Group Manager Call</b> property.";

    const string hasAlphaPropertyName = "Has Alpha";
    const string hasAlphaPropertyDesc = "Description for the <b>Has Alpha</b> property.";
    
    const string defaultColorPropertyName = "Default Color";
    const string defaultColorPropertyDesc = "Description for the <b>Default Color</b> property.";

    const string incrementActionName = "Increment";
    const string incrementActionDesc = "Description for the <b>Increment</b> action.";

    const string decrementActionName = "Decrement";
    const string decrementActionDesc = "Description for the <b>Decrement</b> action.";

    const string resetValueActionName = "Reset Value";
    const string resetValueActionDesc = "Description for the <b>Reset Value</b> action.";

    const string zeroValueActionName = "Zero Value";
    const string zeroValueActionDesc = "Description for the <b>Zero Value</b> action.";

    const string randomValueActionName = "Random Value";
    const string randomValueActionDesc = "Description for the <b>Random Value</b> action.";

    const string saveToPlayerPrefsActionName = "Save to PlayerPrefs";
    const string saveToPlayerPrefsActionDesc = "Description for the <b>Save to PlayerPrefs</b> action.";

    const string readFromPlayerPrefsActionName = "Read from PlayerPrefs";
    const string readFromPlayerPrefsActionDesc = "Description for the <b>Read from PlayerPrefs</b> action.";

    const string getTextureFromArrayActionName = "Get Texture From Array";
    const string getTextureFromArrayActionDesc = "Description for the <b>Get Texture From Array</b> action.";
    const string getTextureFromArrayActionParam0 = "Texture Index";

    const string setTextColorActionName = "Set Text Color";
    const string setTextColorActionDesc = "Description for the <b>Set Text Color</b> action.";
    const string setTextColorActionParam0 = "Font Color";

    const string setTextActionName = "Set Text";
    const string setTextActionDesc = "Set text";
    const string setTextActionParam0 = "Text";

    const string valueChangedEventName = "Value Changed";
    const string valueChangedEventDesc = "Description for the <b>Value Changed</b> event.";

    const string valueMinEventName = "Value Min";
    const string valueMinEventDesc = "Description for the <b>Value Min</b> event.";

    const string valueMaxEventName = "Value Max";
    const string valueMaxEventDesc = "Description for the <b>Value Max</b> event.";

    #endregion

    #region FIELDS

    [SerializeField]
    [HideInInspector]
    private LabelType _labelType;

    [SerializeField]
    [HideInInspector]
    private float _minValue;

    [SerializeField]
    [HideInInspector]
    private bool _cycleValue;

    [SerializeField]
    [HideInInspector]
    private bool _useCurrentDate;

    [SerializeField]
    [HideInInspector]
    private bool _runClock;

    [SerializeField]
    [HideInInspector]
    private int _groupManagerCall;

    [SerializeField]
    [HideInInspector]
    private string _labelValue = string.Empty;

    [SerializeField]
    [HideInInspector]
    private float _maxValue = 99f;

    [SerializeField]
    [HideInInspector]
    private float _incrementValue = 1f;

    [SerializeField]
    [HideInInspector]
    private int _decimalPlaces = 2;

    [SerializeField]
    [HideInInspector]
    private string _format = string.Empty;

    [SerializeField]
    [HideInInspector]
    private TextAnchor _anchor = TextAnchor.MiddleCenter;

    [SerializeField]
    [HideInInspector]
    private TextAlignment _alignment = TextAlignment.Center;

    [SerializeField]
    [HideInInspector]
    private int _arraySize = 2;

    [SerializeField]
    [HideInInspector]
    private Texture[] _textureArray = new Texture[2];

    [SerializeField]
    [HideInInspector]
    private Vector2 _textureSize = new Vector2(100f, 100f);

    [SerializeField]
    [HideInInspector]
    private string[] _textArray = new string[2];

    [SerializeField]
    [HideInInspector]
    private int _groupOrder = 1;

    [SerializeField]
    [HideInInspector]
    private Color _defaultColor = Color.white;

    #endregion

    #region INVOKERS

    private EventHandler<EventArgs> valueChangedInvoker;
    private EventHandler<EventArgs> valueMinInvoker;
    private EventHandler<EventArgs> valueMaxInvoker;

    #endregion

    #region EVENTS

    /// <summary>
    /// Raised whenever the label value changes
    /// </summary>
    [SuperTriggerEvent(valueChangedEventName, valueChangedEventDesc)]
    public event EventHandler<EventArgs> valueChangedEvent
    {
        add { valueChangedInvoker += value; }
        remove { valueChangedInvoker -= value; }
    }

    /// <summary>
    /// Raised whenever the label reaches the minimum value
    /// </summary>
    [SuperTriggerEvent(valueMinEventName, valueMinEventDesc)]
    public event EventHandler<EventArgs> valueMinEvent
    {
        add { valueMinInvoker += value; }
        remove { valueMinInvoker -= value; }
    }

    /// <summary>
    /// Raised whenever the label reaches the maximum value
    /// </summary>
    [SuperTriggerEvent(valueMaxEventName, valueMaxEventDesc)]
    public event EventHandler<EventArgs> valueMaxEvent
    {
        add { valueMaxInvoker += value; }
        remove { valueMaxInvoker -= value; }
    }

    #endregion

    #region INSPECTOR FIELDS

    [SerializeField]
    private LabelFieldGroupingManager groupManager;

    //current date variable
    private DateTime currentDate;

    public Image3D mainImage;
    public TextMesh labelMesh;

    //private vars
    private string startValue;

    #endregion

    #region BEHAVIOUR

    /// <summary>
    /// Array Size property
    /// </summary>
    [SuperTriggerProperty(arraySizePropertyName, arraySizePropertyDesc)]
    public int arraySize
    {
        get { return _arraySize; }
        set
        {
            _arraySize = value;
        }
    }

    /// <summary>
    /// Array of images, only used with labels of type IMAGEARRAY
    /// </summary>
    [SuperTriggerProperty(textureArrayPropertyName, textureArrayPropertyDesc)]
    public Texture[] textureArray
    {
        get { return _textureArray; }
        set
        {
            _textureArray = value;
            // The array setters set maxValue to the length, one more than the last index.
            // IncrementValue later narrows it to Length - 1 for array types.
            maxValue = value.Length;
        }
    }

    /// <summary>
    /// Array of text, only used with labels of type TEXTARRAY
    /// </summary>
    [SuperTriggerProperty(textArrayPropertyName, textArrayPropertyDesc)]
    public string[] textArray
    {
        get { return _textArray; }
        set
        {
            _textArray = value;
            maxValue = value.Length;
        }
    }

    /// <summary>
    /// Texture size, only used with the label type IMAGEARRAY
    /// </summary>
    [SuperTriggerProperty(textureSizePropertyName, textureSizePropertyDesc)]
    public Vector2 textureSize
    {
        get { return _textureSize; }
        set
        {
            // The size is also pushed to mainImage, because the collider for image types is sized
            // from mainImage.currentSize.
            _textureSize = mainImage.currentSize = value;
            UpdateCollider();
        }
    }

    /// <summary>
    /// Text, or float/int number
    /// </summary>
    [SuperTriggerProperty(labelValuePropertyName, labelValuePropertyDesc)]
    public string labelValue
    {
        get { return _labelValue; }
        set
        {
            // The text is written to the mesh first. UpdateArray may then replace it with the
            // array entry for TEXTARRAY, so for that type labelValue holds the index while the
            // mesh shows the entry.
            _labelValue = labelMesh.text = value;
            // The value is a texture or text index for array types. UpdateArray parses it with
            // int.Parse, so a non-integer value throws here.
            UpdateArray();
            UpdateCollider();
        }
    }

    /// <summary>
    /// Int number
    /// </summary>
    [SuperTriggerProperty(labelIntValuePropertyName, labelIntValuePropertyDesc)]
    public int labelIntValue
    {
        get
        {
            float aux = 0;
            int result = 0;
            // Parses with the current culture and floors. For example, "3.7" gives 3 and "-0.5"
            // gives -1. Text that does not parse gives 0.
            if (float.TryParse(_labelValue, out aux))
            {
                result = Mathf.FloorToInt(aux);
            }
            return result;
        }
        set
        {
            _labelValue = labelMesh.text = value.ToString();
            UpdateArray();
            UpdateCollider();
        }
    }

    /// <summary>
    /// Minimum value, only used when the label type is INTNUMBER, or FLOATNUMBER
    /// </summary>
    [SuperTriggerProperty(minValuePropertyName, minValuePropertyDesc)]
    public float minValue
    {
        get { return _minValue; }
        set
        {
            _minValue = value;
        }
    }

    /// <summary>
    /// Maximum value, only used when the label type is INTNUMBER, or FLOATNUMBER
    /// </summary>
    [SuperTriggerProperty(maxValuePropertyName, maxValuePropertyDesc)]
    public float maxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
        }
    }

    /// <summary>
    /// Type of content displayed
    /// </summary>
    [SuperTriggerProperty(labelTypePropertyName, labelTypePropertyDesc)] 
    public LabelType labelType
    {
        get { return _labelType; }
        set
        {
            // Only a real change resets the format, visibility, value and collider. Setting the
            // same type keeps the current format and value.
            if (value != _labelType)
            {
                _labelType = value;

                // The format must be set before UpdateType, which writes the new value, and before
                // HideMeshes switches between text and image rendering.
                UpdateFormat();
                HideMeshes();
                UpdateType();
                UpdateCollider();
            }
        }
    }

    /// <summary>
    /// Decimal or Float increment value
    /// </summary>
    [SuperTriggerProperty(incrementValuePropertyName, incrementValuePropertyDesc)]
    public float incrementValue
    {
        get { return _incrementValue; }
        set
        {
            if (value != _incrementValue)
            {
                // Negative steps are clamped to 0. Decrement passes the negated value, so the step
                // itself must stay non-negative.
                _incrementValue = Mathf.Max(value, 0);
            }
        }
    }

    /// <summary>
    /// Decimal places, only used when the label type is set to FLOATNUMBER
    /// </summary>
    [SuperTriggerProperty(decimalPlacesPropertyName, decimalPlacesPropertyDesc)]
    public int decimalPlaces
    {
        get { return _decimalPlaces; }
        set
        {
            if (value != _decimalPlaces)
            {
                // Negative values are clamped to 0. For example, 3 places gives the format "F3".
                _decimalPlaces = Mathf.Max(value, 0);
                UpdateFormat();
            }
        }
    }

    /// <summary>
    /// Allows to use your own custom format for floats or ints
    /// </summary>
    [SuperTriggerProperty(formatPropertyName, formatPropertyDesc)]
    public string format
    {
        get { return _format; }
        set
        {
            _format = value;
        }
    }

    /// <summary>
    /// Internal use only
    /// </summary>
    [SuperTriggerProperty(groupOrderPropertyName, groupOrderPropertyDesc)]
    public int groupOrder
    {
        get { return _groupOrder; }
        set
        {
            _groupOrder = value;
        }
    }

    /// <summary>
    /// Anchoring constant; used when the label type is TEXT, DATE, TIME, INTNUMBER, or FLOATNUMBER
    /// </summary>
    [SuperTriggerProperty(anchorPropertyName, anchorPropertyDesc)]
    public TextAnchor anchor
    {
        get { return _anchor; }
        set
        {
            _anchor = labelMesh.anchor = value;
            UpdateCollider();
        }
    }

    /// <summary>
    /// Alignment constant; used when the label type is TEXT, DATE, TIME, INTNUMBER, or FLOATNUMBER
    /// </summary>
    [SuperTriggerProperty(alignmentPropertyName, alignmentPropertyDesc)]
    public TextAlignment alignment
    {
        get { return _alignment; }
        set
        {
            _alignment = labelMesh.alignment = value;
            UpdateCollider();
        }
    }

    /// <summary>
    /// Cycle values on end/first (min/max constranint)
    /// </summary>
    [SuperTriggerProperty(cycleValuePropertyName, cycleValuePropertyDesc)]
    public bool cycleValue
    {
        get { return _cycleValue; }
        set
        {
            _cycleValue = value;
        }
    }

    /// <summary>
    /// Used with DATE or TIME labels to show the system clock
    /// </summary>
    [SuperTriggerProperty(runClockPropertyName, runClockPropertyDesc)]
    public bool runClock
    {
        get { return _runClock; }
        set
        {
            _runClock = value;
        }
    }

    /// <summary>
    /// Used with DATE or TIME labels to show the system date/time
    /// </summary>
    [SuperTriggerProperty(useCurrentDatePropertyName, useCurrentDatePropertyDesc)]
    public bool useCurrentDate
    {
        get { return _useCurrentDate; }
        set
        {
            _useCurrentDate = value;
        }
    }

    /// <summary>
    /// Used to allow iOS use of the yield 0 instruction
    /// </summary>
    [SuperTriggerProperty(groupManagerCallPropertyName, groupManagerCallPropertyDesc)]
    public int groupManagerCall
    {
        get { return _groupManagerCall; }
        set
        {
            _groupManagerCall = value;
        }
    }

    /// <summary>
    /// Allows to decide whether the texture uses a shader with alpha or not
    /// </summary>
    [SuperTriggerProperty(hasAlphaPropertyName, hasAlphaPropertyDesc)]
    public bool hasAlpha
    {
        get { return mainImage.effectType == Image3D.EfxType.ALPHA; }
        set
        {
            // A MASK effect is left untouched, so this setter only switches between NONE and
            // ALPHA.
            if (mainImage.effectType != Image3D.EfxType.MASK)
            {
                mainImage.SetEffects(value == false ? Image3D.EfxType.NO : Image3D.EfxType.ALPHA);
            }
        }
    }

    /// <summary>
    /// Default label font color
    /// </summary>
    [SuperTriggerProperty(defaultColorPropertyName, defaultColorPropertyDesc)]
    public Color defaultColor
    {
        get { return _defaultColor; }
        set
        {
            _defaultColor = value;
        }
    }

    /// <summary>
    /// Increments the current value
    /// </summary>
    [SuperTriggerAction(incrementActionName, incrementActionDesc)]
    public void Increment() 
    {
        IncrementValue(incrementValue);
    }

    /// <summary>
    /// Decreases the current value
    /// </summary>
    [SuperTriggerAction(decrementActionName, decrementActionDesc)]
    public void Decrement() 
    {
        IncrementValue(-incrementValue);
    }

    /// <summary>
    /// Resets the current value
    /// </summary>
    [SuperTriggerAction(resetValueActionName, resetValueActionDesc)]
    public void ResetValue() 
    {
        // startValue is captured at the end of Start, so a reset returns to the value shown once
        // startup has finished. For a clock label that is the starting time.
        labelValue = startValue;

        if (labelType == LabelType.DATE || labelType == LabelType.TIME)
        {
            // Keeps currentDate in step with the text, so later steps start from the reset date.
            DateTime.TryParseExact(labelValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out currentDate);
        }
    
        //trigger event (label value changed)
        RaiseEvent(evValueChanged);
        RaiseEvent(valueChangedInvoker);
    }

    /// <summary>
    /// Sets the current value to 0
    /// </summary>
    [SuperTriggerAction(zeroValueActionName, zeroValueActionDesc)]
    public void ZeroValue() 
    {
        switch (labelType)
        {
            case LabelType.TEXT:
                labelValue = string.Empty;
                break;
            case LabelType.DATE:
                // DATE and TIME zero to DateTime.MinValue, shown with the current format. Dates are
                // written with the invariant culture, as they are parsed.
                labelValue = DateTime.MinValue.ToString(format, CultureInfo.InvariantCulture);
                break;
            case LabelType.TIME:
                labelValue = DateTime.MinValue.ToString(format, CultureInfo.InvariantCulture);
                break;
            case LabelType.INTNUMBER:
                labelValue = 0.ToString(format);
                break;
            case LabelType.FLOATNUMBER:
                labelValue = 0.0f.ToString(format);
                break;
            case LabelType.IMAGEARRAY:
                // Array-backed types zero to index 0.
                labelValue = 0.ToString("F0");
                break;
            case LabelType.CHECKBOX:
                labelValue = 0.ToString("F0");
                break;
            case LabelType.TEXTARRAY:
                labelValue = 0.ToString("F0");
                break;
        }

        if (labelType == LabelType.DATE || labelType == LabelType.TIME)
        {
            // Keeps currentDate in step with the text, so later steps start from the zeroed date.
            // If parsing fails, currentDate is set to default(DateTime).
            DateTime.TryParseExact(labelValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out currentDate);
        }

        //trigger event (label value changed)
        RaiseEvent(evValueChanged);
        RaiseEvent(valueChangedInvoker);
    }

    /// <summary>
    /// Sets the current value to a random value
    /// </summary>
    [SuperTriggerAction(randomValueActionName, randomValueActionDesc)]
    public void RandomValue() 
    {
        switch (labelType)
        {
            // TEXT, DATE and TIME keep their value, but the value changed event is still raised.
            case LabelType.TEXT:
                break;
            case LabelType.DATE:
                break;
            case LabelType.TIME:
                break;
            case LabelType.INTNUMBER:
                // Range(int, int) excludes its upper end, so maxValue + 1 gives every whole value
                // from minValue to maxValue the same chance. The array types draw an index over
                // their whole array, the range IncrementValue gives them.
                labelValue = UnityEngine.Random.Range((int)minValue, (int)maxValue + 1).ToString(format);
                break;
            case LabelType.FLOATNUMBER:
                labelValue = UnityEngine.Random.Range(minValue, maxValue).ToString(format);
                break;
            case LabelType.IMAGEARRAY:
                labelValue = UnityEngine.Random.Range(0, textureArray.Length).ToString("F0");
                break;
            case LabelType.CHECKBOX:
                labelValue = UnityEngine.Random.Range(0, textureArray.Length).ToString("F0");
                break;
            case LabelType.TEXTARRAY:
                labelValue = UnityEngine.Random.Range(0, textArray.Length).ToString("F0");
                break;
        }

        //trigger event (label value changed)
        RaiseEvent(evValueChanged);
        RaiseEvent(valueChangedInvoker);
    }

    /// <summary>
    /// Saves the current value to PlayerPrefs
    /// </summary>
    [SuperTriggerAction(saveToPlayerPrefsActionName, saveToPlayerPrefsActionDesc)]
    public void SaveToPlayerPrefs() 
    {
        if (identifier == string.Empty)
        {
            UnifyDebugger.LogWarning("Empty identifier", gameObject);
            return;
        }

        // ReadFromPlayerPrefs splits on '#'. Either the value or the format may contain it, but
        // not both.
        string data = labelValue + '#' + (int)labelType + '#' + format;

        PlayerPrefs.SetString(identifier, data);
    }

    /// <summary>
    /// Retrieves the saved value from PlayerPrefs
    /// </summary>
    [SuperTriggerAction(readFromPlayerPrefsActionName, readFromPlayerPrefsActionDesc)]
    public void ReadFromPlayerPrefs() 
    {
        if (identifier == string.Empty)
        {
            UnifyDebugger.LogWarning("Empty identifier", gameObject);
            return;
        }

        // Saved data is "value#type#format". With nothing saved under the identifier the label
        // is left as it is.
        if (!PlayerPrefs.HasKey(identifier))
        {
            return;
        }
        string data = PlayerPrefs.GetString(identifier, "##");
        string[] dataParts = data.Split('#');
        // The type is the part before the last, so a value may hold '#'. When that part is no
        // number, the format holds '#' (as "#0.0" does) and the type is the second part.
        int typeIndex = dataParts.Length - 2;
        int savedType;
        if (!int.TryParse(dataParts[typeIndex], out savedType)) typeIndex = 1;

        // The type is set first because the labelType setter resets format and may overwrite the
        // value. Format and value are then restored from the saved data in this order.
        labelType = (LabelType)int.Parse(dataParts[typeIndex]);
        format = string.Join("#", dataParts, typeIndex + 1, dataParts.Length - typeIndex - 1);
        labelValue = string.Join("#", dataParts, 0, typeIndex);

        if (labelType == LabelType.DATE || labelType == LabelType.TIME)
        {
            DateTime.TryParseExact(labelValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out currentDate);
        }

        // A zero step re-applies the min/max clamping and the array bounds to the value just
        // loaded, and raises the value changed event.
        IncrementValue(0);
    }

    /// <summary>
    /// Gets the image at the specified index
    /// </summary>
    /// <param name="index">Index.</param>
    [SuperTriggerAction(getTextureFromArrayActionName, getTextureFromArrayActionDesc, getTextureFromArrayActionParam0)]
    public Texture GetTextureFromArray(int index)
    {
        // Returns null unless the type is IMAGEARRAY or the index is out of range, so callers must
        // check for null.
        if (labelType != LabelType.IMAGEARRAY)
        {
            return null;
        }

        if (index < 0 || index >= textureArray.Length)
        {
            return null;
        }
            
        return textureArray[index];
    }

    /// <summary>
    /// Changes the text color of this object
    /// </summary>
    /// <param name="fontColor">Font color</param>
    [SuperTriggerAction(setTextColorActionName, setTextColorActionDesc, setTextColorActionParam0)]
    public void SetTextColor(Color fontColor)
    {
        labelMesh.color = fontColor;
    }

    /// <summary>
    /// Sets the text value
    /// </summary>
    /// <param name="text"></param>
    [SuperTriggerAction(setTextActionName, setTextActionDesc, setTextActionParam0)]
    public void SetText(string text)
    {
        // Only the mesh text changes. labelValue, the arrays and the events are not touched, so
        // the next value update overwrites this text.
        labelMesh.text = text;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        // A DATE or TIME label either starts from the clock or parses its stored text with the
        // current format. Text that does not parse starts from DateTime.MinValue.
        if (labelType == LabelType.DATE || labelType == LabelType.TIME)
        {
            if (useCurrentDate == true)
            {
                currentDate = TimeManager.GetTime(true);
                labelValue = currentDate.ToString(format, CultureInfo.InvariantCulture);
            }
            else
            {
                //try to parse the value as DATE/TIME
                if (!DateTime.TryParseExact(labelValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out currentDate))
                {
                    currentDate = DateTime.MinValue;
                }
            }
        }

        // Captured after any DATE or TIME value has been written, so ResetValue restores the value
        // as it stood at startup.
        startValue = labelValue;
    }

    void Update()
    {
        if (runClock == true)
        {
            if (labelType == LabelType.DATE || labelType == LabelType.TIME)
            {
                // Advances by the frame time, so the clock follows game time, including time
                // scaling, rather than re-reading the system clock each frame.
                currentDate = currentDate.AddSeconds(Time.deltaTime);
                labelValue = currentDate.ToString(format, CultureInfo.InvariantCulture);
            }
        }
    }

    void OnEnable()
    {
        // Repeats the DATE/TIME setup from Start, so re-enabling a useCurrentDate label jumps back
        // to the current time.
        if (labelType == LabelType.DATE || labelType == LabelType.TIME)
        {
            if (useCurrentDate == true)
            {
                currentDate = TimeManager.GetTime(true);
                labelValue = currentDate.ToString(format, CultureInfo.InvariantCulture);
            }
            else
            {
                //try to parse the value as DATE/TIME
                if (!DateTime.TryParseExact(labelValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out currentDate))
                {
                    currentDate = DateTime.MinValue;
                }
            }
        }
    }

    /// <summary>
    /// Each type gets a default format. DATE and TIME formats must match the ones used to parse
    /// them back. Array and text types use an empty format.
    /// </summary>
    private void UpdateFormat()
    {
        switch (labelType)
        {
            case LabelType.TEXT:
                format = string.Empty;
                break;
            case LabelType.DATE:
                format = "dd/MM/yyyy";
                break;
            case LabelType.TIME:
                format = "HH:mm:ss";
                break;
            case LabelType.INTNUMBER:
                format = "F0";
                break;
            case LabelType.FLOATNUMBER:
                // For example, decimalPlaces = 2 gives "F2", so 1.5 is shown as "1.50".
                format = "F" + decimalPlaces;
                break;
            case LabelType.IMAGEARRAY:
                format = string.Empty;
                break;
            case LabelType.CHECKBOX:
                format = string.Empty;
                break;
            case LabelType.TEXTARRAY:
                format = string.Empty;
                break;
        }
    }

    private void IncrementValue(float inc)
    {
        switch (labelType)
        {
            case LabelType.TEXT:
                break;
            case LabelType.DATE:
                // DATE steps in whole days and TIME steps in seconds. currentDate is the source of
                // truth; the text is always reformatted from it.
                currentDate = currentDate.AddDays(inc);
                labelValue = currentDate.ToString(format, CultureInfo.InvariantCulture);
                break;
            case LabelType.TIME:
                currentDate = currentDate.AddSeconds(inc);
                labelValue = currentDate.ToString(format, CultureInfo.InvariantCulture);
                break;
            case LabelType.INTNUMBER:
                // int.Parse throws if the stored text is not a plain integer, for example "3.5",
                // or one written with a format that adds group separators. The sum is truncated
                // toward zero. For example, 5 + 1.7 gives 6.
                int intNumber = (int)(int.Parse(labelValue) + inc);
                // When the value passes a limit, it is clamped to that limit. With cycleValue set,
                // it wraps to the opposite limit instead. For example, with limits 0 to 9, a value
                // of 10 becomes 0.
                if (intNumber < minValue)
                {
                    intNumber = (int)(cycleValue == false ? minValue : maxValue);
                }
                else if (intNumber > maxValue)
                {
                    intNumber = (int)(cycleValue == false ? maxValue : minValue);
                }
                labelValue = intNumber.ToString(format);
                // The min and max events fire whenever the result equals a limit. That includes a
                // wrap, so stepping past 9 to 0 raises the min event.
                if (intNumber == minValue)
                {
                    //trigger event (label reached minimum value)
                    RaiseEvent(evValueMin);
                    RaiseEvent(valueMinInvoker);
                }
                else if (intNumber == maxValue)
                {
                    //trigger event (label reached maximum value)
                    RaiseEvent(evValueMax);
                    RaiseEvent(valueMaxInvoker);
                }
                break;
            case LabelType.FLOATNUMBER:
                // Unlike the int case, the exact sum is kept. A float that drifts off the limit by
                // rounding will not match minValue or maxValue, so the min and max events may not
                // fire.
                float floatNumber = float.Parse(labelValue) + inc;
                if (floatNumber < minValue)
                {
                    floatNumber = (float)(cycleValue == false ? minValue : maxValue);
                }
                else if (floatNumber > maxValue)
                {
                    floatNumber = (float)(cycleValue == false ? maxValue : minValue);
                }
                labelValue = floatNumber.ToString(format);
                // This is an exact float comparison against the limits.
                if (floatNumber == minValue)
                {
                    //trigger event (label reached minimum value)
                    RaiseEvent(evValueMin);
                    RaiseEvent(valueMinInvoker);
                }
                else if (floatNumber == maxValue)
                {
                    //trigger event (label reached maximum value)
                    RaiseEvent(evValueMax);
                    RaiseEvent(valueMaxInvoker);
                }
                break;
            case LabelType.IMAGEARRAY:
                // Array-backed types always overwrite the configured limits with the valid index
                // range. For example, three textures give the range 0 to 2.
                minValue = 0;
                maxValue = textureArray.Length-1;

                // The value is stored as an index string. float.Parse uses the current culture,
                // and an empty string throws.
                float imageArrayNumber = float.Parse(labelValue) + inc;
                if (imageArrayNumber < minValue)
                {
                    imageArrayNumber = (float)(cycleValue == false ? minValue : maxValue);
                }
                else if (imageArrayNumber > maxValue)
                {
                    imageArrayNumber = (float)(cycleValue == false ? maxValue : minValue);
                }
                // Indexes are written with "F0" regardless of format, so UpdateArray can read them
                // back with int.Parse.
                labelValue = imageArrayNumber.ToString("F0");
                break;
            case LabelType.CHECKBOX:
                minValue = 0;
                // CHECKBOX takes its range from textureArray, not textArray, because it shows
                // images.
                maxValue = textureArray.Length - 1;

                float checkBoxNumber = float.Parse(labelValue) + inc;
                if (checkBoxNumber < minValue)
                {
                    checkBoxNumber = (float)(cycleValue == false ? minValue : maxValue);
                }
                else if (checkBoxNumber > maxValue)
                {
                    checkBoxNumber = (float)(cycleValue == false ? maxValue : minValue);
                }
                labelValue = checkBoxNumber.ToString("F0");
                break;
            case LabelType.TEXTARRAY:
                minValue = 0;
                maxValue = textArray.Length - 1;

                float textArrayNumber = float.Parse(labelValue) + inc;
                if (textArrayNumber < minValue)
                {
                    textArrayNumber = (float)(cycleValue == false ? minValue : maxValue);
                }
                else if (textArrayNumber > maxValue)
                {
                    textArrayNumber = (float)(cycleValue == false ? maxValue : minValue);
                }
                labelValue = textArrayNumber.ToString("F0");
                break;
        }

        // Every step counts as a click for access tracking, including the zero step made by
        // ReadFromPlayerPrefs.
        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

        //trigger event (label value changed)
        RaiseEvent(evValueChanged);
        RaiseEvent(valueChangedInvoker);
    }

    /// <summary>
    /// Updates the label font
    /// </summary>
    /// <param name="font">Font</param>
    /// <param name="fontSize">Font size</param>
    /// <param name="fontColor">Font color</param>
    public void UpdateLabelFont(Font font, int fontSize, Color fontColor)
    {
        //update font type and properties
        if (font != labelMesh.font)
        {
            labelMesh.font = font;

            // Assumes the mesh object has an ImageEfxBehaviour. Its custom material is cleared so
            // the new font material is used.
            ImageEfxBehaviour imageEfxBehaviour = labelMesh.gameObject.GetComponent<ImageEfxBehaviour>();
            imageEfxBehaviour.customMaterial = null;

            // A new material copy is made from the font, so the font asset's shared material is
            // left unchanged.
            labelMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
        }

        //update font-size
        if (fontSize != labelMesh.fontSize)
        {
            labelMesh.fontSize = fontSize;
        }

        //update font color
        if (fontColor != labelMesh.color)
        {
            labelMesh.color = fontColor;
        }
        // The color is recorded as the default even when it did not change.
        defaultColor = fontColor;
    }

    /// <summary>
    /// Update collider size
    /// </summary>
    public override void UpdateCollider()
    {
        (GetComponent<Collider>() as BoxCollider).size = (labelType != LabelType.IMAGEARRAY && labelType != LabelType.CHECKBOX) ? Vector3.Scale(labelMesh.GetComponent<Renderer>().bounds.size, new Vector3(1.0f / scale.x, 1.0f / scale.y, 1.0f)) : (Vector3)Vector2.Scale(mainImage.currentSize, colliderScale);
    }

    private void UpdateType()
    {
        // Array types restart at index 0 with a step of 1, so stepping moves one entry at a time.
        if (labelType == LabelType.IMAGEARRAY || labelType == LabelType.TEXTARRAY)
        {
            //always value to 0
            labelValue = "0";

            //increment always to 1
            incrementValue = 1;
        }
        else if (labelType == LabelType.CHECKBOX)
        {
            //always value to 0
            labelValue = "0";
            
            //increment always to 1
            incrementValue = 1;

            //checkbox has always 2 textures
            arraySize = 2;

            Texture[] cb_textures = new Texture[arraySize];
            Texture[] actual_textures = textureArray.Where(image => image != null).ToArray();

            for (int i = 0; i < Mathf.Min(cb_textures.Length, actual_textures.Length); i++)
            {
                cb_textures[i] = actual_textures[i];
            }
            // Going through the setter also sets maxValue to 2.
            textureArray = cb_textures;
        }
    }

    private void UpdateArray()
    {
        if (labelType == LabelType.IMAGEARRAY || labelType == LabelType.CHECKBOX)
        {
            // An empty value counts as index 0. Indexes at or beyond the array length are ignored,
            // and a negative index would throw when the array is read.
            int index = int.Parse(!string.IsNullOrEmpty(labelValue) ? labelValue : "0");
            if (index < textureArray.Length)
            {
                mainImage.texture = textureArray[index];

                // Only indexes 0 to 4 have selection events; higher indexes update the display
                // without raising one.
                switch (index)
                {
                    case 0:
                        //trigger event (label value == 0)
                        RaiseEvent(evSelectedIndex0);
                        break;
                    case 1:
                        //trigger event (label value == 1)
                        RaiseEvent(evSelectedIndex1);
                        break;
                    case 2:
                        //trigger event (label value == 2)
                        RaiseEvent(evSelectedIndex2);
                        break;
                    case 3:
                        //trigger event (label value == 3)
                        RaiseEvent(evSelectedIndex3);
                        break;
                    case 4:
                        //trigger event (label value == 4)
                        RaiseEvent(evSelectedIndex4);
                        break;
                }
            }
        }
        else if (labelType == LabelType.TEXTARRAY)
        {
            int index = int.Parse(!string.IsNullOrEmpty(labelValue) ? labelValue : "0");
            if (index < textArray.Length)
            {
                // The mesh shows the array entry while _labelValue keeps the index.
                labelMesh.text = textArray[index];
                
                switch (index)
                {
                    case 0:
                        //trigger event (label value == 0)
                        RaiseEvent(evSelectedIndex0);
                        break;
                    case 1:
                        //trigger event (label value == 1)
                        RaiseEvent(evSelectedIndex1);
                        break;
                    case 2:
                        //trigger event (label value == 2)
                        RaiseEvent(evSelectedIndex2);
                        break;
                    case 3:
                        //trigger event (label value == 3)
                        RaiseEvent(evSelectedIndex3);
                        break;
                    case 4:
                        //trigger event (label value == 4)
                        RaiseEvent(evSelectedIndex4);
                        break;
                }
            }
        }
    }

    #endregion

    #region OVERRIDE

    public override void Reset()
    {
        base.Reset();

        UpdateCollider();
    }

    public override string name
    {
        get
        {
            // The component name is the "Text" string constant, not the GameObject's name.
            return setTextActionParam0;
        }
    }

    /// <summary>
    /// Raises the instantiate event
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // Refreshes the image or text from the stored index before grouping, so the object shows
        // its value once it has been created.
        UpdateArray();

        isManagedProperty = true;

        //check grouping
        OnCluster();

        mainImage.Reset();
    }

    /// <summary>
    /// Gets the main texture
    /// </summary>
    /// <returns>Main texture</returns>
    public override Texture GetMainTexture()
    {
        if (labelType != LabelType.IMAGEARRAY && labelType != LabelType.CHECKBOX)
        {
            return null;
        }
        return mainImage.texture;
    }

    /// <summary>
    /// Gets the main collider
    /// </summary>
    /// <returns>Collider</returns>
    public override BoxCollider GetMainCollider()
    {
        return GetComponent<Collider>() as BoxCollider;
    }

    /// <summary>
    /// Gets the main bounds size
    /// </summary> 
    /// <returns>Bounds size</returns>
    public override Vector2 GetMainSize()
    {
        return Vector2.Scale((labelType != LabelType.IMAGEARRAY && labelType != LabelType.CHECKBOX) ? labelMesh.GetComponent<Renderer>().bounds.size : (Vector3)mainImage.currentSize, scale);
    }

    /// <summary>
    /// Raises the revert event
    /// </summary>
    public override void OnRevert()
    {
        mainImage.Reset();
    }

    /// <summary>
    /// Raises the cluster event
    /// </summary>
    public override void OnCluster()
    {
        // When grouped, every group object gets a LabelFieldGroupingManager, and the first group's
        // manager becomes this label's manager.
        if (isGrouped)
        {
            //assign group manager
            groupManager = GetFirstGroup().gameObject.GetComponent<LabelFieldGroupingManager>();
            
            if (groupManager == null) 
            { 
                groupManager = GetFirstGroup().gameObject.AddComponent<LabelFieldGroupingManager>(); 
            }

            //add label manager to all grouped objects
            foreach (GroupComponent group in GetAllGroups())
            {
                if (group.gameObject.GetComponent<LabelFieldGroupingManager>() == null)
                {
                    group.gameObject.AddComponent<LabelFieldGroupingManager>();
                }
            }

            //clear member list
            groupManager.ClearList();

            //defensive programming to avoid error on iOS when grouping
            groupOrder = groupManager.GetListCount();

            //clear member list
            groupManager.ClearList();

            //update member list
            groupManager.Refresh();
        }
        else if(groupManager != null)
        {
            // When the label leaves a group, it detaches from its former manager and drops the
            // reference, so a later regroup looks the manager up again.
            groupManager.Destroy(this);
            groupManager = null;
        }
    }

    /// <summary>
    /// Hides the collider
    /// </summary>   
    protected override void HideColliders_Child()
    {
        // The collider is active only when the object is touchable in the hierarchy and this
        // component is enabled.
        gameObject.GetComponent<Collider>().enabled = touchableInHierarchy && enabled;
    }

    /// <summary>
    /// Hides the meshes
    /// </summary>   
    protected override void HideMeshes()
    {
        // Exactly one renderer shows at a time: the image for IMAGEARRAY and CHECKBOX, the text
        // mesh for all other types, and neither when the object is hidden.
        mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy && (labelType == LabelType.IMAGEARRAY || labelType == LabelType.CHECKBOX);
        labelMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && (labelType != LabelType.IMAGEARRAY && labelType != LabelType.CHECKBOX);
    }

    /// <summary>
    /// Gets the actions list
    /// </summary>
    /// <value>Actions list</value>
    public override Dictionary<string, Action> actionsList
    {
        get {
            // Built once and cached. Dictionary.Add throws if the base list already holds one of
            // these names.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(incrementActionName, Increment);
                _actionsList.Add(decrementActionName, Decrement);
                _actionsList.Add(zeroValueActionName, ZeroValue);
                _actionsList.Add(resetValueActionName, ResetValue);
                _actionsList.Add(randomValueActionName, RandomValue);
                _actionsList.Add(saveToPlayerPrefsActionName, SaveToPlayerPrefs);
                _actionsList.Add(readFromPlayerPrefsActionName, ReadFromPlayerPrefs);
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// Gets the events list.
    /// </summary>
    /// <value>The event list.</value>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Entries start as null handlers. The selected-index names are raised through
                // RaiseEvent by name in UpdateArray.
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                _eventsList.Add(evValueChanged, null);
                _eventsList.Add(evValueMin, null);
                _eventsList.Add(evValueMax, null);
                _eventsList.Add(evSelectedIndex0, null);
                _eventsList.Add(evSelectedIndex1, null);
                _eventsList.Add(evSelectedIndex2, null);
                _eventsList.Add(evSelectedIndex3, null);
                _eventsList.Add(evSelectedIndex4, null);
            }
            return _eventsList;
        }
    }

    #endregion
}

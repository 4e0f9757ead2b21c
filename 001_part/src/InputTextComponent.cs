/*
 * Wraps a Unity UI InputField so its look, behaviour, actions and events are exposed through
 * SuperTrigger attributes, with hidden serialized fields holding the values that property setters
 * push into the field. Text moves between the field and RegisterManager: SaveText writes it when
 * editing ends, or when SetText changes it while saveOnRegister is on. LoadFromRegister reads it
 * on enable and whenever RegisterManager.regChangedEvent fires; that handler is added in OnEnable
 * and removed in OnDisable. With evaluate on, initialText is wrapped as an expression,
 * ExpressionEvaluator computes it, and the field is made non-touchable. Unity calls Awake, then
 * OnEnable, then Start, so the initial text, a register load and the first evaluation happen in
 * that order.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Xml.Serialization;

/// <summary>
/// Component that create a way for the user to input value into the system
/// </summary>
public class InputTextComponent : BaseComponent
{
    // references
    public RectTransform canvasRect;
    /// <summary>
    /// Scene references that the property setters write to directly, so they must be assigned
    /// before any setter or lifecycle method runs.
    /// </summary>
    public InputField inputField;
    public Text placeholder;
    public BoxCollider col;
    public Image background;

    // hidden
    [SerializeField][HideInInspector]
    private bool _interactable = false;

    /// <summary>
    /// SerializeField keeps these values stored with the object while HideInInspector keeps them
    /// out of the default inspector; the public properties below read or write them.
    /// </summary>
    [SerializeField][HideInInspector]
    private bool _saveOnRegister = false;

    [SerializeField][HideInInspector]
    private bool _loadFromRegister = false;

    [SerializeField][HideInInspector]
    private bool _evaluate = false;

    [SerializeField][HideInInspector]
    private bool _resetRegisterOnStart = false;

    [SerializeField][HideInInspector]
    private string _initialText;

    /// <summary>
    /// A comma-separated spec: one part names a plain register, two parts a list register plus
    /// index, and three or more a matrix register plus two indices, with extra parts ignored. For
    /// example, "scores,2" addresses list "scores" at index 2.
    /// </summary>
    [SerializeField][HideInInspector]
    private string _registerName;

    /// <summary>
    /// Pushed into inputField.characterLimit by charCount, where Unity treats 0 as no limit.
    /// </summary>
    [SerializeField][HideInInspector]
    private int _charCount = 0;

    [SerializeField][HideInInspector]
    private int _fontSize;

    [SerializeField][HideInInspector]
    private string _placeholderText = "Enter Text...";

    [SerializeField][HideInInspector]
    private InputField.ContentType contentType = InputField.ContentType.Standard;

    [SerializeField][HideInInspector]
    private InputField.LineType _lineType = InputField.LineType.SingleLine;

    [SerializeField][HideInInspector]
    private InputField.InputType _inputType = InputField.InputType.Standard;

    [SerializeField][HideInInspector]
    private TouchScreenKeyboardType _keyboardType = TouchScreenKeyboardType.Default;

    [SerializeField][HideInInspector]
    private InputField.CharacterValidation _charValidation = InputField.CharacterValidation.None;

    [SerializeField][HideInInspector]
    private TextAnchor _anchor;
    /// <summary>
    /// Field size in canvas units, shared by width, height, UpdateCollider and GetMainSize.
    /// </summary>
    [SerializeField][HideInInspector]
    private Vector2 _size = new Vector2(160, 30);    

    [SuperTriggerEvent("Value Changed", "Event called when value changes")]
    public event EventHandler<System.EventArgs> valueChangedEvent
    {
        // The explicit accessors forward to a private delegate, which OnValueChanged can then hand
        // to RaiseEvent as a value; an event with custom accessors can't be passed that way.
        add { valueChangedInvoker += value; }
        remove { valueChangedInvoker -= value; }
    }
    private EventHandler<System.EventArgs> valueChangedInvoker;

    [SuperTriggerEvent("Ended Editing", "Event called when the user stops editing")]
    public event EventHandler<System.EventArgs> endEditEvent
    {
        // Same pattern as valueChangedEvent; OnEndEdit raises this delegate after any register
        // save.
        add { endEditInvoker += value; }
        remove { endEditInvoker -= value; }
    }
    private EventHandler<System.EventArgs> endEditInvoker;

    /// <summary>
    /// Attribute arguments must be compile-time constants, so names and descriptions for
    /// properties, events and actions are declared as const strings.
    /// </summary>
    private const string backgroundImagePropertyName = "Background Image";
    private const string backgroundImagePropertyDesc = "The background image of the field";

    private const string loadFromRegisterPropertyName = "Load From Register";
    private const string loadFromRegisterPropertyDesc = "Sets whether or not the text will be loaded from a register when it's enabled";

    private const string inputTypePropertyName = "Input Type";
    private const string inputTypePropertyDesc = "The type of the input: standard, passwod or PIN";

    private const string keyboardTypePropertyName = "Keyboard Type";
    private const string keyboardTypePropertyDesc = "The type of keyboard that will be used to input on a mobile device";

    private const string charValidationPropertyName = "Character Validation";
    private const string charValidationPropertyDesc = "The type of allowed character on the field";

    private const string FontColorPropertyName = "Font Color";
    private const string FontColorPropertyDesc = "The color of the font of the text";

    private const string anchorPropertyName = "Alignment";
    private const string anchorPropertyDesc = "The alignment of the text";

    private const string FontSizePropertyName = "Font Size";
    private const string FontSizePropertyDesc = "The size of the font of the text";

    private const string FontPropertyName = "Font";
    private const string FontPropertyDesc = "The font of the text";

    private const string placeholderTextPropertyName = "Placeholder Text";
    private const string placeholderTextPropertyDesc = "The text to be displayed while the field has no text";

    private const string registerNamePropertyName = "Register Name";
    private const string registerNamePropertyDesc = "The name of the register in which to save the text";

    private const string saveOnRegisterPropertyName = "Save On Register";
    private const string saveOnRegisterPropertyDesc = "Sets whether or not the text will be saved on a register after the editing is done";

    private const string inputOptionsPropertyName = "Content Type";
    private const string inputOptionsPropertyDesc = "Sets type of content allowed in the input field";

    private const string lineTypePropertyName = "Line Type";
    private const string lineTypePropertyDesc = "Sets whether the field will support multiple lines";

    private const string initialTextPropertyName = "Initial Text";
    private const string initialTextPropertyDesc = "Sets the initial text for the field";

    private const string currentTextPropertyName = "Current Text";
    private const string currentTextPropertyDesc = "Gets the current text of the field";

    private const string charCountPropertyName = "Character Limit";
    private const string charCountPropertyDesc = "Sets the maximum number of characters";

    private const string inputFieldNormalColorPropertyName = "inputField Normal Color";
    private const string inputFieldNormalColorPropertyDesc = "Sets the color that will tint the field";

    private const string inputFieldHighlightedColorPropertyName = "inputField Highlighted Color";
    private const string inputFieldHighlightedColorPropertyDesc = "Sets the color that will tint the field when it is highlighted";

    private const string inputFieldPressedColorPropertyName = "inputField Pressed Color";
    private const string inputFieldPressedColorPropertyDesc = "Sets the color that will tint the field when it is pressed";

    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the field";

    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the field";

    private const string interactablePropertyName = "Interactable";
    private const string interactablePropertyDesc = "Sets whether the field is interactable";

    private const string evaluatePropertyName = "Evaluate Expression";
    private const string evaluatePropertyDesc = "Sets if text should be considered a mathematical expression.";

    private const string resetRegisterOnStartName = "Reset Register on Start";
    private const string resetRegisterOnStartDesc = "Resets the content of the register to the initial value on start.";

    private const string valueChangedEventName = "Value Changed";
    private const string valueChangedEventDesc = "Event called when value changes";

    private const string endEditEventName = "Ended Editing";
    private const string endEditEventDesc = "Event called when the user stops editing";

    private const string setTextActionName = "Set Text";
    private const string setTextActionDesc = "Sets the text of the field";
    private const string setTextActionParam0 = "New Text";

    private const string clearTextActionName = "Clear Text";
    private const string clearTextActionDesc = "Clears the text";

    private const string focusActionName = "Focus";
    private const string focusActionDesc = "Focus on the field";

    private const string saveActionName = "Save";
    private const string saveActionDesc = "Save the text on the register set in editor";

    private const string loadFromRegisterActionName = "Load Text";
    private const string loadFromRegisterActionDesc = "Loads the text from the register set in editor";

    private const string refreshExpressionActionName = "Refresh Expression";
    private const string refreshExpressionActionDesc = "Reevaluates the texet expression.";

    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        get {return _size.x; }
        set
        {
            _size.x = value;
            // sizeDelta takes the whole _size vector, so changing one axis also reapplies the
            // other, and the collider is resized to match.
            canvasRect.sizeDelta = _size;    
            UpdateCollider();
        }
    }

    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height
    {
        get {return _size.y; }
        set
        {
            _size.y = value;
            canvasRect.sizeDelta = _size;    
            UpdateCollider();
        }
    }
        
    [SuperTriggerProperty(inputFieldNormalColorPropertyName, inputFieldNormalColorPropertyDesc)]
    public Color inputFieldNormalColor
    {
        get{ return inputField.colors.normalColor; }
        set
        {
            // ColorBlock is a struct and inputField.colors returns a copy, so the copy is edited
            // and assigned back; changing a field on the returned value would not reach the
            // InputField.
            ColorBlock cb = inputField.colors;
            cb.normalColor = value;
            inputField.colors = cb;
        }
    }

    [SuperTriggerProperty(inputFieldHighlightedColorPropertyName, inputFieldHighlightedColorPropertyDesc)]
    public Color inputFieldHighlightedColor
    {
        get{ return inputField.colors.highlightedColor; }
        set
        {
            ColorBlock cb = inputField.colors;
            cb.highlightedColor = value;
            inputField.colors = cb;
        }
    }

    [SuperTriggerProperty(inputFieldPressedColorPropertyName, inputFieldPressedColorPropertyDesc)]
    public Color inputFieldPressedColor
    {
        get{ return inputField.colors.pressedColor; }
        set
        {
            ColorBlock cb = inputField.colors;
            cb.pressedColor = value;
            inputField.colors = cb;
        }
    }

    [SuperTriggerProperty(initialTextPropertyName, initialTextPropertyDesc)]
    public string initialText
    {
        get{ return _initialText; }
        set
        {
            _initialText = value;

            // Only in edit mode does the field show the new value at once. In play mode the value
            // is used the next time Awake or RefreshExpression reads initialText.
            if(Application.isEditor && !Application.isPlaying)
                inputField.text = _initialText;
        }
    }

    [SuperTriggerProperty(currentTextPropertyName, currentTextPropertyDesc)]
    public string currentText
    {
        get
        {
            string value = inputField.text;
            // The getter only wraps the raw text and does not evaluate it. For example, "2+3"
            // becomes "{{" + EvalLangFunction.name + "[2+3]}}".
            if(evaluate)
                value = "{{" + EvalLangFunction.name + "["+inputField.text+"]}}";
            return value;
        }
    }

    [SuperTriggerProperty(charCountPropertyName, charCountPropertyDesc)]
    public int charCount
    {
        get{ return _charCount; }
        set
        {
            _charCount = value;
            // Stored and applied together, so the serialized value and the live field match after
            // each set.
            inputField.characterLimit = _charCount;
        }
    }

    [SuperTriggerProperty(inputOptionsPropertyName,inputOptionsPropertyDesc)]
    public InputField.ContentType inputOptions
    {
        get { return contentType; }
        set
        {
            contentType = value;
            inputField.contentType = contentType;
        }
    }

    [SuperTriggerProperty(lineTypePropertyName, lineTypePropertyDesc)]
    public InputField.LineType lineType
    {
        // These getters read the live InputField rather than the backing field, and the backing
        // field is written only by the setter. The same holds for inputType, keyboardType and
        // charValidation.
        get { return inputField.lineType; }
        set
        {
            _lineType = value;
            inputField.lineType = _lineType;
        }
    }    

    [SuperTriggerProperty(inputTypePropertyName, inputTypePropertyDesc)]
    public InputField.InputType inputType
    {
        get { return inputField.inputType; }
        set
        {
            _inputType = value;
            inputField.inputType = _inputType;
        }
    }    

    [SuperTriggerProperty(keyboardTypePropertyName, keyboardTypePropertyDesc)]
    public TouchScreenKeyboardType keyboardType
    {
        get { return inputField.keyboardType; }
        set
        {
            _keyboardType = value;
            inputField.keyboardType = _keyboardType;
        }
    }    

    [SuperTriggerProperty(charValidationPropertyName, charValidationPropertyDesc)]
    public InputField.CharacterValidation charValidation
    {
        get { return inputField.characterValidation; }
        set
        {
            _charValidation = value;
            inputField.characterValidation = _charValidation;
        }
    }    

    [SuperTriggerProperty(saveOnRegisterPropertyName,saveOnRegisterPropertyDesc)]
    public bool saveOnRegister
    {
        get{ return _saveOnRegister;}
        set{ _saveOnRegister = value; }
    }

    [SuperTriggerProperty(registerNamePropertyName,registerNamePropertyDesc)]
    public string registerName
    {
        get{ return _registerName; }
        set{ _registerName = value; }
    }  

    [SuperTriggerProperty(placeholderTextPropertyName,placeholderTextPropertyDesc)]
    public string placeholderText
    {
        get{ return _placeholderText;}
        set
        {
            _placeholderText = value;
            placeholder.text = _placeholderText;
        }
    }    

    [SuperTriggerProperty(FontPropertyName,FontPropertyName)]
    public Font font
    {
        // The setters apply font, size and alignment to both the typed text and the placeholder,
        // so the two stay alike. fontColor below changes only the typed text.
        get{ return inputField.textComponent.font;}
        set
        {
            inputField.textComponent.font = value;
            placeholder.font = value;
        }
    }    

    [SuperTriggerProperty(FontSizePropertyName,FontSizePropertyDesc)]
    public int fontSize
    {
        get{ return inputField.textComponent.fontSize;}
        set
        {
            // _fontSize is stored, but the getter reads the text component's current size.
            _fontSize = value;
            inputField.textComponent.fontSize = value;
            placeholder.fontSize = value;
        }
    }

    [SuperTriggerProperty(FontColorPropertyName,FontColorPropertyDesc)]
    public Color fontColor
    {
        get{ return inputField.textComponent.color;}
        set{ inputField.textComponent.color = value; }
    }

    [SuperTriggerProperty(anchorPropertyName,anchorPropertyDesc)]
    public TextAnchor Anchor
    {
        // Returns the stored _anchor, not the alignment read back from the text component.
        get{ return _anchor;}
        set
        {
            _anchor = value;
            inputField.textComponent.alignment = _anchor;            
            placeholder.alignment = _anchor;
        }
    }

    [SuperTriggerProperty(loadFromRegisterPropertyName,loadFromRegisterPropertyDesc)]
    public bool loadFromRegister
    {
        get{ return _loadFromRegister;}
        set{ _loadFromRegister = value; }
    }

    [SuperTriggerProperty(backgroundImagePropertyName,backgroundImagePropertyDesc)]
    public Sprite backgroundImage
    {
        get{ return background.sprite;}
        set{ background.sprite = value; }
    }

    [SuperTriggerProperty(evaluatePropertyName,evaluatePropertyDesc)]
    public bool evaluate
    {
        get{ return _evaluate;}
        set{ _evaluate = value; }
    }

    [SuperTriggerProperty(resetRegisterOnStartName,resetRegisterOnStartDesc)]
    public bool resetRegisterOnStart
    {
        get{ return _resetRegisterOnStart;}
        set{ _resetRegisterOnStart = value; }
    }

    [SuperTriggerAction(setTextActionName, setTextActionDesc, setTextActionParam0)]
    public void SetText(string text)
    {
        // If the text is equal, both the assignment and the register save are skipped, so repeated
        // calls with the same value write nothing.
        if(text != inputField.text)
        {
            inputField.text = text;

            if(saveOnRegister)
                SaveText();
        }
    }

    [SuperTriggerAction(clearTextActionName, clearTextActionDesc)]
    public void ClearText()
    {
        // Goes through SetText, so clearing also writes an empty string to the register when
        // saveOnRegister is on.
        SetText(string.Empty);
    }

    [SuperTriggerAction(focusActionName, focusActionDesc)]
    public void FocusText(){
        // Selecting the InputField gives it focus through the EventSystem that Start ensures
        // exists.
        inputField.Select();
    }
    
    [SuperTriggerAction(saveActionName, saveActionDesc)]
    public void SaveText()
    {
        // With no register configured, saving does nothing.
        if(string.IsNullOrEmpty(registerName))
            return;

        // RemoveEmptyEntries drops blank parts, so "a,,3" gives {"a","3"} and is treated as a list
        // at index 3. Indices go through float.Parse and are then truncated, so "2.7" gives index
        // 2. A non-numeric index makes float.Parse throw, and the current culture decides the
        // decimal separator.
        string[] arr = registerName.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);            

        if(arr.Length == 1)//Just text
            RegisterManager.SaveRegisterByName(arr[0], inputField.text);
        else if(arr.Length == 2)//List
            RegisterManager.SaveRegisterListByName(arr[0], inputField.text, (int)float.Parse(arr[1]));
        else if(arr.Length >= 3)//Matrix
            RegisterManager.SaveRegisterMatrixByName(arr[0], inputField.text, (int)float.Parse(arr[1]), (int)float.Parse(arr[2]));
    }

    [SuperTriggerAction(loadFromRegisterActionName, loadFromRegisterActionDesc)]
    public void LoadFromRegister()
    {
        // The loadFromRegister flag gates this method even when it is called as the Load Text
        // action, so the action does nothing unless the flag is on.
        if(!loadFromRegister || string.IsNullOrEmpty(registerName))
            return;
                    
        string[] arr = registerName.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);  
        // Starts from the current text, so if no branch runs the field is left as it is. For
        // example, a spec of "," splits into an empty array.
        string val = inputField.text;
        
        if(arr.Length == 1)//Just text
            val = RegisterManager.LoadRegisterByName(arr[0]);                
        else if(arr.Length == 2)//List
            val = RegisterManager.LoadRegisterListByName(arr[0], (int)float.Parse(arr[1]));        
        else if(arr.Length >= 3)//Matrix
            val = RegisterManager.LoadRegisterMatrixByName(arr[0], (int)float.Parse(arr[1]), (int)float.Parse(arr[2]));      
        
        // Assigning only on a difference avoids setting the same text again.
        if(val != inputField.text)
            inputField.text = val;
    }        

    // some overrided functions
    public override string name{
        get{
            return "Input Text";
        }
    }

    public override void UpdateCollider(){
        // Multiplies each axis by the base's colliderScale. For example, scale (1, 0.5) with size
        // 160x30 gives a 160x15 collider.
        col.size = Vector2.Scale(colliderScale,_size);
    }

    public override BoxCollider GetMainCollider(){
        return col;
    }

    public override Vector2 GetMainSize(){
        return _size;
    }

    public override void OnRevert(){
    }

    public override void OnCluster(){
    }

    [SuperTriggerAction(refreshExpressionActionName, refreshExpressionActionDesc)]
    public void RefreshExpression()
    {
        // Works from initialText, not from what the user typed, so a refresh replaces the field's
        // current text. With evaluate off, initialText is evaluated as given if it is itself a
        // valid expression.
        string val = initialText;
        if(evaluate)
            val = "{{" + EvalLangFunction.name + "["+val+"]}}";

        string result;
        // The && short-circuits, so Evaluate runs only after IsValidExpression accepts the string,
        // and result is used only when Evaluate returns true.
        if(ExpressionEvaluator.instance.IsValidExpression(val) && ExpressionEvaluator.instance.Evaluate(val, out result) )
        {
            SetText(result);
        }
        else if(evaluate)
        {
            // A failed evaluation clears the field only when evaluate is on. Otherwise the text is
            // left unchanged.
            SetText(string.Empty);
        }
    }

    public void OnValueChanged()
    {
        // Raises Value Changed through the base RaiseEvent, using the delegate field behind the
        // custom event accessors.
        RaiseEvent(valueChangedInvoker);
    }

    public void OnEndEdit()
    {
        // The save happens before the event is raised, so Ended Editing listeners see the register
        // already updated.
        if(saveOnRegister)
            SaveText();

        RaiseEvent(endEditInvoker);
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled component ignores
        // register changes, and re-enabling does not add a second handler.
        RegisterManager.regChangedEvent += OnRegChanged;

        // A register load takes precedence, and a reset happens only when loading is off. The
        // reset writes the field's current text, which on the first enable is initialText from
        // Awake. It also runs on each later enable, not only the first.
        if(_loadFromRegister)
            LoadFromRegister();
        else if(resetRegisterOnStart)
            SaveText();
    }

    void OnDisable()
    {
        RegisterManager.regChangedEvent -= OnRegChanged;
    }

    void OnRegChanged(object sender, System.EventArgs e)
    {
        // The load is still gated by loadFromRegister. With evaluate on, RefreshExpression then
        // replaces the field text with the freshly computed initialText expression, so the
        // evaluated result wins over any loaded value.
        LoadFromRegister();
        if(evaluate)
            RefreshExpression();
    }

    protected override void Awake ()
    {
        base.Awake ();
        // Awake runs before OnEnable, so a register load in OnEnable can overwrite this initial
        // text.
        inputField.text = initialText;
    }

    protected override void Start ()
    {
        base.Start();
        // An InputField receives pointer and keyboard input only through an EventSystem, so one
        // with standalone and touch input modules is created if the scene has none.
        if( GameObject.FindObjectOfType<EventSystem>() == null)
        {
            //no event system found, add it;
            GameObject es = new GameObject("EventSystem", typeof(EventSystem));
            es.AddComponent<StandaloneInputModule>();
            es.AddComponent<TouchInputModule>();
        }

        if(evaluate)
        {
            // Any exception from evaluation is caught and the field is cleared, so a bad
            // expression does not stop Start.
            try
            {
                RefreshExpression();
            }
            catch(Exception)
            {
                SetText(string.Empty);
            }
        }
    }

    protected override void HideColliders_Child()
    {
        // Touch is enabled only when the hierarchy allows it and evaluate is off, so an evaluated
        // field works as a read-only display. The collider, interaction, image raycasts and the
        // canvas GraphicRaycaster are all switched together, and canvasRect must carry a
        // GraphicRaycaster.
        col.enabled = touchableInHierarchy && !evaluate;
        inputField.interactable = touchableInHierarchy && !evaluate;
        inputField.image.raycastTarget = touchableInHierarchy && !evaluate;
        canvasRect.GetComponent<GraphicRaycaster>().enabled = touchableInHierarchy && !evaluate;
    }        

    protected override void HideMeshes ()
    {
        inputField.enabled = visibleInHierarchy;
        inputField.textComponent.enabled = visibleInHierarchy;
        // The placeholder shows only when the hierarchy is visible and the displayed text is
        // empty. Otherwise it would overlap typed text.
        placeholder.enabled = visibleInHierarchy && string.IsNullOrEmpty(inputField.textComponent.text);
        inputField.image.enabled = visibleInHierarchy;

        // In edit mode the image keeps its RGB values and its alpha is set to 1.
        if(Application.isEditor && !Application.isPlaying)
            inputField.image.color = new Color(inputField.image.color.r,inputField.image.color.g, inputField.image.color.b, 1);
    }

    public override void Reset ()
    {
        base.Reset ();
        // After the base reset, the image's alpha is set to fully opaque with its RGB kept.
        inputField.image.color = new Color(inputField.image.color.r, inputField.image.color.g, inputField.image.color.b, 1);
    }
}

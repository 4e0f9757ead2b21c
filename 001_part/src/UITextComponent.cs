/*
 * Wraps a Unity UI Text, the RectTransform that sizes it and a BoxCollider as one component whose
 * settings are exposed through SuperTrigger properties, actions and an event. Most setters store
 * the value in a serialized backing field and then push it onto the Text, so the field holds the
 * value across serialization while the Text shows it. Width and height also resize the
 * RectTransform and the collider. When loading from a register is switched on, OnEnable reads the
 * text from RegisterManager and subscribes to its change event, and OnDisable unsubscribes, so
 * every register change reloads the text. The Core overrides report size and collider and switch
 * collider, raycasting and rendering from the hierarchy flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Text component for the RIBook
/// </summary>
public class UITextComponent : BaseComponent
{
    /// <summary>
    /// Its sizeDelta is what the width and height getters read and what their setters overwrite
    /// from _size.
    /// </summary>
    public RectTransform canvasRect;
    /// <summary>
    /// Every setter and action writes to this Text without a null check, so it must be assigned
    /// before any property is set.
    /// </summary>
    public Text text;
    /// <summary>
    /// Resized by UpdateCollider, returned by GetMainCollider and enabled or disabled by
    /// HideColliders_Child.
    /// </summary>
    public BoxCollider col;

    /// <summary>
    /// These hidden backing fields are serialized with the component; changing them through their
    /// properties keeps the Text in step, while writing the fields directly does not.
    /// </summary>
    [SerializeField][HideInInspector]
    private int _fontSize = 14;
    [SerializeField][HideInInspector]
    private int _lineSpacing = 1;
    [SerializeField][HideInInspector]
    private int _maxSize = 40;
    [SerializeField][HideInInspector]
    private int _minSize = 10;
    [SerializeField][HideInInspector]
    private bool _bestFit;
    [SerializeField][HideInInspector]
    private bool _richText = true;
    /// <summary>
    /// Read directly in OnEnable and OnDisable to decide whether to subscribe to or unsubscribe
    /// from register changes.
    /// </summary>
    [SerializeField][HideInInspector]
    private bool _loadFromRegister = false;
    /// <summary>
    /// Parsed by LoadFromRegister as a comma separated list: a register name, optionally followed
    /// by one or two numeric indices.
    /// </summary>
    [SerializeField][HideInInspector]
    private string _registerName;

    [SerializeField][HideInInspector]
    private TextAnchor _anchor;
    [SerializeField][HideInInspector]
    private FontStyle _fontStyle;
    [SerializeField][HideInInspector]
    private string _text = "New Text";
    [SerializeField][HideInInspector]
    private Material _material;
    [SerializeField][HideInInspector]
    private Color _color;

    /// <summary>
    /// Authored size of the text area, 160 by 30 by default; width and height each change one axis,
    /// then both axes are applied to the RectTransform, and UpdateCollider and GetMainSize read it.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Vector2 _size = new Vector2(160f, 30f);

    #region SuperTypes
    /// <summary>
    /// These constants pair a display name with a description for each SuperTrigger attribute
    /// below.
    /// </summary>
    const string widthPropertyName = "Width";
    const string widthPropertyDesc = "Sets the width of the text area";

    const string heightPropertyName = "Height";
    const string heightPropertyDesc = "Sets the height of the text area";

    const string registerNamePropertyName = "Register Name";
    const string registerNamePropertyDesc = "The name of the register in which to save the text";

    const string loadFromRegisterPropertyName = "Load From Register";
    const string loadFromRegisterPropertyDesc = "Sets whether or not the text will be loaded from a register when it's enabled";

    const string textPropertyName = "Text";
    const string textPropertyDesc = "The string that composes the text";

    const string fontPropertyName = "Font";
    const string fontPropertyDesc = "The font of the text";

    const string fontSizePropertyName = "Font Size";
    const string fontSizePropertyDesc = "The size of the font";

    const string lineSpacingPropertyName = "Line Spacing";
    const string lineSpacingPropertyDesc = "How many empty lines in between the text lines";

    const string maxSizePropertyName = "Max size (Best fit)";
    const string maxSizePropertyDesc = "The max size a text can have when best fit is on";

    const string minSizePropertyName = "Min size (Best fit)";
    const string minSizePropertyDesc = "The min size a text can have when best fit is on";

    const string bestFitPropertyName = "Best fit";
    const string bestFitPropertyDesc = "When on, the font will be resized to fit best inside the text area";

    const string richTextPropertyName = "Rich text";
    const string richTextPropertyDesc = "Whether or not the text accepts rich text";

    const string anchorPropertyName = "Alignment";
    const string anchorPropertyDesc = "The alignment of the text";

    const string materialPropertyName = "Material";
    const string materialPropertyDesc = "Optional: a material to be used on the font";

    const string colorPropertyName = "Color";
    const string colorPropertyDesc = "The color of the text";

    const string fontStylePropertyName = "Font Style";
    const string fontStylePropertyDesc = "Regular, bold, italic or bold and italic";

    const string horizontalOverflowPropertyName = "Horizontal Overflow";
    const string horizontalOverflowPropertyDesc = "Whether the text will be wrapped or truncated horizontally";

    const string verticalOverflowPropertyName = "Vertical Overflow";
    const string verticalOverflowPropertyDesc = "Whether the text will be truncated vertically or will allow overflow";

    const string setTextActionName = "Set Text";
    const string setTextActionDesc = "Sets the text";
    const string setTextActionParam0 = "New Text";

    const string clearTextActionName = "Clear Text";
    const string clearTextActionDesc = "Clears the text";

    const string setColorActionName = "Set Color";
    const string setColorActionDesc = "Sets the colorj";
    const string setColorActionParam0 = "New Text";

    const string loadFromRegisterActionName = "Load Text";
    const string loadFromRegisterActionDesc = "Loads the text from the register set in editor";

    const string textChangedEventName = "Text Changed";
    const string textChangedEventDesc = "Event called when text changes";

    [SuperTriggerProperty(loadFromRegisterPropertyName, loadFromRegisterPropertyDesc)]
    public bool loadFromRegister {
        get {
            return _loadFromRegister;
        }
        set {
            _loadFromRegister = value;
        }
    }

    /// <summary>
    /// The getter reads the RectTransform rather than _size, so the two can differ if something
    /// else resizes the rect. Setting 200 with _size (160, 30) gives _size (200, 30), which becomes
    /// the sizeDelta, and the collider follows.
    /// </summary>
    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width {
        get {
            return canvasRect.sizeDelta.x;
        }
        set {
            _size.x = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }


    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height {
        get {
            return canvasRect.sizeDelta.y;
        }
        set {
            _size.y = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    /// <summary>
    /// Unlike SetText, this setter raises no textChanged event.
    /// </summary>
    [SuperTriggerProperty(textPropertyName, textPropertyDesc)]
    public string Text {
        get {
            return _text;
        }
        set {
            _text = value;
            text.text = _text;
        }
    }

    /// <summary>
    /// Font has no backing field; the value lives only on the Text.
    /// </summary>
    [SuperTriggerProperty(fontPropertyName, fontPropertyDesc)]
    public Font font {
        get {
            return text.font;
        }
        set {
            text.font = value;
        }
    }

    [SuperTriggerProperty(fontSizePropertyName, fontSizePropertyDesc)]
    public int FontSize {
        get {
            return _fontSize;
        }
        set {
            _fontSize = value;
            text.fontSize = value;
        }
    }

    [SuperTriggerProperty(lineSpacingPropertyName, lineSpacingPropertyDesc)]
    public int LineSpacing {
        get {
            return _lineSpacing;
        }
        set {
            _lineSpacing = value;
            text.lineSpacing = value;
        }
    }
    [SuperTriggerProperty(maxSizePropertyName, maxSizePropertyDesc)]
    public int MaxSize {
        get {
            return _maxSize;
        }
        set {
            _maxSize = value;
            text.resizeTextMaxSize = value;
        }
    }
    [SuperTriggerProperty(minSizePropertyName, minSizePropertyDesc)]
    public int MinSize {
        get {
            return _minSize;
        }
        set {
            _minSize = value;
            text.resizeTextMinSize = value;
        }
    }

    [SuperTriggerProperty(bestFitPropertyName, bestFitPropertyDesc)]
    public bool BestFit {
        get {
            return _bestFit;
        }
        set {
            _bestFit = value;
            text.resizeTextForBestFit = value;
        }
    }
    [SuperTriggerProperty(richTextPropertyName, richTextPropertyDesc)]
    public bool RichText {
        get {
            return _richText;
        }
        set {
            _richText = value;
            text.supportRichText = value;
        }
    }

    [SuperTriggerProperty(anchorPropertyName, anchorPropertyDesc)]
    public TextAnchor Anchor {
        get {
            return _anchor;
        }
        set {
            _anchor = value;
            text.alignment = _anchor;
        }
    }
    [SuperTriggerProperty(fontStylePropertyName, fontStylePropertyDesc)]
    public FontStyle FontStyle {
        get {
            return _fontStyle;
        }
        set {
            _fontStyle = value;
            text.fontStyle = _fontStyle;
        }
    }

    [SuperTriggerProperty(materialPropertyName, materialPropertyDesc)]
    public Material Material {
        get {
            return _material;
        }
        set {
            _material = value;
            text.material = _material;
        }
    }

    [SuperTriggerProperty(colorPropertyName, colorPropertyDesc)]
    public Color Color {
        get {
            return _color;
        }
        set {
            _color = value;
            text.color = _color;
        }
    }

    /// <summary>
    /// Both overflow modes are stored only on the Text, like the font.
    /// </summary>
    [SuperTriggerProperty(horizontalOverflowPropertyName, horizontalOverflowPropertyDesc)]
    public HorizontalWrapMode horizontalOverflow {
        get {
            return text.horizontalOverflow;
        }
        set {
            text.horizontalOverflow = value;
        }
    }
    [SuperTriggerProperty(verticalOverflowPropertyName, verticalOverflowPropertyDesc)]
    public VerticalWrapMode verticalOverflow {
        get {
            return text.verticalOverflow;
        }
        set {
            text.verticalOverflow = value;
        }
    }

    [SuperTriggerProperty(registerNamePropertyName, registerNamePropertyDesc)]
    public string registerName {
        get {
            return _registerName;
        }
        set {
            _registerName = value;
        }
    }

    /// <summary>
    /// The event is raised after the Text is updated, so handlers see the new value.
    /// </summary>
    [SuperTriggerAction(setTextActionName, setTextActionDesc, setTextActionParam0)]
    public void SetText(string newText) {
        _text = newText;
        text.text = _text;
        RaiseEvent(textChangedInvoker);
    }

    /// <summary>
    /// Clears both the field and the display, but raises no textChanged event.
    /// </summary>
    [SuperTriggerAction(clearTextActionName, clearTextActionDesc)]
    public void ClearText() {
        _text = string.Empty;
        text.text = _text;

    }

    /// <summary>
    /// Only the Text's color changes; _color keeps its earlier value, so the Color getter does not
    /// reflect this call.
    /// </summary>
    [SuperTriggerAction(setColorActionName, setColorActionDesc, setColorActionParam0)]
    public void SetColor(Color newColor) {
        text.color = newColor;

    }
    /// <summary>
    /// The explicit add and remove store handlers in this private delegate, which SetText passes to
    /// RaiseEvent.
    /// </summary>
    private EventHandler<EventArgs> textChangedInvoker;
    [SuperTriggerEvent(textChangedEventName, textChangedEventDesc)]
    public event EventHandler<EventArgs> textChangedEvent {
        add {
            textChangedInvoker += value;
        }
        remove {
            textChangedInvoker -= value;
        }
    }

    [SuperTriggerAction(loadFromRegisterActionName, loadFromRegisterActionDesc)]
    public void LoadFromRegister() {
        // Nothing is loaded when loading is off or no register name is set.
        if (!loadFromRegister || string.IsNullOrEmpty(registerName)) {
            return;
        }
        // Empty entries are dropped, so "scores,,2" splits like "scores,2" into two parts and
        // calls LoadRegisterListByName("scores", 2). Indices go through float.Parse and are then
        // cast, which truncates: "grid,1.7,3" calls LoadRegisterMatrixByName("grid", 1, 3). Parts
        // after the third are ignored, and a non-numeric index makes float.Parse throw.
        string[] parameters = registerName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Starts from the text on display, so a name such as "," that splits into zero parts
        // leaves the text unchanged.
        string fileContent = text.text;
        if (parameters.Length == 1) {
            fileContent = RegisterManager.LoadRegisterByName(parameters[0]);
        } else if (parameters.Length == 2) {
            fileContent = RegisterManager.LoadRegisterListByName(parameters[0], (int)float.Parse(parameters[1]));
        } else if (parameters.Length >= 3) {
            fileContent = RegisterManager.LoadRegisterMatrixByName(parameters[0], (int)float.Parse(parameters[1]), (int)float.Parse(parameters[2]));
        }
        // The Text is written only when the loaded value differs from _text, and no textChanged
        // event is raised on this path.
        if (fileContent != _text) {
            _text = fileContent;
            text.text = fileContent;
        }
    }

    /// <summary>
    /// The first load happens here, then the component subscribes so later register changes trigger
    /// further loads.
    /// </summary>
    private void OnEnable() {
        if (_loadFromRegister) {
            LoadFromRegister();
            RegisterManager.regChangedEvent += OnRegChanged;
        }
    }

    private void OnDisable() {
        if (_loadFromRegister) {
            RegisterManager.regChangedEvent -= OnRegChanged;
        }
    }

    /// <summary>
    /// Sender and arguments are ignored; any register change reloads the whole text.
    /// </summary>
    private void OnRegChanged(object sender, EventArgs e) {
        LoadFromRegister();
    }


    #endregion
    #region Core

    /// <summary>
    /// Gets the name of the component.
    /// </summary>
    /// <value>name</value>
    public override string name {
        // Returns a fixed string whatever the GameObject is called.
        get {
            return "UIText";
        }
    }

    /// <summary>
    /// Sets the collider size to match the text area, so that it can be interacted with.
    /// </summary>
    public override void UpdateCollider() {
        //collider size has to be on local space, so we multiply the size by scale (as it's localscale)
        col.size = Vector2.Scale(colliderScale, _size);
    }

    /// <summary>
    /// Gets the main collider of the component, which is equal to the area of the text
    /// </summary>
    /// <returns>The main collider</returns>
    public override BoxCollider GetMainCollider() {
        // The same collider that UpdateCollider resizes.
        return col;
    }

    /// <summary>
    /// Gets the main area of the component, which is equal to the text area
    /// </summary>
    /// <returns>The current size of the text area</returns>
    public override Vector2 GetMainSize() {
        // Returns the stored _size rather than the RectTransform's current sizeDelta.
        return _size;
    }

    /// <summary>
    /// Method called when revert action is performed (when the user cancel the changes in a component).
    /// </summary>

    public override void OnRevert() {

    }

    /// <summary>
    /// Method called when cluster action is performed.
    /// </summary>
    public override void OnCluster() {

    }

    /// <summary>
    /// Sets the collider enabled or disabled
    /// </summary>
    protected override void HideColliders_Child() {
        // The collider and the Text's raycast target both follow touchableInHierarchy, so physics
        // hits and UI raycasts are turned off together.
        col.enabled = touchableInHierarchy;
        text.raycastTarget = touchableInHierarchy;
    }

    /// <summary>
    /// Hides the text by disabling the Text component only; the collider is handled separately by
    /// HideColliders_Child.
    /// </summary>
    protected override void HideMeshes() {
        text.enabled = visibleInHierarchy;
    }

    #endregion
}

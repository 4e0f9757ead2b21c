/*
 * Implements an on/off switch widget on top of BaseComponent, with size, colours, sprites, label
 * text, mode and state exposed through SuperTrigger properties, actions and events. Pointer
 * handlers record whether the pointer is pressed (pointerDown) and whether it is over the switch
 * (pointerAt), and then call TurnOn or TurnOff according to switchMode. TurnOn and TurnOff act
 * only while the Button is interactable; they update isOn, the image sprite and the label, and
 * raise the matching event. OnCluster attaches a UISwitchGroupingManager from the first group, and
 * TurnOn calls it during play so the other switches are turned off. _size is the stored size, and
 * the RectTransform and the BoxCollider are both set from it.
 */
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// This component creates a switch that can be turned on and off.
/// </summary>
public class UISwitchComponent : BaseComponent
{
    /// <summary>
    /// Each name and description pair feeds a SuperTrigger attribute below; action and event names
    /// also serve as keys in actionsList and eventsList.
    /// </summary>
    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the image";

    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the image";

    private const string switchModePropertyName = "Switch Mode";
    private const string switchModePropertyDesc = "Mode1, Mode2, Mode3";

    private const string offTextPropertyName = "Off Text";
    private const string offTextPropertyDesc = "The text when the switch is off";

    private const string onTextPropertyName = "On Text";
    private const string onTextPropertyDesc = "The text when the switch is on";

    private const string normalColorPropertyName = "Normal Color";
    private const string normalColorPropertyDesc = "Sets the color that will tint the switch";

    private const string highlightedColorPropertyName = "Highlighted Color";
    private const string highlightedColorPropertyDesc = "Sets the color that will tint the button when the switch is highlighted";

    private const string pressedColorPropertyName = "Pressed Color";
    private const string pressedColorPropertyDesc = "Sets the color that will tint the button when the switch is pressed";

    private const string disabledColorPropertyName = "Disabled Color";
    private const string disabledColorPropertyDesc = "Sets the color that will tint the button when the switch is disabled";

    private const string transitionModePropertyName = "Transition Mode";
    private const string transitionModePropertyDesc = "None, Color Tint, or Sprite Swap";

    private const string buttonModePropertyName = "Switch Mode";
    private const string buttonModePropertyDesc = "Sets the mode of the switch";

    private const string fontPropertyName = "Font";
    private const string fontPropertyDesc = "The font of the text";
    private const string fontSizePropertyName = "Font Size";
    private const string fontSizePropertyDesc = "The size of the font";
    private const string colorPropertyName = "Color";
    private const string colorPropertyDesc = "The color of the text";
    private const string fontStylePropertyName = "Font Style";
    private const string fontStylePropertyDesc = "Regular, bold, italic or bold and italic";
    private const string anchorPropertyName = "Alignment";
    private const string anchorPropertyDesc = "The alignment of the text";

    private const string isOnPropertyName = "Is On";
    private const string isOnPropertyDesc = "If the switch is on or off";

    private const string onSpritePropertyName = "On State Sprite";
    private const string onSpritePropertyDesc = "The sprite used when the switch is on";

    private const string offSpritePropertyName = "Off State Sprite";
    private const string offSpritePropertyDesc = "The sprite used when the switch is off";

    private const string useCustomDisabledSpritePropertyName = "Use Custom Disabled Sprite";
    private const string useCustomDisabledSpritePropertyDesc = "Whether the switch has a custom disabled sprite or not";

    private const string disabledSpritePropertyName = "Disabled Sprite";
    private const string disabledSpritePropertyDesc = "The sprite used when the switch is disabled";

    private const string invisibleTouchPropertyName = "Touchable When Invisible";
    private const string invisibleTouchPropertyDesc = "Whether the button will be clickable even when invisible";

    private const string enableActionName = "Enable";
    private const string enableActionDesc = "Enables the switch";

    private const string disableActionName = "Disable";
    private const string disableActionDesc = "Disables the switch";

    private const string turnOnActionName = "Turn On";
    private const string turnOnActionDesc = "Turn the switch on";

    private const string turnOffActionName = "Turn Off";
    private const string turnOffActionDesc = "Turn the switch off";

    private const string doClickActionName = "Do Click";
    private const string doClickActionDesc = "Simulates a click on the button";

    private const string turnedOnEventName = "Turned On";
    private const string turnedOnEventDesc = "Event called when the switch is turned on";

    private const string turnedOffEventName = "Turned Off";
    private const string turnedOffEventDesc = "Event called when the switch is turned off";

    public RectTransform canvasRect;
    public Button button;
    public Image image;
    public Text text;
    public BoxCollider col;
    /// <summary>
    /// Fallback for onSprite and disabledSprite: either getter copies it into its backing field
    /// when that field is null, so the fallback stays in place after the first read.
    /// </summary>
    public Sprite defaultSprite;
    /// <summary>
    /// Set by OnCluster; TurnOn uses it only when it is non-null.
    /// </summary>
    public UISwitchGroupingManager groupManager;

    [SuperTriggerProperty(invisibleTouchPropertyName, invisibleTouchPropertyDesc)]
    public bool invisibleTouch { get { return touchableWhenInvisible; } set { touchableWhenInvisible = value; } }

    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        // Reads the live RectTransform rather than _size, so a resize made elsewhere is reported
        // here.
        get
        {
            return canvasRect.sizeDelta.x;
        }
        // Writes the whole _size back, so setting width also reapplies the stored height. For
        // example, with _size (160,30), width = 200 gives sizeDelta (200,30), and the collider is
        // then rescaled from (200,30).
        set
        {
            _size.x = value;

            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height
    {
        get
        {
            return canvasRect.sizeDelta.y;
        }
        set
        {
            // Same pattern as width: only y changes in _size, but the full vector is pushed to the
            // RectTransform and the collider.
            _size.y = value;

            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    /// <summary>
    /// The null check uses Unity's overloaded equality, so a destroyed sprite also falls back to
    /// defaultSprite.
    /// </summary>
    [SuperTriggerProperty(onSpritePropertyName, onSpritePropertyDesc)]
    public Sprite onSprite { get { if (_onSprite == null) { _onSprite = defaultSprite; } return _onSprite; } set { _onSprite = value; } }

    /// <summary>
    /// The setter also puts the sprite on the image at once, whatever the value of isOn; unlike
    /// onSprite, the getter has no fallback.
    /// </summary>
    [SuperTriggerProperty(offSpritePropertyName, offSpritePropertyDesc)]
    public Sprite offSprite { get { return _offSprite; } set { _offSprite = value; image.sprite = value; } }

    /// <summary>
    /// Setting onText does not refresh the label; the new text appears on the next TurnOn or
    /// HideMeshes.
    /// </summary>
    [SuperTriggerProperty(onTextPropertyName, onTextPropertyDesc)]
    public string onText { get { return _onText; } set { _onText = value; } }

    /// <summary>
    /// When visible, the setter writes the off text to the label whatever the value of isOn.
    /// </summary>
    [SuperTriggerProperty(offTextPropertyName, offTextPropertyDesc)]
    public string offText { get { return _offText; } set { _offText = value; if (visibleInHierarchy) { text.text = _offText; } } }

    [SuperTriggerProperty(normalColorPropertyName, normalColorPropertyDesc)]
    public Color buttonNormalColor
    {
        // Returns the cached _normal, so a colour changed directly on button.colors is not
        // reflected here.
        get { return _normal; }
        set
        {
            // Button.colors is a ColorBlock struct, so it is copied, edited and assigned back;
            // editing a field of the returned copy would not reach the Button.
            var temp = button.colors;
            temp.normalColor = value;
            button.colors = temp;
            _normal = temp.normalColor;
        }
    }

    [SuperTriggerProperty(highlightedColorPropertyName, highlightedColorPropertyDesc)]
    public Color buttonHighlightedColor
    {
        get { return _highlighted; }
        set
        {
            var temp = button.colors;
            temp.highlightedColor = value;
            button.colors = temp;
            _highlighted = temp.highlightedColor;
        }
    }

    [SuperTriggerProperty(pressedColorPropertyName, pressedColorPropertyDesc)]
    public Color buttonPressedColor
    {
        get { return _pressed; }
        set
        {
            var temp = button.colors;
            temp.pressedColor = value;
            button.colors = temp;
            _pressed = temp.pressedColor;
        }
    }

    [SuperTriggerProperty(disabledColorPropertyName, disabledColorPropertyDesc)]
    public Color buttonDisabledColor
    {
        // Unlike the other three colour getters, this one reads the Button directly instead of the
        // cached _disabledColor.
        get { return button.colors.disabledColor; }
        set
        {
            var temp = button.colors;
            temp.disabledColor = value;
            button.colors = temp;
            _disabledColor = temp.disabledColor;
        }
    }

    /// <summary>
    /// Serialized source of truth for size; width, height, UpdateCollider and GetMainSize all use
    /// it.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Vector2 _size = new Vector2(160f, 30f);
    [HideInInspector]
    [SerializeField]
    private string _offText = "Off";
    [HideInInspector]
    [SerializeField]
    private string _onText = "On";

    /// <summary>
    /// 1 corresponds to ColorTint in the transition setter.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private int _transitionMode = 1;
    [SuperTriggerProperty(transitionModePropertyName, transitionModePropertyDesc)]
    public int transition
    {
        get
        {
            return _transitionMode;
        }
        set
        {
            _transitionMode = value;
            // Only 0 and 1 change the Button; any other value is stored but leaves
            // button.transition as it was.
            switch (_transitionMode)
            {
                case 0:
                    button.transition = Selectable.Transition.None;
                    break;
                case 1:
                    button.transition = Selectable.Transition.ColorTint;
                    break;
            }
        }
    }

    /// <summary>
    /// Cached colours returned by the colour getters; they default to opaque white until a setter
    /// runs.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Color _highlighted = new Color(1f, 1f, 1f, 1f);
    [SerializeField]
    [HideInInspector]
    private Color _pressed = new Color(1f, 1f, 1f, 1f);
    [SerializeField]
    [HideInInspector]
    private Color _normal = new Color(1f, 1f, 1f, 1f);
    [HideInInspector]
    [SerializeField]
    private Color _disabledColor = new Color(1f, 1f, 1f, 1f);

    #region text properties

    /// <summary>
    /// These text properties pass straight through to the Text component and have no backing fields
    /// here.
    /// </summary>
    [SuperTriggerProperty(fontPropertyName, fontPropertyDesc)]
    public UnityEngine.Font font { get { return text.font; } set { text.font = value; } }
    [SuperTriggerProperty(fontStylePropertyName, fontStylePropertyDesc)]
    public FontStyle FontStyle { get { return text.fontStyle; } set { text.fontStyle = value; } }
    [SuperTriggerProperty(fontSizePropertyName, fontSizePropertyDesc)]
    public int FontSize { get { return text.fontSize; } set { text.fontSize = value; } }
    [SuperTriggerProperty(colorPropertyName, colorPropertyDesc)]
    public Color Color { get { return text.color; } set { text.color = value; } }
    [SuperTriggerProperty(anchorPropertyName, anchorPropertyDesc)]
    public TextAnchor Anchor { get { return text.alignment; } set { text.alignment = value; } }

    #endregion

    [SerializeField]
    [HideInInspector]
    private bool _isOn = false;
    /// <summary>
    /// The setter only changes the flag; the sprite and label follow only through TurnOn, TurnOff,
    /// EnableButton or HideMeshes.
    /// </summary>
    [SuperTriggerProperty(isOnPropertyName, isOnPropertyDesc)]
    public bool isOn { get { return _isOn; } set { _isOn = value; } }

    [SerializeField]
    [HideInInspector]
    private SwitchMode _switchMode = SwitchMode.Mode1;
    /// <summary>
    /// Read by the four pointer handlers. Mode1 is on only while pressed. Mode2 is on while pressed
    /// with the pointer over the switch. Mode3 toggles on release over the switch.
    /// </summary>
    [SuperTriggerProperty(switchModePropertyName, switchModePropertyDesc)]
    public SwitchMode switchMode { get { return _switchMode; } set { _switchMode = value; } }

    [SerializeField]
    [HideInInspector]
    private Sprite _onSprite;
    [SerializeField]
    [HideInInspector]
    private Sprite _offSprite;
    [SerializeField]
    [HideInInspector]
    private bool _useCustomDisabledSprite;
    [SerializeField]
    [HideInInspector]
    private Sprite _disabledSprite;

    [SuperTriggerProperty(useCustomDisabledSpritePropertyName, useCustomDisabledSpritePropertyDesc)]
    public bool useCustomDisabledSprite { get { return _useCustomDisabledSprite; } set { _useCustomDisabledSprite = value; } }
    /// <summary>
    /// Used only when useCustomDisabledSprite is true; it falls back to defaultSprite in the same
    /// way as onSprite.
    /// </summary>
    [SuperTriggerProperty(disabledSpritePropertyName, disabledSpritePropertyDesc)]
    public Sprite disabledSprite { get { if (_disabledSprite == null) { _disabledSprite = defaultSprite; } return _disabledSprite; } set { _disabledSprite = value; } }

    /// <summary>
    /// Disables the button so that it will no longer respond to mouse clicks.
    /// </summary>
    [SuperTriggerAction(disableActionName, disableActionDesc)]
    public void DisableButton()
    {
        // Without a custom sprite the image keeps its current sprite, and only the Button's
        // disabled tint marks the state.
        if (useCustomDisabledSprite)
        {
            image.sprite = disabledSprite;
        }
        // Once this is false, TurnOn and TurnOff return without changing state or raising events.
        button.interactable = false;
    }

    /// <summary>
    /// Enables the button so that it will now respond to clicks again.
    /// </summary>
    [SuperTriggerAction(enableActionName, enableActionDesc)]
    public void EnableButton()
    {
        // Restores the sprite for the current state, replacing any disabled sprite that
        // DisableButton put in place.
        if (isOn)
        {
            image.sprite = onSprite;
        }
        else
        {
            image.sprite = offSprite;
        }

        button.interactable = true;
    }

    [SuperTriggerAction(turnOnActionName, turnOnActionDesc)]
    public void TurnOn()
    {
        // The guard does not check isOn, so calling TurnOn on a switch that is already on raises
        // the events again.
        if (button.interactable)
        {
            isOn = true;
            image.sprite = onSprite;
            if (visibleInHierarchy)
            {
                text.text = onText;
            }

            // The event is raised twice: once with the delegate that turnedOnEvent subscribers are
            // added to, and once by event name.
            RaiseEvent(turnedOnInvoker);
            RaiseEvent(turnedOnEventName);

            // Grouping runs only for managed switches with a manager, and only in play mode, so
            // other switches in the group are not changed in the editor.
            if (isManagedProperty && groupManager != null && Application.isPlaying)
            {
                groupManager.TurnOthersOff(this);
            }
        }
    }

    [SuperTriggerAction(turnOffActionName, turnOffActionDesc)]
    public void TurnOff()
    {
        // if the switch is interactable then turn it off
        if (button.interactable)
        {
            // TurnOff makes no group call; only TurnOn coordinates with the other switches.
            isOn = false;
            image.sprite = offSprite;
            if (visibleInHierarchy)
            {
                text.text = offText;
            }

            RaiseEvent(turnedOffInvoker);
            RaiseEvent(turnedOffEventName);
        }
    }

    /// <summary>
    /// Runs down and then up at once. In Mode1 the switch turns on and then off, raising both
    /// events. In Mode2 and Mode3 the result depends on pointerAt: with the pointer away, Mode3
    /// does nothing and Mode2 stays on.
    /// </summary>
    [SuperTriggerAction(doClickActionName, doClickActionDesc)]
    public void DoClick()
    {
        // simulate mouse down flags

        OnMouseDownSwitch();

        // simulate mouse up flags
        OnMouseUpSwitch();
    }


    /// <summary>
    /// Turns the switch on when the switch is in mode 1 or mode 2.
    /// </summary>
    public void OnMouseDownSwitch()
    {
        // Set before the mode switch so that OnMouseEnterSwitch and OnMouseExitSwitch can tell
        // that a press is in progress.
        pointerDown = true;
        switch (switchMode)
        {
            case SwitchMode.Mode1:
                TurnOn();
                // While the switch is held in Mode1, the highlight colour is swapped for the
                // pressed colour; OnMouseUpSwitch restores it from the cached highlight.
                var tempColor = button.colors;
                tempColor.highlightedColor = buttonPressedColor;
                button.colors = tempColor;
                break;
            case SwitchMode.Mode2:
                TurnOn();
                break;
            case SwitchMode.Mode3:
                break;
        }
    }

    /// <summary>
    /// Turns the switch off again in mode 1 or mode 2, and toggles it in mode 3.
    /// </summary>
    public void OnMouseUpSwitch()
    {
        // Cleared first, so enter and exit events after release no longer toggle a Mode2 switch.
        pointerDown = false;
        switch (switchMode)
        {
            case SwitchMode.Mode1:
                TurnOff();
                // Puts back the highlight colour that OnMouseDownSwitch replaced, taking it from
                // the _highlighted cache.
                var tempColor = button.colors;
                tempColor.highlightedColor = buttonHighlightedColor;
                button.colors = tempColor;
                break;
            case SwitchMode.Mode2:
                // On a release outside the switch, OnMouseExitSwitch has already turned it off, so
                // only a release over it needs TurnOff here.
                if (pointerAt)
                {
                    TurnOff();
                }
                break;
            case SwitchMode.Mode3:
                // A Mode3 switch toggles only when the release happens over it; a press that is
                // dragged off and then released leaves it unchanged.
                if (pointerAt)
                {
                    if (isOn)
                    {
                        TurnOff();
                    }
                    else
                    {
                        TurnOn();
                    }
                }
                break;
        }
    }

    public void OnMouseEnterSwitch()
    {
        // pointerAt is recorded in every mode because Mode2 and Mode3 read it on release.
        pointerAt = true;

        switch (switchMode)
        {
            case SwitchMode.Mode1:
                break;
            case SwitchMode.Mode2:
                // In Mode2, dragging back onto the switch while still pressed turns it on again.
                if (pointerDown)
                {
                    TurnOn();
                }
                break;
            case SwitchMode.Mode3:
                break;
        }
    }

    public void OnMouseExitSwitch()
    {
        pointerAt = false;

        switch (switchMode)
        {
            case SwitchMode.Mode1:
                break;
            case SwitchMode.Mode2:
                // In Mode2, dragging off while pressed turns the switch off; the release then does
                // nothing further.
                if (pointerDown)
                {
                    TurnOff();
                }
                break;
            case SwitchMode.Mode3:
                break;
        }
    }

    /// <summary>
    /// Transient pointer state shared between the down/up and enter/exit handlers; it is not
    /// serialized and starts false.
    /// </summary>
    private bool pointerAt;
    private bool pointerDown;


    /// <summary>
    /// Called after the widget is instantiated
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // new widgets are always managed on create
        isManagedProperty = true;

        // Runs grouping straight after the managed flag is set, so a new switch picks up its
        // group's manager.
        OnCluster();
    }

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    void Start()
    {
        base.Start();

        // Make sure there is an event system so the ui widgets work
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject eventSystem = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            eventSystem.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            eventSystem.AddComponent<UnityEngine.EventSystems.TouchInputModule>();
        }
    }

    public override string name
    {
        get
        {
            // Always returns this fixed label; there is no setter.
            return "UI Switch";
        }
    }

    public override void UpdateCollider()
    { // Set collider size
        // Vector2.Scale multiplies component by component. For example, colliderScale (1,1) with
        // _size (160,30) gives (160,30); the result is converted to a Vector3 with z equal to 0.
        col.size = Vector2.Scale(colliderScale, _size);
    }

    public override BoxCollider GetMainCollider() { return col; }

    /// <summary>
    /// Returns the stored _size rather than the RectTransform's current sizeDelta.
    /// </summary>
    public override Vector2 GetMainSize() { return _size; }

    public override void OnRevert()
    {
    }
    public override void OnCluster()
    {
        // When grouped, the manager on the first group's GameObject is reused or added, and then
        // refreshed. When not grouped, any previous manager is given this switch through Destroy
        // and the reference is cleared.
        if (isGrouped)
        {
            BaseComponent group = GetFirstGroup();
            if (group != null)
            {
                groupManager = group.gameObject.GetComponent<UISwitchGroupingManager>();
                if (groupManager == null)
                {
                    groupManager = group.gameObject.AddComponent<UISwitchGroupingManager>();
                }
                if (groupManager != null)
                {
                    groupManager.Refresh();
                }
            }
        }
        else
        {
            if (groupManager != null)
            {
                groupManager.Destroy(this);
                groupManager = null;
            }
        }
    }

    protected override void HideColliders_Child()
    {
        // touchableInHierarchy controls three separate hit paths: the physics collider, image
        // raycasts and the canvas GraphicRaycaster. canvasRect must carry a GraphicRaycaster,
        // otherwise GetComponent returns null and this line throws.
        col.enabled = touchableInHierarchy;
        image.raycastTarget = touchableInHierarchy;
        canvasRect.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = touchableInHierarchy;
    }

    protected override void HideMeshes()
    {
        // Hiding clears the label text rather than disabling the Text component; showing it again
        // rebuilds the text from isOn.
        image.enabled = visibleInHierarchy;

        if (!visibleInHierarchy)
        {
            text.text = string.Empty;
        }
        else if (isOn)
        {
            text.text = onText;
        }
        else
        {
            text.text = offText;
        }
    }

    #region component methods

    [SuperTriggerEvent(turnedOnEventName, turnedOnEventDesc)]
    public event EventHandler<EventArgs> turnedOnEvent
    {
        // Custom accessors store subscribers in the private invoker, which TurnOn passes to
        // RaiseEvent.
        add
        {
            turnedOnInvoker += value;
        }
        remove
        {
            turnedOnInvoker -= value;
        }
    }
    private EventHandler<EventArgs> turnedOnInvoker;

    [SuperTriggerEvent(turnedOffEventName, turnedOffEventDesc)]
    public event EventHandler<EventArgs> turnedOffEvent
    {
        // Same pattern as turnedOnEvent; TurnOff raises turnedOffInvoker.
        add
        {
            turnedOffInvoker += value;
        }
        remove
        {
            turnedOffInvoker -= value;
        }
    }
    private EventHandler<EventArgs> turnedOffInvoker;


    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once on first access by copying the base entries. The keys are localized
            // through TextManager, and DoClick is keyed by "Click" rather than by
            // doClickActionName. A key that duplicates a base entry makes the initializer's Add
            // throw.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList)
                {
                    {TextManager.GetText("Click"), DoClick},
                    {TextManager.GetText(turnOnActionName), TurnOn},
                    {TextManager.GetText(turnOffActionName), TurnOff},
                    {TextManager.GetText(enableActionName), EnableButton},
                    {TextManager.GetText(disableActionName), DisableButton},
                };
            }

            return _actionsList;
        }
    }

    public override Dictionary<string, EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            // Built once from the base entries plus both event names with null values. Unlike the
            // action keys, these names are not localized, and a duplicate name throws.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<System.EventArgs>>(base.eventsList)
                {
                    {turnedOnEventName, null},
                    {turnedOffEventName, null},
                };
            }

            return _eventsList;
        }
    }

    #endregion

}

/*
 * Wraps a Unity UI Button in a multi-state component whose state index, count and looping live in
 * a child UIImageComponent, and exposes its settings, actions and events through the SuperTrigger
 * attributes. The button keeps three per-state lists (highlighted sprites, pressed sprites and
 * label texts) that Apply keeps the same length as the image's count, and slot i in each list
 * belongs to state i+1. GoN, Offset and the group reset move the image to a state and then copy
 * that state's label and sprites onto the Text and the Button's SpriteState. Image events reach
 * this class through handlers attached in OnEnable, where a real state change is re-raised and,
 * for grouped buttons, passed to a UIButtonGroupingManager that OnCluster finds or creates.
 * ConfigureImage has to run for the image to be parented, stretched and set as the Button's target
 * graphic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//UI button
public class UIButtonComponent : BaseComponent
{
    /// <summary>
    /// Each Name and Desc pair feeds a SuperTriggerProperty attribute below. The action and event
    /// names are also used as dictionary keys in actionsList and eventsList, and the event names
    /// are passed to RaiseEvent.
    /// </summary>
    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the image";

    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the image";

    private const string indexPropertyName = "Index";
    private const string indexPropertyDesc = "The current image";

    private const string multiImagePropertyName = "Multi Image";
    private const string multiImagePropertyDesc = "Sets whether the image will be a single image or an array of images";

    private const string countPropertyName = "Count";
    private const string countPropertyDesc = "The number of images on the vector";

    private const string loopTypePropertyName = "Loop Type";
    private const string loopTypePropertyDesc = "How the image will loop through the vector";

    private const string startingStatePropertyName = "Starting State";
    private const string startingStatePropertyDesc = "The first image to be shown";

    private const string preserveAspectPropertyName = "Preserve Aspect Ratio";
    private const string preserveAspectPropertyDesc = "Sets whether the image will preserve its aspect ratio";

    private const string normalColorPropertyName = "Normal Color";
    private const string normalColorPropertyDesc = "Sets the color that will tint the button";

    private const string highlightedColorPropertyName = "Highlighted Color";
    private const string highlightedColorPropertyDesc = "Sets the color that will tint the button when the button is highlighted";

    private const string pressedColorPropertyName = "Pressed Color";
    private const string pressedColorPropertyDesc = "Sets the color that will tint the button when the button is pressed";

    private const string disabledColorPropertyName = "Disabled Color";
    private const string disabledColorPropertyDesc = "Sets the color that will tint the button when the button is disabled";

    private const string spriteFormatPropertyName = "Sprite Format";
    private const string spriteFormatPropertyDesc = "Stretch, Preserve Aspect, or Sliced";

    private const string highlightedSpritesPropertyName = "Highlighted Sprites";
    private const string highlightedSpritesPropertyDesc = "The List of images for the highlighted state";

    private const string pressedSpritesPropertyName = "Pressed Sprites";
    private const string pressedSpritesPropertyDesc = "The List of images for the pressed state";

    private const string transitionModePropertyName = "Transition Mode";
    private const string transitionModePropertyDesc = "None, Color Tint, or Sprite Swap";

    private const string buttonModePropertyName = "Button Mode";
    private const string buttonModePropertyDesc = "Image, text, or both";

    private const string textsPropertyName = "Texts";
    private const string textsPropertyDesc = "The list of texts";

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

    private const string normalizedIndexPropertyName = "Normalized Index";
    private const string normalizedIndexPropertyDesc = "The index relative to the total (0 < index <= 1)";

    private const string disabledSpritePropertyName = "Disabled Sprite";
    private const string disabledSpritePropertyDesc = "The sprite used when the button is disabled";

    private const string invisibleTouchPropertyName = "Touchable When Invisible";
    private const string invisibleTouchPropertyDesc = "Whether the button will be clickable even when invisible";

    /// <summary>
    /// These action names are the keys registered in actionsList. Renaming one changes the key that
    /// callers have to look up.
    /// </summary>
    private const string enableActionName = "Enable";
    private const string enableActionDesc = "Enables the button";

    private const string disableActionName = "Disable";
    private const string disableActionDesc = "Disables the button";

    private const string goFirstActionName = "Go First";
    private const string goFirstActionDesc = "Sets the image to its first state";

    private const string goLastActionName = "Go Last";
    private const string goLastActionDesc = "Sets the image to its last state";

    private const string nextActionName = "Next";
    private const string nextActionDesc = "Sets the image to its next state";

    private const string previousActionName = "Previous";
    private const string previousActionDesc = "Sets the image to its previous state";

    private const string goNActionName = "Go To Nth State";
    private const string goNActionDesc = "Sets the image to the Nth state";
    private const string goNActionParam0 = "The state to set";

    private const string offsetActionName = "Offset";
    private const string offsetActionDesc = "Makes the image advance or retreat N states";
    private const string offsetActionParam0 = "The number of states to change on the image: positive to advance, negative to retreat";

    private const string doClickActionName = "Do Click";
    private const string doCLickActionDesc = "Simulates a click on the button";

    /// <summary>
    /// The event names are used both as eventsList keys and as the string argument to RaiseEvent,
    /// so each one has to match in both places.
    /// </summary>
    private const string stateChangedEventName = "State Changed";
    private const string stateChangedEventDesc = "Event called when state of the button changes";

    private const string firstStateEventName = "First State";
    private const string firstStateEventDesc = "Event called when the button reaches its last state";

    private const string lastStateEventName = "Last State";
    private const string lastStateEventDesc = "Event called when the button reaches its last state";

    private const string clickedEventName = "Click";
    private const string clickedEventDesc = "Event called when the button is clicked";

    /// <summary>
    /// The sizeDelta of this rect is the button's on-screen size. The width and height setters
    /// write it, and the getters read it back.
    /// </summary>
    public RectTransform canvasRect;

    public Button button;
    public Text buttonText;
    public Sprite defaultSprite;
    public Image buttonImage;

    /// <summary>
    /// This child image owns the current state, count, loop type and starting state. Most state
    /// properties here simply forward to it.
    /// </summary>
    public UIImageComponent imageComponent;
    public UIImageComponent imageComponentPrefab;
    /// <summary>
    /// UpdateCollider sizes this collider from _size, and HideColliders_Child turns it on or off
    /// with touchability.
    /// </summary>
    public BoxCollider col;

    public UIButtonGroupingManager groupManager;

    /// <summary>
    /// _size is the serialized size, with a default of 160 by 30. The width and height setters
    /// write into it before copying it to canvasRect. GetMainSize and UpdateCollider read it, not
    /// the rect.
    /// </summary>
    [HideInInspector] [SerializeField] private Vector2 _size = new Vector2(160.0f, 30.0f);
    /// <summary>
    /// The four color fields cache the ColorBlock values that the color setters read back from the
    /// Button, so the colors are serialized with the component.
    /// </summary>
    [SerializeField] [HideInInspector] private Color _highlighted;
    [HideInInspector] [SerializeField] private Color _pressed;
    [HideInInspector] [SerializeField] private Color _normal;
    [HideInInspector] [SerializeField] private Color _disabledColor;
    /// <summary>
    /// 0 stands for no transition, 1 for color tint and 2 for sprite swap. Only the value 2 makes
    /// GoN, Offset and the group reset rewrite the Button's sprite state.
    /// </summary>
    [HideInInspector] [SerializeField] private int _transitionMode;
    [HideInInspector] [SerializeField] private ButtonMode _buttonMode;
    /// <summary>
    /// These lists run parallel to the image states. Apply keeps all three the same length as
    /// count, and state n reads slot n-1.
    /// </summary>
    [SerializeField] [HideInInspector] private List<Sprite> highlightedSpritesArray;
    [HideInInspector] [SerializeField] private List<Sprite> pressedSpritesArray;
    [SerializeField] [HideInInspector] private List<string> textArray;
    [HideInInspector] [SerializeField] private Sprite _disabledSprite;
    [HideInInspector] [SerializeField] private GroupActionTarget _groupActionTarget;

    /// <summary>
    /// GoN and Offset store the index here before they move the image. OnImageChanged then compares
    /// against it, so only a real change raises State Changed.
    /// </summary>
    private int _previousState;

    public override string name
    {
        get { return "UI Button"; }
    }

    /********************
    Properties
    ********************/
    public override string identifier
    {
        get
        {
            return _identifier;
        }
        set
        {
            _identifier = value;
            // An empty or null identifier falls back to the localized component name. The child
            // image gets the same base plus "_Image". For example, the identifier "Play" gives an
            // image identifier of "Play_Image".
            gameObject.name = ComponentUtils.FormatString((!string.IsNullOrEmpty(value)) ? value : TextManager.GetText(name));
            if (imageComponent != null)
            {
                imageComponent.identifier = ((!string.IsNullOrEmpty(value)) ? value : TextManager.GetText(name)) + "_Image";
            }
        }
    }

    [SuperTriggerProperty(invisibleTouchPropertyName, invisibleTouchPropertyDesc)]
    public bool invisibleTouch
    {
        get
        {
            return touchableWhenInvisible;
        }
        set
        {
            // touchableWhenInvisible is stored on the base component. This property only exposes
            // it under a SuperTrigger name.
            touchableWhenInvisible = value;
        }
    }

    [SuperTriggerProperty(normalizedIndexPropertyName, normalizedIndexPropertyDesc)]
    public float normalizedIndex
    {
        get
        {
            return imageComponent.normalizedIndex;
        }
    }

    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        get { return canvasRect.sizeDelta.x; }
        set
        {
            // The new width is written into _size first, so the rect and the collider take the
            // same value. For example, setting the width to 200 with a stored height of 30 gives a
            // sizeDelta of (200,30).
            _size.x = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height
    {
        get { return canvasRect.sizeDelta.y; }
        set
        {
            // The height setter mirrors the width setter and changes only the y component of
            // _size.
            _size.y = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    [SuperTriggerProperty(highlightedSpritesPropertyName, highlightedSpritesPropertyDesc)]
    public List<Sprite> highlightedSprites
    {
        get
        {
            // This getter creates the list lazily and never returns an empty one, because an empty
            // list gets one defaultSprite. Code that indexes slot 0 therefore always finds an
            // entry.
            if (highlightedSpritesArray == null)
            {
                highlightedSpritesArray = new List<Sprite>();
            }

            if (highlightedSpritesArray.Count == 0)
            {
                highlightedSpritesArray.Add(defaultSprite);
            }
            return highlightedSpritesArray;
        }
    }

    [SuperTriggerProperty(pressedSpritesPropertyName, pressedSpritesPropertyDesc)]
    public List<Sprite> pressedSprites
    {
        get
        {
            if (pressedSpritesArray == null)
            {
                pressedSpritesArray = new List<Sprite>();
            }

            // The pressed list follows the same rule: it is created when null and seeded with
            // defaultSprite when empty.
            if (pressedSpritesArray.Count == 0)
            {
                pressedSpritesArray.Add(defaultSprite);
            }
            return pressedSpritesArray;
        }
    }

    [SuperTriggerProperty(textsPropertyName, textsPropertyDesc)]
    public List<string> texts
    {
        get
        {
            if(textArray == null)
            {
                textArray = new List<string>();
            }
            if(textArray.Count == 0)
            {
                // An empty text list is seeded with the label "Button", so texts[0] always exists.
                textArray.Add("Button");
            }
            return textArray;
        }
    }

    [SuperTriggerProperty(indexPropertyName, indexPropertyDesc)]
    public int index
    {
        get { return imageComponent.index; }
    }

    [SuperTriggerProperty(multiImagePropertyName, multiImagePropertyDesc)]
    public bool multiState
    {
        get { return imageComponent.multiImage; }
        // Turning multi image off calls Apply(false). This trims or pads the per-state lists to
        // the image's current count without calling imageComponent.Apply.
        set { imageComponent.multiImage = value; if(!imageComponent.multiImage) { Apply(false); } }
    }

    [SuperTriggerProperty(countPropertyName, countPropertyDesc)]
    public int count
    {
        get
        {
            return imageComponent.count;
        }
        set
        {
            imageComponent.count = value;
        }
    }

    [SuperTriggerProperty(loopTypePropertyName, loopTypePropertyDesc)]
    public LoopType loopType
    {
        get { return imageComponent.loopType; }
        set { imageComponent.loopType = value; }
    }

    [SuperTriggerProperty(startingStatePropertyName, startingStatePropertyDesc)]
    public int StartingState
    {
        get { return imageComponent.StartingState; }
        // After the starting state changes, GoN is called with whatever index the image now
        // reports, so the label and the sprite state are refreshed for that state.
        set { imageComponent.StartingState = value; GoN(imageComponent.index); }
    }

    [SuperTriggerProperty(preserveAspectPropertyName, preserveAspectPropertyDesc)]
    public bool preserveAspect
    {
        get { return imageComponent.mainImage.preserveAspect; }
        set { imageComponent.mainImage.preserveAspect = value; }
    }

    [SuperTriggerProperty(normalColorPropertyName, normalColorPropertyDesc)]
    public Color buttonNormalColor
    {
        get
        {
            return button.colors.normalColor;
        }
        set
        {
            // ColorBlock is a struct, so the code copies it, edits the copy and assigns it back.
            // Editing button.colors in place would not reach the Button. The value read back is
            // then cached in _normal.
            ColorBlock colors = button.colors;
            colors.normalColor = value;
            button.colors = colors;
            _normal = button.colors.normalColor;
        }
    }

    [SuperTriggerProperty(highlightedColorPropertyName, highlightedColorPropertyDesc)]
    public Color buttonHighlightedColor
    {
        get
        {
            return button.colors.highlightedColor;
        }
        set
        {
            ColorBlock colors = button.colors;
            colors.highlightedColor = value;
            button.colors = colors;
            _highlighted = button.colors.highlightedColor;
        }
    }

    [SuperTriggerProperty(pressedColorPropertyName, pressedColorPropertyDesc)]
    public Color buttonPressedColor
    {
        get
        {
            return button.colors.pressedColor;
        }
        set
        {
            ColorBlock colors = button.colors;
            colors.pressedColor = value;
            button.colors = colors;
            _pressed = button.colors.pressedColor;
        }
    }

    [SuperTriggerProperty(disabledColorPropertyName, disabledColorPropertyDesc)]
    public Color buttonDisabledColor
    {
        get
        {
            return button.colors.disabledColor;
        }
        set
        {
            ColorBlock colors = button.colors;
            colors.disabledColor = value;
            button.colors = colors;
            _disabledColor = button.colors.disabledColor;
        }
    }

    [SuperTriggerProperty(transitionModePropertyName, transitionModePropertyDesc)]
    public int transition
    {
        get { return _transitionMode; }
        set
        {
            _transitionMode = value;
            // Values other than 0, 1 or 2 are still stored in _transitionMode, but they leave
            // button.transition unchanged.
            switch (_transitionMode)
            {
			    case 0:
                    button.transition = Selectable.Transition.None;
                    break;
			    case 1:
                    button.transition = Selectable.Transition.ColorTint;
                    break;
			    case 2:
                    button.transition = Selectable.Transition.SpriteSwap;
                    break;
                default:
                    break;
            }
        }
    }

    [SuperTriggerProperty(buttonModePropertyName, buttonModePropertyDesc)]
    public ButtonMode buttonMode
    {
        get { return _buttonMode; }
        set
        {
            _buttonMode = value;
            // While the button is hidden, only the mode is stored. HideMeshes applies the
            // visibility and the label once the button becomes visible again.
            if (visibleInHierarchy)
            {
                switch (_buttonMode)
                {
                    case ButtonMode.Image:
                        imageComponent.SetVisibility(true);
                        buttonText.text = string.Empty;
                        break;
                    case ButtonMode.Text:
                        imageComponent.SetVisibility(false);
                        // The label comes from the starting state, and states count from 1. For
                        // example, a StartingState of 1 reads texts[0].
                        buttonText.text = texts[StartingState - 1];
                        break;
                    case ButtonMode.ImageText:
                        imageComponent.SetVisibility(true);
                        buttonText.text = texts[StartingState - 1];
                        break;
                    default:
                        break;
                }
            }
        }
    }

    [SuperTriggerProperty(spriteFormatPropertyName, spriteFormatPropertyDesc)]
    public SpriteFormat spriteFormat
    {
        get { return imageComponent.spriteFormat; }
        set { imageComponent.spriteFormat = value; }
    }

    [SuperTriggerProperty(fontPropertyName, fontPropertyDesc)]
    public Font font
    {
        get
        {
            return buttonText.font;
        }
        set
        {
            buttonText.font = value;
        }
    }

    [SuperTriggerProperty(fontStylePropertyName, fontStylePropertyDesc)]
    public FontStyle FontStyle
    {
        get { return buttonText.fontStyle; }
        set { buttonText.fontStyle = value; }
    }

    [SuperTriggerProperty(fontSizePropertyName, fontSizePropertyDesc)]
    public int FontSize
    {
        get { return buttonText.fontSize; }
        set { buttonText.fontSize = value; }
    }

    [SuperTriggerProperty(colorPropertyName, colorPropertyDesc)]
    public Color Color
    {
        get { return buttonText.color; }
        set { buttonText.color = value; }
    }

    [SuperTriggerProperty(anchorPropertyName, anchorPropertyDesc)]
    public TextAnchor Anchor
    {
        get { return buttonText.alignment; }
        set { buttonText.alignment = value; }
    }

    [SuperTriggerProperty(disabledSpritePropertyName, disabledSpritePropertyDesc)]
    public Sprite disabledSprite
    {
        get
        {
            // When no disabled sprite is set, the getter falls back to defaultSprite and stores
            // it, so the sprite state always gets a value.
            if(_disabledSprite == null)
            {
                _disabledSprite = defaultSprite;
            }
            return _disabledSprite;
        }
        set
        {
            _disabledSprite = value;
        }
    }

    public GroupActionTarget groupActionTarget
    {
        get { return _groupActionTarget; }
        set { _groupActionTarget = value; }
    }

    /********************
    Actions
    ********************/
    [SuperTriggerAction(disableActionName, disableActionDesc)]
    public void DisableButton()
    {
        // This only changes the Button's interactable flag. HideColliders_Child also writes that
        // flag, so it overwrites this setting whenever touchability is re-applied.
        button.interactable = false;
    }

    [SuperTriggerAction(enableActionName, enableActionDesc)]
    public void EnableButton()
    {
        button.interactable = true;
    }

    [SuperTriggerAction(goFirstActionName, goFirstActionDesc)]
    public void GoFirst()
    {
        GoN(1);
    }

    /// <summary>
    /// When raiseEvent is false, the button is reset according to groupActionTarget instead of
    /// going through GoN, so _previousState is not updated. None does nothing and Disabled only
    /// disables the button. FirstState picks 1, LastState picks count, and any other value keeps
    /// StartingState.
    /// </summary>
    public void GoFirst(bool raiseEvent)
    {
        if (raiseEvent == false)
        {
            if (groupActionTarget != GroupActionTarget.None)
            {
                if (groupActionTarget == GroupActionTarget.Disabled)
                {
                    DisableButton();
                }
                else
                {
                    int target = StartingState;

                    if (groupActionTarget == GroupActionTarget.FirstState)
                    {
                        target = 1;
                    }
                    else if (groupActionTarget == GroupActionTarget.LastState)
                    {
                        target = count;
                    }
                    
                    // The image is reset directly to the chosen target. The label and sprite steps
                    // below use the same target, not the image's index.
                    imageComponent.ResetImage(target);

                    if (buttonMode != ButtonMode.Image && visibleInHierarchy)
                    {
                        // For example, LastState with a count of 3 gives a target of 3 and shows
                        // texts[2].
                        buttonText.text = texts[target - 1];
                    }

                    // In sprite swap mode the Button's highlighted and pressed sprites for the
                    // target state are installed. The disabled sprite is the same for every state.
                    if (_transitionMode == 2)
                    {
                        SpriteState tempState = button.spriteState;
                        tempState.highlightedSprite = highlightedSprites[target - 1];
                        tempState.pressedSprite = pressedSprites[target - 1];
                        tempState.disabledSprite = disabledSprite;
                        button.spriteState = tempState;
                    }
                }
            }
        }
        else
        {
            GoN(1);
        }
    }

    [SuperTriggerAction(goLastActionName, goLastActionDesc)]
    public void GoLast()
    {
        // The last state is the image's count, because states run from 1 to count.
        GoN(imageComponent.count);
    }

    [SuperTriggerAction(nextActionName, nextActionDesc)]
    public void Next()
    {
        // Next and Previous are one-step Offsets, so they follow the same loop handling that the
        // image applies in Offset.
        Offset(1);
    }

    [SuperTriggerAction(previousActionName, previousActionDesc)]
    public void Previous()
    {
        Offset(-1);
    }

    [SuperTriggerAction(goNActionName, goNActionDesc, goNActionParam0)]
    public void GoN(int n)
    {
        // The old index has to be recorded before the move. Otherwise OnImageChanged would compare
        // against the new index and never see a change.
        _previousState = imageComponent.index;
        imageComponent.GoN(n);

        if (buttonMode != ButtonMode.Image && visibleInHierarchy)
        {
            // The index is read after the move, so the label follows the state the image actually
            // settled on, not n. Text is skipped in Image mode and while the button is hidden.
            buttonText.text = texts[imageComponent.index - 1];
        }

        if (_transitionMode == 2)
        {
            // SpriteState is a struct, so the code copies it, edits the copy and assigns it back.
            // The highlighted and pressed sprites come from the slot of the current state.
            SpriteState tempState = button.spriteState;
            tempState.highlightedSprite = highlightedSprites[imageComponent.index - 1];
            tempState.pressedSprite = pressedSprites[imageComponent.index - 1];
            tempState.disabledSprite = disabledSprite;
            button.spriteState = tempState;
        }
    }

    [SuperTriggerAction(offsetActionName, offsetActionDesc, offsetActionParam0)]
    public void Offset(int n)
    {
        _previousState = imageComponent.index;
        // The image component works out the resulting index from n and its loop type. The label
        // and sprite updates below then use whatever index it produced.
        imageComponent.Offset(n);

        if (buttonMode != ButtonMode.Image && visibleInHierarchy)
        {
            buttonText.text = texts[imageComponent.index - 1];
        }

        if (_transitionMode == 2)
        {
            SpriteState tempState = button.spriteState;
            tempState.highlightedSprite = highlightedSprites[imageComponent.index - 1];
            tempState.pressedSprite = pressedSprites[imageComponent.index - 1];
            tempState.disabledSprite = disabledSprite;
            button.spriteState = tempState;
        }
    }

    [SuperTriggerAction(doClickActionName, doCLickActionDesc)]
    public void DoClick()
    {
        // A simulated click goes through the same path as a real one: it raises Click and then
        // advances one state.
        OnClick();
    }

    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // The flag is set before OnCluster, and OnImageChanged checks it before notifying the
        // group manager.
        isManagedProperty = true;

        OnCluster();
    }

    /// <summary>
    /// Apply resizes the three per-state lists to count, using the highlighted list's length as the
    /// measure. For example, with a count of 3 and one entry, each list gains two defaults. With a
    /// count of 2 and four entries, slots 2 and 3 are removed from each list. When recursive is
    /// true, imageComponent.Apply is called first.
    /// </summary>
    public void Apply(bool recursive)
    {
        if(recursive)
        {
            imageComponent.Apply();
        }

        if (count > highlightedSprites.Count)
        {
            for (int i = count - highlightedSprites.Count; i > 0; i--)
            {
                highlightedSprites.Add(defaultSprite);
                pressedSprites.Add(defaultSprite);
                texts.Add("Button");
            }
        }
        else if (count < highlightedSprites.Count)
        {
            // RemoveRange keeps the first count entries. Each list is trimmed by its own length,
            // so the three lists end at count entries if they started the same length.
            highlightedSprites.RemoveRange(count, highlightedSprites.Count - count);
            pressedSprites.RemoveRange(count, pressedSprites.Count - count);
            texts.RemoveRange(count, texts.Count - count);
        }
    }

    [SuperTriggerEvent(stateChangedEventName, stateChangedEventDesc)]
    public event System.EventHandler<System.EventArgs> stateChangedEvent
    {
        add { stateChangedInvoker += value; }
        remove { stateChangedInvoker -= value; }
    }
    System.EventHandler<System.EventArgs> stateChangedInvoker;
    /// <summary>
    /// The image raises this on state changes. It is forwarded only when the index differs from the
    /// value stored before the move. Both the delegate and the named event are raised, and in play
    /// mode a grouped, managed button asks its manager to restart the group.
    /// </summary>
    void OnImageChanged(object sender, System.EventArgs args)
    {
        if (index != _previousState)
        {
            RaiseEvent(stateChangedInvoker);
            RaiseEvent(stateChangedEventName);

            if(isManagedProperty)
            {
                if (groupManager != null && Application.isPlaying)
                {
                    groupManager.RestartButtons(this);
                }
            }
        }
    }

    [SuperTriggerEvent(firstStateEventName, firstStateEventDesc)]
    public event System.EventHandler<System.EventArgs> firstStateEvent
    {
        add { firstStateInvoker += value; }
        remove { firstStateInvoker -= value; }
    }
    System.EventHandler<System.EventArgs> firstStateInvoker;
    /// <summary>
    /// The first-state and last-state notifications from the image are passed on unchanged, as a
    /// delegate and as a named event each.
    /// </summary>
    void OnFirstImage(object sender, System.EventArgs args)
    {
        RaiseEvent(firstStateInvoker);
        RaiseEvent(firstStateEventName);
    }

    [SuperTriggerEvent(lastStateEventName, lastStateEventDesc)]
    public event System.EventHandler<System.EventArgs> lastStateEvent
    {
        add { lastStateInvoker += value; }
        remove { lastStateInvoker -= value; }
    }
    System.EventHandler<System.EventArgs> lastStateInvoker;
    void OnLastImage(object sender, System.EventArgs args)
    {
        RaiseEvent(lastStateInvoker);
        RaiseEvent(lastStateEventName);
    }

    public void ConfigureImage()
    {
        // The image gets the same identifier rule as the identifier setter, so the two names stay
        // in step.
        imageComponent.identifier = ((!string.IsNullOrEmpty(identifier)) ? identifier : TextManager.GetText(name)) + "_Image";
        imageComponent.transform.SetParent(transform, false);
        // The first sibling is drawn first, so the image sits behind the label Text.
        imageComponent.transform.SetAsFirstSibling();
        imageComponent.transform.localPosition = Vector3.zero;
        imageComponent.transform.localRotation = Quaternion.identity;
        imageComponent.transform.localScale = Vector3.one;

        // These anchors stretch the image over the whole button rect, and its own width and height
        // are then set to zero.
        imageComponent.canvasRect.anchorMin = new Vector2(0.0f, 0.0f);
        imageComponent.canvasRect.anchorMax = new Vector2(1.0f, 1.0f);
        imageComponent.width = 0.0f;
        imageComponent.height = 0.0f;

        ChangeLayersRecursively(transform);
        // The image is instantiated after it is parented and its layers are changed. Only then is
        // slot 0 given defaultSprite.
        imageComponent.GetComponent<BaseComponent>().OnInstantiate();
        imageComponent.sprites[0] = defaultSprite;

        // The image is made the Button's target graphic so that color tint transitions act on it.
        button.targetGraphic = imageComponent.mainImage;

        imageComponent.spriteFormat = SpriteFormat.Sliced;
    }

    /// <summary>
    /// The image's events are subscribed while the button is enabled and unsubscribed in OnDisable.
    /// The two lists have to stay matched, or handlers will stack up or stop.
    /// </summary>
    void OnEnable()
    {
        imageComponent.imageChangedEvent += OnImageChanged;
        imageComponent.firstStateEvent += OnFirstImage;
        imageComponent.lastStateEvent += OnLastImage;
    }

    void OnDisable()
    {
        imageComponent.imageChangedEvent -= OnImageChanged;
        imageComponent.firstStateEvent -= OnFirstImage;
        imageComponent.lastStateEvent -= OnLastImage;
    }

    /********************
    Behaviour Methods
    ********************/
    [SuperTriggerEvent(clickedEventName, clickedEventDesc)]
    public event System.EventHandler<System.EventArgs> clickedEvent
    {
        add { clickedInvoker += value; }
        remove { clickedInvoker -= value; }
    }
    System.EventHandler<System.EventArgs> clickedInvoker;
    public void OnClick()
    {
        // Click handlers are raised before Next, so they still see the state the button had when
        // it was clicked.
        RaiseEvent(clickedInvoker);
        RaiseEvent(clickedEventName);

        Next();
    }

    void Start()
    {
        // When the scene has no EventSystem, one is created with standalone and touch input
        // modules, so UI input can reach the button.
        base.Start();

        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject obj = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            obj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            obj.AddComponent<UnityEngine.EventSystems.TouchInputModule>();
        }
    }

    public override void UpdateCollider()
    {
        // The collider is colliderScale times _size, component by component. For example, a scale
        // of (1,1) and a size of (160,30) give (160,30). The Vector2 becomes a Vector3 with a z of
        // 0.
        col.size = Vector2.Scale(colliderScale, _size);
    }

    public override BoxCollider GetMainCollider()
    {
        return col;
    }

    public override Vector2 GetMainSize() { return _size; }

    public override void OnRevert(){}

    /// <summary>
    /// A grouped button uses, or adds, a UIButtonGroupingManager on the first group's object and
    /// refreshes it. An ungrouped button that still has a manager removes itself from it and drops
    /// the reference.
    /// </summary>
    public override void OnCluster()
    {
        if (isGrouped)
        {
            BaseComponent firstGroup = GetFirstGroup();
            if (firstGroup != null)
            {
                groupManager = firstGroup.gameObject.GetComponent<UIButtonGroupingManager>();
                if (groupManager == null)
                {
                    groupManager = firstGroup.gameObject.AddComponent<UIButtonGroupingManager>();
                }

                if (groupManager != null)
                {
                    groupManager.Refresh();
                }
            }
        }
        else if (groupManager != null)
        {
            groupManager.Destroy(this);
            groupManager = null;
        }
    }

    protected override void HideColliders_Child()
    {
        // Touchability is applied in four places: the collider, the image, the Button's
        // interactable flag and the canvas raycaster.
        col.enabled = touchableInHierarchy;
        imageComponent.SetTouchability(touchableInHierarchy);
        button.interactable = touchableInHierarchy;
        canvasRect.GetComponent<GraphicRaycaster>().enabled = touchableInHierarchy;
    }

    protected override void HideMeshes()
    {
        // The image is shown or hidden only in modes that draw it and only when the Button has an
        // image assigned.
        if (buttonMode != ButtonMode.Text && button.image != null)
        {
            imageComponent.SetVisibility(visibleInHierarchy);
        }

        if (buttonMode != ButtonMode.Image)
        {
            if (visibleInHierarchy)
            {
                // When the button becomes visible again, the label is restored from the starting
                // state's text. Hiding it clears the label instead.
                buttonText.text = texts[StartingState - 1];
            }
            else
            {
                buttonText.text = string.Empty;
            }
        }
    }
    
    public override Dictionary<string, System.Action> actionsList
    {
        get
        {
            // The dictionary is built once from the base actions plus these and then cached. GoN
            // and Offset are left out because System.Action takes no arguments.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, System.Action>(base.actionsList);
                _actionsList.Add(doClickActionName, DoClick);
                _actionsList.Add(enableActionName, EnableButton);
                _actionsList.Add(disableActionName, DisableButton);
                _actionsList.Add(goFirstActionName, GoFirst);
                _actionsList.Add(goLastActionName, GoLast);
                _actionsList.Add(nextActionName, Next);
                _actionsList.Add(previousActionName, Previous);
            }
            return _actionsList;
        }
    }

    public override Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Each event name is registered with a null handler. The events themselves are
                // raised by name through RaiseEvent.
                _eventsList = new Dictionary<string, System.EventHandler<System.EventArgs>>(base.eventsList);
                _eventsList.Add(clickedEventName, null);
                _eventsList.Add(stateChangedEventName, null);
                _eventsList.Add(firstStateEventName, null);
                _eventsList.Add(lastStateEventName, null);
            }
            return _eventsList;
        }
    }
}

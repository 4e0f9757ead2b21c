/*
 * Shows one sprite from an ordered list of sprites and steps through it as a sequence of states,
 * exposing the steps as trigger actions, properties and events. Every state change goes through
 * GoN or ResetImage, which clamp the target to the sprite list, swap the displayed sprite and
 * raise the change, first-state and last-state events. Offset, Next and Previous first compute the
 * target through IncreaseIndex according to the loop type. The count setter only records a size,
 * and Apply then pads or trims the sprite list to match it. Grouping, visibility and collider
 * sizing are wired into the base component's overrides.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class UIImageComponent : BaseComponent
{
    // Inner workings
    public Image mainImage;
    /// <summary>
    /// The rect whose sizeDelta the width and height setters write, and which their getters read
    /// back.
    /// </summary>
    public RectTransform canvasRect;
    public BoxCollider col;
    public Sprite defaultSprite;
    public UIImageGroupingManager groupManager;

    #region Vars

    /// <summary>
    /// Number of states the sprite list should have. The setter keeps it at 1 or more, and Apply
    /// resizes the list to it.
    /// </summary>
    [SerializeField] [HideInInspector] private int _count = 1;
    /// <summary>
    /// Zero-based position in sprites of the displayed sprite. The public index property reports it
    /// one-based.
    /// </summary>
    [SerializeField] [HideInInspector] private int _index;
    /// <summary>
    /// One-based, clamped into 1..count by the StartingState setter.
    /// </summary>
    [SerializeField] [HideInInspector] private int _startingState = 1;
    [SerializeField] [HideInInspector] private bool _multiImage;
    [SerializeField] [HideInInspector] private LoopType _loopType;

    #region UI

    [SerializeField] [HideInInspector] private Vector2 _size = new Vector2(150, 150);

    #endregion UI

    [SerializeField] [HideInInspector] private List<Sprite> multiImageArray;
    [SerializeField] [HideInInspector] private SpriteFormat _spriteFormat;

    /// <summary>
    /// Lookup table for ping-pong stepping that maps a position in the bounce cycle to a sprite
    /// position. With 4 sprites it holds 0,1,2,3,2,1.
    /// </summary>
    private int[] auxVector;

    #endregion Vars

    #region Events

    /// <summary>
    /// These invokers hold subscribers added through the three public events, and GoN and
    /// ResetImage raise them alongside the event names.
    /// </summary>
    private EventHandler<EventArgs> imageChangedInvoker;
    private EventHandler<EventArgs> firstStateInvoker;
    private EventHandler<EventArgs> lastStateInvoker;

    private const string imageChangedEventName = "Image Changed";
    private const string imageChangedEventDesc = "Event called when state of the image changes";
    private const string firstStateEventName = "First State";
    private const string firstStateEventDesc = "Event called when the image reaches its last state";
    private const string lastStateEventName = "Last State";
    private const string lastStateEventDesc = "Event called when the image reaches its last state";

    [SuperTriggerEvent(imageChangedEventName, imageChangedEventDesc)]
    public event EventHandler<EventArgs> imageChangedEvent
    {
        add { imageChangedInvoker += value; }
        remove { imageChangedInvoker -= value; }
    }

    [SuperTriggerEvent(firstStateEventName, firstStateEventDesc)]
    public event EventHandler<EventArgs> firstStateEvent
    {
        add { firstStateInvoker += value; }
        remove { firstStateInvoker -= value; }
    }

    [SuperTriggerEvent(lastStateEventName, lastStateEventDesc)]
    public event EventHandler<EventArgs> lastStateEvent
    {
        add { lastStateInvoker += value; }
        remove { lastStateInvoker -= value; }
    }

    #endregion Events

    #region Properties

    /// <summary>
    /// Setting it refreshes mesh and collider visibility, raises both the base show/hide events and
    /// the show/hide invokers, then handles the grouped case.
    /// </summary>
    public override bool visibleSelf
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;

            HideMeshes();
            HideColliders();

            RaiseEvent(value ? evComponentShowed : evComponentHid);
            RaiseEvent(value ? componentShowedInvoker : componentHidInvoker);

            // This runs only when the image becomes visible during play while it is managed by a
            // group; it hands itself to the group manager.
            if (value && isManagedProperty && groupManager != null && Application.isPlaying)
            {
                groupManager.HideImages(this);
            }
        }
    }

    #region TriggerProperties

	private const string normalizedIndexPropertyName = "Normalized Index";
    private const string normalizedIndexPropertyDesc = "The index relative to the total (0 < index <= 1)";
    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the image";
    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the image";
    private const string spritesPropertyName = "Sprites";
    private const string spritesPropertyDesc = "The List of images";
    private const string indexPropertyName = "Current State";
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
    private const string tintPropertyName = "Tint Color";
    private const string tintPropertyDesc = "The color to tint the image";
    private const string spriteFormatPropertyName = "Sprite Format";
    private const string spriteFormatPropertyDesc = "Stretch, Preserve Aspect, or Sliced";

    /// <summary>
    /// Uses the one-based index, so the value lies in (0, 1]: state 2 of a count of 4 gives 0.5.
    /// </summary>
    [SuperTriggerProperty(normalizedIndexPropertyName, normalizedIndexPropertyDesc)]
    public float normalizedIndex
    {
        get
        {
            return (float) index/(float) count;
        }
    }

    /// <summary>
    /// The setter writes into _size and then pushes the whole vector, so the other dimension comes
    /// from _size rather than from the rect.
    /// </summary>
    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        get
        {
            return canvasRect.sizeDelta.x;
        }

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
            _size.y = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }
    /// <summary>
    /// Lazily creates the list and always leaves at least one entry, a defaultSprite, so
    /// sprites.Count - 1 is never negative in the clamps that use it.
    /// </summary>
    [SuperTriggerProperty(spritesPropertyName, spritesPropertyDesc)]
    public List<Sprite> sprites
    {
        get
        {
            if (multiImageArray == null)
            {
                multiImageArray = new List<Sprite>();
            }
            if (multiImageArray.Count == 0)
            {
                multiImageArray.Add(defaultSprite);
            }
            return multiImageArray;
        }
    }

    /// <summary>
    /// One-based view of _index: _index 0 reads as 1.
    /// </summary>
    [SuperTriggerProperty(indexPropertyName, indexPropertyDesc)]
    public int index
    {
        get
        {
            return _index + 1;
        }
    }

    /// <summary>
    /// Turning it off sets count to 1 and calls Apply, which trims the list down to its first
    /// sprite. Turning it on changes nothing else.
    /// </summary>
    [SuperTriggerProperty(multiImagePropertyName, multiImagePropertyDesc)]
    public bool multiImage
    {
        get
        {
            return _multiImage;
        }

        set
        {
            _multiImage = value;
            if (!multiImage)
            {
                count = 1;
                Apply();
            }
        }
    }

    /// <summary>
    /// The setter stores the value, raising 0 or negatives to 1. It does not resize sprites; Apply
    /// does that.
    /// </summary>
    [SuperTriggerProperty(countPropertyName, countPropertyDesc)]
    public int count
    {
        get
        {
            return _count;
        }

        set
        {
            _count = value;
            if (_count < 1)
            {
                _count = 1;
            }
        }
    }

    [SuperTriggerProperty(loopTypePropertyName, loopTypePropertyDesc)]
    public LoopType loopType
    {
        get
        {
            return _loopType;
        }
        set
        {
            _loopType = value;
        }
    }

    /// <summary>
    /// The comparison uses the raw value before clamping, so a value that clamps to the stored
    /// state still calls GoN and raises events again.
    /// </summary>
    [SuperTriggerProperty(startingStatePropertyName, startingStatePropertyDesc)]
    public int StartingState
    {
        get
        {
            return _startingState;
        }
        set
        {
            if (_startingState != value)
            {
                // For example, with count 5, a value of 9 becomes 5 and a value of 0 becomes 1.
                int val = Mathf.Clamp(value, 1, count);

                _startingState = val;
                GoN(val);
            }
        }
    }

    [SuperTriggerProperty(preserveAspectPropertyName, preserveAspectPropertyDesc)]
    public bool preserveAspect
    {
        get
        {
            return mainImage.preserveAspect;
        }

        set
        {
            mainImage.preserveAspect = value;
        }
    }

    [SuperTriggerProperty(tintPropertyName, tintPropertyName)]
    public Color tintColor
    {
        get
        {
            return mainImage.color;
        }

        set
        {
            mainImage.color = value;
        }
    }

    /// <summary>
    /// Stretch and PreserveAspect both use a simple image and differ only in preserveAspect.
    /// </summary>
    [SuperTriggerProperty(spriteFormatPropertyName, spriteFormatPropertyDesc)]
    public SpriteFormat spriteFormat
    {
        get
        {
            return _spriteFormat;
        }

        set
        {
            _spriteFormat = value;

            switch (_spriteFormat)
            {
                case SpriteFormat.Stretch:
                    preserveAspect = false;
                    mainImage.type = Image.Type.Simple;
                    break;

                case SpriteFormat.PreserveAspect:
                    preserveAspect = true;
                    mainImage.type = Image.Type.Simple;
                    break;

                // Sliced leaves preserveAspect as it was.
                case SpriteFormat.Sliced:
                    mainImage.type = Image.Type.Sliced;
                    break;
            }
        }
    }

    #endregion

    #region TriggerActions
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

    /// <summary>
    /// Sets the image to its first state
    /// </summary>
    [SuperTriggerAction(goFirstActionName, goFirstActionDesc)]
    public void GoFirst()
    {
        GoN(1);
    }

    /// <summary>
    /// Sets the image to its last state
    /// </summary>
    [SuperTriggerAction(goLastActionName, goLastActionDesc)]
    public void GoLast()
    {
        GoN(count);
    }

    /// <summary>
    /// Sets the image to its next state
    /// </summary>
    [SuperTriggerAction(nextActionName, nextActionDesc)]
    public void Next()
    {
        Offset(1);
    }

    /// <summary>
    /// Sets the image to its previous state
    /// </summary>
    [SuperTriggerAction(previousActionName, previousActionDesc)]
    public void Previous()
    {
        Offset(-1);
    }

    /// <summary>
    /// Sets the image to its Nth state
    /// </summary>
    [SuperTriggerAction(goNActionName, goNActionDesc, goNActionParam0)]
    public void GoN(int n)
    {
        // The old position is kept so the change event fires only when the displayed sprite
        // position actually moves.
        int oldIndex = _index;
        _index = n - 1;

        // The clamp uses the sprite list size rather than count, so n is converted from one-based
        // and limited to the sprites that exist. For example, n = 0 gives 0, and n = 7 with 4
        // sprites gives 3.
        _index = Mathf.Clamp(_index, 0, sprites.Count - 1);

        mainImage.sprite = sprites[_index];

        // Each event is raised twice, once through its invoker and once by name, so both kinds of
        // listener are notified.
        if (oldIndex != _index)
        {
            RaiseEvent(imageChangedInvoker);
            RaiseEvent(imageChangedEventName);
        }
        // The first-state and last-state checks run on every call, even when the state is
        // unchanged. With count 1, both fire together.
        if (index == count)
        {
            RaiseEvent(lastStateInvoker);
            RaiseEvent(lastStateEventName);
        }
        if (index == 1)
        {
            RaiseEvent(firstStateInvoker);
            RaiseEvent(firstStateEventName);
        }
    }

    /// <summary>
    /// Same clamping and sprite swap as GoN, but it never raises the image-changed event, only the
    /// first-state and last-state events.
    /// </summary>
    public void ResetImage(int n)
    {
        _index = n - 1;

        _index = Mathf.Clamp(_index, 0, sprites.Count - 1);

        mainImage.sprite = sprites[_index];

        if (index == count)
        {
            RaiseEvent(lastStateInvoker);
            RaiseEvent(lastStateEventName);
        }
        if (index == 1)
        {
            RaiseEvent(firstStateInvoker);
            RaiseEvent(firstStateEventName);
        }
    }

    /// <summary>
    /// Makes the image advance or retreat N states
    /// </summary>
    [SuperTriggerAction(offsetActionName, offsetActionDesc, offsetActionParam0)]
    public void Offset(int n)
    {
        // IncreaseIndex returns a zero-based position, so it is converted back to one-based for
        // GoN.
        int newIndex = IncreaseIndex(n);
        GoN(newIndex + 1);
    }
    #endregion

    #endregion

    /// <summary>
    /// Current ping-pong direction, +1 or -1. It persists between calls and is flipped by
    /// IncreaseIndex when a step leaves the list.
    /// </summary>
    private int _pingPongDirection = 1;

    #region Auxiliar Methods
    /// <summary>
    /// Returns the zero-based position that is amount steps away from _index under the current loop
    /// type. Only the ping-pong direction is changed here; _index itself is not.
    /// </summary>
    private int IncreaseIndex(int amount)
    {
        int newIndex = _index;

        // Loop wraps with mod: at position 3 of 4 sprites, +1 gives 0. None clamps at the ends
        // instead.
        switch (_loopType)
        {
            case LoopType.Loop:
                newIndex += amount;
                newIndex = mod(newIndex, sprites.Count);
                break;
            case LoopType.PingPong:
                // With 4 sprites, _index 3 and direction +1, the step gives 4. That is out of
                // range, so the direction becomes -1, and auxVector[mod(4,6)] = auxVector[4] = 2.
                // The next call then goes 2 to 1 to 0. From 0, a step to -1 flips back to +1 and
                // maps through mod(-1,6) = 5 to 1.
                newIndex += amount*_pingPongDirection;

                if (newIndex < 0 || newIndex >= sprites.Count)
                {
                    _pingPongDirection *= -1;
                }

                // A bounce cycle visits the end sprites once, so its length is 2n-2. For example,
                // 4 sprites give a cycle of 6. With one sprite this is 0 and the index stays at 0.
                // auxVector is rebuilt here when missing or sized for another sprite count.
                int realCount = 2*sprites.Count - 2;
                if (realCount <= 0)
                {
                    newIndex = 0;
                    break;
                }
                if (auxVector == null || auxVector.Length != realCount)
                {
                    auxVector = new int[realCount];
                    for (int i = 0; i < realCount; i++)
                    {
                        auxVector[i] = i < sprites.Count ? i : realCount - i;
                    }
                }
                // The raw position can be negative or past the end, so it is wrapped into the
                // cycle before the lookup.
                int aux = mod(newIndex, realCount);
                newIndex = auxVector[aux];
                break;
            case LoopType.None:
            default:
                // At the last sprite, further steps stay there; at the first, negative steps stay
                // at 0.
                newIndex += amount;
                newIndex = Mathf.Clamp(newIndex, 0, sprites.Count - 1);
                break;
        }

        return newIndex;
    }

    /// <summary>
    /// Remainder that is always in 0..m-1 for positive m, unlike C#'s %, which keeps the sign of x.
    /// For example, mod(-1, 4) gives 3. m must not be 0.
    /// </summary>
    private int mod(int x, int m)
    {
        int r = x%m;
        return (r < 0) ? r + m : r;
    }

    /// <summary>
    /// Makes the sprite list length equal count by appending defaultSprite entries or cutting
    /// entries from the end.
    /// </summary>
    public void Apply()
    {
        if (count > sprites.Count)
        {
            for (int i = count - sprites.Count; i > 0; i--)
            {
                sprites.Add(defaultSprite);
            }
        }
        else if (count < sprites.Count)
        {
            // For example, count 3 with 5 sprites removes the 2 entries at positions 3 and 4.
            sprites.RemoveRange(count, sprites.Count - count);
        }
    }

    #endregion

    /// <summary>
    /// Builds auxVector up front for ping-pong. IncreaseIndex rebuilds it anyway if the sprite
    /// count has changed since then.
    /// </summary>
    private void Start()
    {
        base.Start();

        if (loopType == LoopType.PingPong)
        {
            auxVector = new int[2*sprites.Count - 2];

            for (int i = 0; i < auxVector.Length; i++)
            {
                if (i < sprites.Count)
                {
                    auxVector[i] = i;
                }
                else
                {
                    auxVector[i] = auxVector.Length - i;
                }
            }
        }
    }

    #region UI

    public override string name
    {
        get
        {
            return "UI Image";
        }
    }

    /// <summary>
    /// Marks the image as not managed and then runs the cluster logic, so a new instance attaches
    /// to or detaches from a group manager straight away.
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();
        isManagedProperty = false;
        OnCluster();
    }

    /// <summary>
    /// The collider size is _size scaled component by component by colliderScale, so a scale of
    /// (1,1) makes it match the image size.
    /// </summary>
    public override void UpdateCollider()
    {
        col.size = Vector2.Scale(colliderScale, _size);
    }

    public override BoxCollider GetMainCollider()
    {
        return col;
    }

    public override Vector2 GetMainSize()
    {
        return _size;
    }

    public override void OnRevert() { }

    /// <summary>
    /// When grouped, it finds the first group's game object, reuses or adds a
    /// UIImageGroupingManager there, and refreshes it. When not grouped, it removes itself from any
    /// manager it held and clears the reference.
    /// </summary>
    public override void OnCluster()
    {
        if (isGrouped)
        {
            BaseComponent firstGroup = GetFirstGroup();

            if (firstGroup != null)
            {
                groupManager = firstGroup.gameObject.GetComponent<UIImageGroupingManager>();
                if (groupManager == null)
                {
                    groupManager = firstGroup.gameObject.AddComponent<UIImageGroupingManager>();
                }

                if (groupManager != null)
                {
                    groupManager.Refresh();
                }
            }

            groupManager.Refresh();
        }
        else
        {
            // The reference is cleared after Destroy so later calls do not reach the old manager.
            if (groupManager != null)
            {
                groupManager.Destroy(this);
                groupManager = null;
            }
        }
    }

    /// <summary>
    /// Keeps physics hits and UI raycasts in step with the hierarchy's touchable state.
    /// </summary>
    protected override void HideColliders_Child()
    {
        col.enabled = touchableInHierarchy;
        mainImage.raycastTarget = touchableInHierarchy;
    }

    /// <summary>
    /// Rendering follows visibility in the hierarchy.
    /// </summary>
    protected override void HideMeshes()
    {
        mainImage.enabled = visibleInHierarchy;

        // In edit mode only, alpha is forced back to full so the image stays visible while
        // editing.
        if (Application.isEditor && !Application.isPlaying)
        {
            mainImage.color = new Color(mainImage.color.r, mainImage.color.g, mainImage.color.b, 1f);
        }
    }

    /// <summary>
    /// After the base reset, the tint keeps its RGB but gets full alpha.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        mainImage.color = new Color(mainImage.color.r, mainImage.color.g, mainImage.color.b, 1f);
    }

    #endregion UI
    #region TriggerInterface
    /// <summary>
    /// Used to store actions and their associated method
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once and cached. It copies the base actions and adds only the parameterless
            // actions, since GoN and Offset take an argument and cannot be stored as an Action.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(goFirstActionName, GoFirst);
                _actionsList.Add(goLastActionName, GoLast);
                _actionsList.Add(nextActionName, Next);
                _actionsList.Add(previousActionName, Previous);
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// Used to store events and a reference to the event invoker
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Built once and cached. The three event names are added with null handlers on top of
            // a copy of the base entries.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                _eventsList.Add(imageChangedEventName, null);
                _eventsList.Add(firstStateEventName, null);
                _eventsList.Add(lastStateEventName, null);
            }
            return _eventsList;
        }
    }

    #endregion
}

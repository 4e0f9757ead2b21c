using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// A touch map logic component class.
/// </summary>
public class TouchMapComponent : BaseComponent
{
    #region Enums

    /// <summary>
    /// Lists the types of touch map.
    /// </summary>
    public enum TouchMapType
    {
        SIMPLE,
        SPRITESHEET
    }

    /// <summary>
    /// Prefix for the per-colour event names, numbered from 1, such as "Touched Color #1".
    /// </summary>
    public static readonly string evTouchedColor = "Touched Color";

    #endregion
    
    #region Variables

    #region Events Variables

    /// <summary>
    /// The mask touched invoker.
    /// </summary>
    EventHandler<EventArgs> maskTouchedInvoker;
    const string maskTouchedEventName = "Mask Touched";
    const string maskTouchedEventDesc = "Mask was touched on a valid color.";

    #endregion

    #region Properties Variables

    /// <summary>
    /// The type of the map.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    TouchMapType _touchMapType = TouchMapType.SIMPLE;
    
    /// <summary>
    /// The hist color keys.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    List<Color> _histColorKeys;
    const string histColorKeysPropertyName = "Hist Color Keys";
    const string histColorKeysPropertyDesc = "Description for the <b>Hist Color Keys</b> property.";

    /// <summary>
    /// The hist color values.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    List<int> _histColorValues;
    const string histColorValuesPropertyName = "Hist Color Values";
    const string histColorValuesPropertyDesc = "Description for the <b>Hist Color Values</b> property.";

    /// <summary>
    /// The size.
    /// </summary>
    const string sizePropertyName = "Size";
    const string sizePropertyDesc = "Description for the <b>Size</b> property.";
    
    /// <summary>
    /// The num colors.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int _numColors;
    const string numColorsPropertyName = "Num Colors";
    const string numColorsPropertyDesc = "Description for the <b>Num Colors</b> property.";

    /// <summary>
    /// The color of the ignored.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int _ignoredColor;
    const string ignoredColorPropertyName = "Ignored Color";
    const string ignoredColorPropertyDesc = "Description for the <b>Ignored Color</b> property.";

    /// <summary>
    /// The block touches.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool _blockTouches = true;
    const string blockTouchesPropertyName = "Block Touches";
    const string blockTouchesPropertyDesc = "Description for the <b>Block Touches</b> property.";

    /// <summary>
    /// The touched color.
    /// </summary>
    const string touchedColorPropertyName = "Touched Color";
    const string touchedColorPropertyDesc = "The color touched by the user.";

    /// <summary>
    /// The index of the touched color.
    /// </summary>
    const string touchedColorIndexPropertyName = "Touched Color Index";
    const string touchedColorIndexPropertyDesc = "The index of the color touched by the user.";

    #endregion
    
    #region Private Variables

    /// <summary>
    /// The main image.
    /// </summary>
    public Image3D mainImage;

    /// <summary>
    /// The color threshold to test.
    /// </summary>
    readonly float treshold = 0.1f;

    /// <summary>
    /// The sprite animation component.
    /// </summary>
    SpriteAnimationComponent _spriteAnimation;

    #endregion
    
    /// <summary>
    /// The touched color.
    /// </summary>
    Color _touchedColor;

    /// <summary>
    /// The index of the touched color.
    /// </summary>
    int _touchedColorIndex = 0;

    /// <summary>
    /// Force it to one color.
    /// </summary>
    [HideInInspector]
    public bool forceOne = false;
    
    #endregion

    #region Events

    /// <summary>
    /// Occurs when the mask was touched on a valid color.
    /// </summary>
    [SuperTriggerEvent(maskTouchedEventName, maskTouchedEventDesc)]
    public event EventHandler<EventArgs> maskTouchedEvent
    {
        add { maskTouchedInvoker += value; }
        remove { maskTouchedInvoker -= value; }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the <see cref="TouchMapComponent"/> identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public override string identifier
    {
        get
        {
            return _identifier;
        }
        set
        {
            _identifier = value;

            // An empty identifier falls back to the localised component name for the object name.
            gameObject.name = ComponentUtils.FormatString(!string.IsNullOrEmpty(value) ? value : TextManager.GetText(this.name));

            if (_spriteAnimation != null)
            {
                // The child animation is labelled from this component's identifier, or its
                // localised name when empty, plus the animation's name in brackets.
                _spriteAnimation.identifier = string.Format("{0} [{1}]", (string.IsNullOrEmpty(identifier) ? TextManager.GetText(this.name) : identifier), TextManager.GetText(spriteAnimation.name));
                _spriteAnimation.gameObject.name = "Image_mainImage";
            }
        }
    }

    /// <summary>
    /// Gets or sets the type of the touch map.
    /// </summary>
    /// <value>The type of the touch map.</value>
    public TouchMapType touchMapType
    {
        get { return _touchMapType; }
        set
        {
            _touchMapType = value;
        }
    }

    /// <summary>
    /// Gets or sets the hist color keys.
    /// </summary>
    /// <value>The hist color keys.</value>
    [SuperTriggerProperty(histColorKeysPropertyName, histColorKeysPropertyDesc)]
    public List<Color> histColorKeys
    {
        get
        {
            if (_histColorKeys == null)
                _histColorKeys = new List<Color>();

            return _histColorKeys;
        }
        set
        {
            _histColorKeys = value;
        }
    }

    /// <summary>
    /// Gets or sets the hist color values.
    /// </summary>
    /// <value>The hist color values.</value>
    [SuperTriggerProperty(histColorValuesPropertyName, histColorValuesPropertyDesc)]
    public List<int> histColorValues
    {
        get
        {
            if (_histColorValues == null)
                _histColorValues = new List<int>();

            return _histColorValues;
        }
        set
        {
            _histColorValues = value;
        }
    }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    /// <value>The size.</value>
    [SuperTriggerProperty(sizePropertyName, sizePropertyDesc)]
    public Vector2 size
    {
        get
        {
            return mainImage.currentSize;
        }
        set
        {
            mainImage.currentSize = value;
        }
    }

    /// <summary>
    /// Gets or sets the num colors.
    /// </summary>
    /// <value>The num colors.</value>
    [SuperTriggerProperty(numColorsPropertyName, numColorsPropertyDesc)]
    public int numColors
    {
        get { return _numColors; }
        set 
        { 
            if (value != _numColors)
            {
                // The count is capped at the number of known colours and never exceeds the
                // histogram size. Rebuilding the trigger list gives one event per colour.
                _numColors = Mathf.Min(value, histColorKeys.Count);
                
                UpdateTriggers();
            }
        }
    }

    /// <summary>
    /// Gets or sets the index of ignored color.
    /// </summary>
    /// <value>The index of the ignored color.</value>
    [SuperTriggerProperty(ignoredColorPropertyName, ignoredColorPropertyDesc)]
    public int ignoredColor
    {
        get { return _ignoredColor; }
        // The ignored index is 1-based like touchedColorIndex, so 0 ignores none; it is capped at
        // numColors.
        set { _ignoredColor = Mathf.Min(value, numColors); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether touches in the map are blocked by it or not.
    /// </summary>
    /// <value><c>true</c> if block touches; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(blockTouchesPropertyName, blockTouchesPropertyDesc)]
    public bool blockTouches
    {
        get { return _blockTouches; }
        set { _blockTouches = value; }
    }

    /// <summary>
    /// Gets or sets the touched color.
    /// </summary>
    /// <value>The touched color.</value>
    [SuperTriggerProperty(touchedColorPropertyName, touchedColorPropertyDesc)]
    public Color touchedColor
    {
        get { return _touchedColor; }
        set { _touchedColor = value; }
    }

    /// <summary>
    /// Gets or sets the index of the touched color.
    /// </summary>
    /// <value>The index of the touched color.</value>
    [SuperTriggerProperty(touchedColorIndexPropertyName, touchedColorIndexPropertyDesc)]
    public int touchedColorIndex
    {
        get { return _touchedColorIndex; }
        set { _touchedColorIndex = value; }
    }

    /// <summary>
    /// Gets or sets the sprite animation.
    /// </summary>
    /// <value>The sprite animation.</value>
    public SpriteAnimationComponent spriteAnimation
    {
        get
        {
            // Looks for an existing animation on the image first and adds one only if none exists;
            // either way the sheet-updated handler is wired once.
            if (_spriteAnimation == null)
            {
                _spriteAnimation = mainImage.gameObject.GetComponent<SpriteAnimationComponent>();

                if (_spriteAnimation != null)
                    _spriteAnimation.SpriteSheetUpdatedEvent += OnSpriteSheetUpdated;
            }

            if (_spriteAnimation == null)
            {
                _spriteAnimation = mainImage.gameObject.AddComponent<SpriteAnimationComponent>();

                _spriteAnimation.mainImage = mainImage;
                _spriteAnimation.isRestrict = true;
                _spriteAnimation.OnInstantiate();
                // Each time the sprite sheet changes, the shader is reset and the colour histogram
                // is rebuilt from every frame of the sheet.
                _spriteAnimation.SpriteSheetUpdatedEvent += OnSpriteSheetUpdated;
            }

            return _spriteAnimation;
        }
    }

    /// <summary>
    /// Resets the shader and rebuilds the colour histogram when the sprite sheet changes.
    /// </summary>
    void OnSpriteSheetUpdated(object sender, EventArgs e)
    {
        Material mat = null;
        Texture tex = null;

        mainImage.GetDependencies(out mat, out tex);
        mat.shader = Shader.Find("zalveDor/Unlit/TransparentTint");

        ProcessImage(_spriteAnimation.sheetArray);
    }

    #endregion

    #region Main Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        // A simple map has no use for a sprite animation, so a leftover one is removed before the
        // base setup runs.
        if (touchMapType == TouchMapType.SIMPLE && _spriteAnimation != null)
            Destroy(_spriteAnimation);

        base.Awake();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // The map stays touchable even though it is hidden: it acts as an invisible hit mask.
        touchableWhenInvisible = true;
        visibleSelf = false;

        // Adds a hit-test helper that sends raycast hits on the image back to this map.
        mainImage.gameObject.AddComponent<TouchMapHitTest>().touchMap = this;
    }

    /// <summary>
    /// Processes the map textures.
    /// </summary>
    /// <param name="maps">Textures to process.</param>
    void ProcessImage(Texture[] maps)
    {        
        // Resetting numColors first empties the event list. ignoredColor is then capped to 0.
        numColors = 0;
        ignoredColor = 0;

        histColorKeys.Clear();
        histColorValues.Clear();

        // Textures that are not Texture2D are skipped without error.
        foreach (Texture tex in maps)
        {
            Texture2D perlinTexture = tex as Texture2D;

            if (perlinTexture != null)
            {
                foreach (Color pixel in perlinTexture.GetPixels())
                {
                    bool flag = true;

                    for (int i = 0; i < histColorKeys.Count; ++i)
                    {
                        // A pixel joins the first existing colour within the threshold, so the
                        // bucket keys depend on pixel order. Cost grows with pixels times distinct
                        // colours.
                        if (IsNear(pixel, histColorKeys[i]))
                        {
                            histColorValues[i]++;
                            flag = false;
                            break;
                        }
                    }

                    if (flag)
                    {
                        histColorKeys.Add(pixel);
                        histColorValues.Add(1);
                    }
                }
            }
        }

        // Keys and counts are sorted together; the flags passed here set the order, and the index
        // of each colour is its 1-based event number minus one.
        ComponentUtils.SortKeyValueLists(histColorKeys, histColorValues, true, true);

        // numColors stays 0 here, so no per-colour events exist until numColors is set after
        // processing.
        UpdateTriggers();
    }

    /// <summary>
    /// Determines whether the specified colors are similar enough or not.
    /// </summary>
    /// <returns><c>true</c> if the colors are similar enough; otherwise, <c>false</c>.</returns>
    /// <param name="c1">First color to compare.</param>
    /// <param name="c2">Second color to compare.</param>
    bool IsNear(Color c1, Color c2)
    {
        // Mean absolute difference of RGB, alpha ignored. With threshold 0.1, (0.2,0,0) and
        // (0,0,0) give 0.067 and match.
        float distance = (Mathf.Abs(c1.r - c2.r) +
                           Mathf.Abs(c1.g - c2.g) +
                           Mathf.Abs(c1.b - c2.b)) / 3;

        return distance <= treshold;
    }

    /// <summary>
    /// Updates the triggers.
    /// </summary>
    public void UpdateTriggers()
    {
        _eventsList = null;
    }

    /// <summary>
    /// Sets the map texture.
    /// </summary>
    /// <param name="texture">Texture.</param>
    /// <param name="imageData">Image data.</param>
    public void SetMapTexture(Texture texture, UserData imageData)
    {
        // The map is always treated as having alpha, whatever the caller passed.
        imageData.hasAlpha = true;

        mainImage.Init(texture, imageData);
        
        Material mat = null;
        Texture tex = null;

        mainImage.GetDependencies(out mat, out tex);
        mat.shader = Shader.Find("zalveDor/Unlit/TransparentTint");

        this.ProcessImage(new Texture[]{ texture });
    }

    /// <summary>
    /// Determines whether the touch falls on a valid color of the map.
    /// </summary>
    /// <returns><c>true</c> if a valid color is touched; otherwise, <c>false</c>.</returns>
    /// <param name="hit">Touch point.</param>
    /// <param name="triggerTouch">If set to <c>true</c> trigger touch.</param>
    public bool IsTouchInMap(RaycastHit hit, bool triggerTouch = true)
    {
        bool result = false;

        Texture2D perlinTexture = mainImage.texture as Texture2D;
        // The hit UV is mapped through the image tiling and offset so it samples the same texel
        // that is drawn.
        Vector2 texCoord = Vector2.Scale(hit.textureCoord, mainImage.tiling) + mainImage.offset;
        
        if (perlinTexture != null)
        {
            // Bilinear sampling can blend neighbouring regions at edges, which the threshold may
            // or may not match.
            Color pixelColor = perlinTexture.GetPixelBilinear(texCoord.x, texCoord.y);
            
            // Only the first numColors histogram entries can be hit; the first match within the
            // threshold wins.
            for (int i = 0; i < numColors; ++i)
            {
                if (i + 1 != ignoredColor && IsNear(pixelColor, histColorKeys[i]))
                {
                    // Stored 1-based to match the event name and ignoredColor.
                    touchedColorIndex = i + 1;
                    touchedColor = histColorKeys[i];
                    
                    if (triggerTouch)
                    {
                        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
                        // The per-colour event is raised first, then the general mask-touched
                        // event.
                        RaiseEvent(GetEventName(i));
                        RaiseEvent(maskTouchedInvoker);
                        
                        UnifyDebugger.Log(GetEventName(i));
                    }

                    result = true;
                    break;
                }
            }            
        }
        return result;
    }

    /// <summary>
    /// Tests a touch against the map.
    /// </summary>
    /// <returns><c>true</c> if TouchMap processed the touch; otherwise, <c>false</c>.</returns>
    /// <param name="hit">Hit.</param>
    public bool TouchMapHitTest(RaycastHit hit)
    {
        // A touch is reported as handled only on a valid colour and when blocking is on; events
        // are still raised when blocking is off.
        return IsTouchInMap(hit, true) && blockTouches;
    }

    /// <summary>
    /// Gets the name of the event.
    /// </summary>
    /// <returns>The event name.</returns>
    /// <param name="i">The color index.</param>
    string GetEventName(int i)
    {
        return evTouchedColor + " #" + (i + 1);
    }

    /// <summary>
    /// Resets Component back to initial state.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
    }

    /// <summary>
    /// Gets the name of this model.
    /// </summary>
    public override string name { get { return "Touch Map"; } }

    /// <summary>
    /// Raised when instantiateing for the first time in Unity.
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();

        mainImage.Reset();

        if (_spriteAnimation != null)
            _spriteAnimation.OnInstantiate();
    }

    /// <summary>
    /// Gets the SublimeModel image.
    /// </summary>
    /// <returns>The SublimeModel image.</returns>
    public override Texture GetMainTexture()
    {
        return mainImage.texture;
    }

    public override BoxCollider GetMainCollider()
    {
        return null;
    }

    /// <summary>
    /// Updates the collider.
    /// </summary>
    public override void UpdateCollider()
    {
        if (_spriteAnimation != null)
            _spriteAnimation.UpdateCollider();
    }

    /// <summary>
    /// Gets the size of the SublimeModel.
    /// </summary>
    /// <returns>The SublimeModel size.</returns>
    public override Vector2 GetMainSize()
    {
        return mainImage.currentSize;
    }

    /// <summary>
    /// Raised when reverting to last saved state in Unity Editor.
    /// </summary>
    public override void OnRevert()
    {
        mainImage.Reset();

        if (_spriteAnimation != null)
            _spriteAnimation.OnRevert();
    }

    /// <summary>
    /// Raised when the component has been clusterized.
    /// </summary>
    public override void OnCluster()
    {
        if (_spriteAnimation != null)
            _spriteAnimation.OnCluster();
    }

    #endregion

    #region Extra Methods

    /// <summary>
    /// Hides the child colliders.
    /// </summary>
    protected override void HideColliders_Child()
    {
        mainImage.GetComponent<Collider>().enabled = touchableInHierarchy;

        if(_spriteAnimation != null)
            _spriteAnimation.touchableSelf = touchableInHierarchy;
    }

    /// <summary>
    /// Hides the meshes.
    /// </summary>
    protected override void HideMeshes()
    {
        mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;

        if (_spriteAnimation != null)
            _spriteAnimation.visibleSelf = visibleInHierarchy;
    }

    #endregion

    #region Inheritance Properties

    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
                _actionsList = new Dictionary<string, Action>(base.actionsList);
            return _actionsList;
        }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

                // Adds one placeholder event per current colour. Add throws if the base list
                // already has a key with the same name.
                for (int i = 0; i < numColors; ++i)
                    _eventsList.Add(GetEventName(i), null);
            }

            return _eventsList;
        }
    }

    #endregion
}

/*
 * Shows one picture on a page with an optional credit text and label text beside it, each with an
 * optional background quad, and lets the picture zoom in and out. Each public property setter
 * stores its serialized field and at once pushes the value to the child objects: mainImage,
 * creditMesh and labelMesh. Credit and label setters then rerun the layout methods, which place
 * the text from mainImage.currentSize. ZoomIn and ZoomOut start iTween scale and move tweens;
 * every tween frame calls iTweenUpdate to re-place the texts, and the end of a zoom-out raises the
 * exit event. Events are raised twice, once by name through RaiseEvent and once through the
 * private invoker delegate.
 */
using UnityEngine;
using System.Collections;

public class ImageComponent : BaseComponent
{
    #region SuperTrigger Event Names and Description

    /// <summary>
    /// The public readonly names are the keys added to eventsList and passed to RaiseEvent. The
    /// private consts repeat the same text because attribute arguments must be compile-time
    /// constants.
    /// </summary>
    public static readonly string evImageTouched = "Image Touched";
    private const string imageTouchedEventName = "Image Touched";
    private const string imageTouchedEventDesc = "Description for the <b>Image Touched</b> event.";

    public static readonly string evZoomEntered = "Zoom Entered";
    private const string zoomEnteredEventName = "Zoom Entered";
    private const string zoomEnteredEventDesc = "Description for the <b>Zoom Entered</b> event.";

    public static readonly string evZoomExited = "Zoom Exited";
    private const string zoomExitedEventName = "Zoom Exited";
    private const string zoomExitedEventDesc = "Description for the <b>Zoom Exited</b> event.";

    #endregion

    #region SuperTrigger Property Names and Description

    /// <summary>
    /// Display names and descriptions read by the SuperTriggerProperty attributes on the matching
    /// public properties below.
    /// </summary>
    private const string originalSizePropertyName = "Original Size";
    private const string originalSizePropertyDesc = "Description for the <b>Original Size</b> property.";
    private const string viewSizePropertyName = "View Size";
    private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";
    private const string creditsPropertyName = "Credits";
    private const string creditsPropertyDesc = "Description for the <b>Credits</b> property.";
    private const string creditPositionPropertyName = "Credit Position";
    private const string creditPositionPropertyDesc = "Description for the <b>Credit Position</b> property.";
    private const string creditPositionSubPropertyName = "Credit Position Sub";
    private const string creditPositionSubPropertyDesc = "Description for the <b>Credit Position Sub</b> property.";
    private const string creditBGTypePropertyName = "Credit BG Type";
    private const string creditBGTypePropertyDesc = "Description for the <b>Credit BG Type</b> property.";
    private const string labelPropertyName = "Label";
    private const string labelPropertyDesc = "Description for the <b>Label</b> property.";
    private const string labelPositionPropertyName = "Label Position";
    private const string labelPositionPropertyDesc = "Description for the <b>Label Position</b> property.";
    private const string labelPositionSubPropertyName = "Label Position Sub";
    private const string labelPositionSubPropertyDesc = "Description for the <b>Label Position Sub</b> property.";
    private const string labelBGTypePropertyName = "Label BG Type";
    private const string labelBGTypePropertyDesc = "Description for the <b>Label BG Type</b> property.";
    private const string useExifPropertyName = "Use Exif";
    private const string useExifPropertyDesc = "Description for the <b>Use Exif</b> property.";
    private const string zoomTypePropertyName = "Zoom Type";
    private const string zoomTypePropertyDesc = "Description for the <b>Zoom Type</b> property.";
    private const string zoomSizePropertyName = "Zoom Size";
    private const string zoomSizePropertyDesc = "Description for the <b>Zoom Size</b> property.";
    private const string zoomTimePropertyName = "Zoom Time";
    private const string zoomTimePropertyDesc = "Description for the <b>Zoom Time</b> property.";
    private const string zoomPositionPropertyName = "Zoom Position";
    private const string zoomPositionPropertyDesc = "Description for the <b>Zoom Position</b> property.";
    private const string touchMapPropertyName = "Touch Map";
    private const string touchMapPropertyDesc = "Description for the <b>Touch Map</b> property.";
    private const string mainTexturePropertyName = "Main Texture";
    private const string mainTexturePropertyDesc = "Description for the <b>Main Texture</b> property.";

    #endregion

    #region SuperTrigger Action Names and Description

    /// <summary>
    /// Only Zoom In, Zoom Out and Zoom Switch are added as keys in actionsList. Zoom Reset and Set
    /// Texture appear only through their attributes.
    /// </summary>
    private const string ZoomInActionName = "Zoom In";
    private const string ZoomInActionDesc = "Description for the <b>Zoom In</b> action.";

    private const string ZoomOutActionName = "Zoom Out";
    private const string ZoomOutActionDesc = "Description for the <b>Zoom Out</b> action.";

    private const string ZoomSwitchActionName = "Zoom Switch";
    private const string ZoomSwitchActionDesc = "Description for the <b>Zoom Switch</b> action.";

    private const string ZoomResetActionName = "Zoom Reset";
    private const string ZoomResetActionDesc = "Description for the <b>Zoom Reset</b> action.";

    private const string setTextureActionName = "Set Texture";
    private const string setTextureActionDesc = "Description for the <b>Set Texture</b> action.";
    /// <summary>
    /// Third attribute argument, giving the label for the single Texture parameter of
    /// SetTextureAction.
    /// </summary>
    private const string setTextureActionParam0 = "Main Texture";

    #endregion

    #region Serialized Variables

    /// <summary>
    /// Image edge the credit sits on. LEFT and RIGHT also turn the text by 90 and 270 degrees in
    /// UpdateCreditPosition.
    /// </summary>
    public enum CreditPosition { TOP, BOTTOM, LEFT, RIGHT }

    /// <summary>
    /// The fields are serialized but hidden from the default inspector. Code should write them
    /// through the public properties so the child meshes and layout stay in step.
    /// </summary>
    [SerializeField, HideInInspector]
    private CreditPosition _creditPosition = CreditPosition.TOP;

    /// <summary>
    /// Placement along the chosen edge. On the turned LEFT and RIGHT credit edges, LEFT and RIGHT
    /// follow the turned text direction, not the screen.
    /// </summary>
    public enum WordPosition { LEFT, CENTER, RIGHT }

    [SerializeField, HideInInspector]
    private bool _useExif = false;

    /// <summary>
    /// The originalSize setter copies this into mainImage.currentSize only. Zoom and view sizing
    /// read mainImage.originalSize instead.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    Vector2 _originalSize = new Vector2(300f, 300f);

    /// <summary>
    /// Multiplier on mainImage.originalSize that gives the resting size. ZoomOut and ZoomReset both
    /// return to originalSize * viewSize.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _viewSize = 1;

    [SerializeField, HideInInspector]
    private string _credits = string.Empty;

    [SerializeField, HideInInspector]
    private WordPosition _creditPositionSub = WordPosition.CENTER;

    /// <summary>
    /// NO turns the background renderer off in HideMeshes. WORD sizes the background to the text.
    /// LINE stretches it along the whole image edge.
    /// </summary>
    public enum BGType { NO, WORD, LINE }

    [SerializeField, HideInInspector]
    private BGType _creditBGType = BGType.WORD;

    [SerializeField, HideInInspector]
    private string _label = string.Empty;

    /// <summary>
    /// UNDER puts the label below the image with a 10 unit gap. OVER anchors the label's bottom on
    /// the image's bottom edge, so it overlaps the picture.
    /// </summary>
    public enum LabelPosition { OVER, UNDER }

    [SerializeField, HideInInspector]
    private LabelPosition _labelPosition = LabelPosition.UNDER;

    [SerializeField, HideInInspector]
    private WordPosition _labelPositionSub = WordPosition.CENTER;

    [SerializeField, HideInInspector]
    private BGType _labelBGType = BGType.WORD;

    /// <summary>
    /// NO makes ZoomIn and ZoomOut return at once. NORMAL scales by zoomSize and moves to
    /// zoomPosition in local space. FULLSCREEN fits the image to the camera view.
    /// </summary>
    public enum ZoomType { NO, NORMAL, FULLSCREEN }

    [SerializeField, HideInInspector]
    private ZoomType _zoomType = ZoomType.NO;

    /// <summary>
    /// NORMAL zoom target size is mainImage.originalSize * this. For example, 300x300 with 2
    /// becomes 600x600.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _zoomSize = 1;

    /// <summary>
    /// Tween duration in seconds, passed to iTween as "time". Only the property setter clamps it to
    /// a minimum of 0.1.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _zoomTime = 1;

    /// <summary>
    /// Local x and y target for NORMAL zoom. z is always taken from originalPosition.
    /// </summary>
    [SerializeField, HideInInspector]
    private Vector2 _zoomPosition = Vector2.zero;

    [SerializeField, HideInInspector]
    private Texture _touchMap;

    /// <summary>
    /// Last font tints, kept so Reset can reapply them and derive the inverted background tints.
    /// </summary>
    [HideInInspector]
    public Color labelColor = Color.white, creditColor = Color.white;

    #endregion

    #region SuperTrigger Event Invokers

    /// <summary>
    /// Handlers added through imageTouchedEvent are stored in this delegate, which OnImageTouch
    /// hands to RaiseEvent.
    /// </summary>
    event System.EventHandler<System.EventArgs> imageTouchedInvoker;
    [SuperTriggerEvent(imageTouchedEventName, imageTouchedEventDesc)]
    public event System.EventHandler<System.EventArgs> imageTouchedEvent
    {
        add
        {
            imageTouchedInvoker += value;
        }
        remove
        {
            imageTouchedInvoker -= value;
        }
    }

    /// <summary>
    /// Backing delegate for zoomEnteredEvent, raised by ZoomIn as soon as the tweens start.
    /// </summary>
    event System.EventHandler<System.EventArgs> zoomEnteredInvoker;
    [SuperTriggerEvent(zoomEnteredEventName, zoomEnteredEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomEnteredEvent
    {
        add
        {
            zoomEnteredInvoker += value;
        }
        remove
        {
            zoomEnteredInvoker -= value;
        }
    }

    /// <summary>
    /// Backing delegate for zoomExitedEvent, raised from iTweenComplete only after the zoom-out
    /// move finishes.
    /// </summary>
    event System.EventHandler<System.EventArgs> zoomExitedInvoker;
    [SuperTriggerEvent(zoomExitedEventName, zoomExitedEventDesc)]
    public event System.EventHandler<System.EventArgs> zoomExitedEvent
    {
        add
        {
            zoomExitedInvoker += value;
        }
        remove
        {
            zoomExitedInvoker -= value;
        }
    }

    #endregion

    #region Unserialized Variables

    /// <summary>
    /// Layout, zoom, Start and HideMeshes dereference the six Image3D and TextMesh children without
    /// null checks. They must be assigned before Start or any setter runs.
    /// </summary>
    public Image3D mainImage, creditBG, labelBG, fullscreenBG;
    public TextMesh creditMesh, labelMesh;
    public Texture defaultBlack, defaultWhite;
    /// <summary>
    /// Set by OnCluster to the manager on the first group's object. It is null while the component
    /// is not grouped.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    SimpleImageGroupingManager groupManager;

    /// <summary>
    /// Local position captured in Start and CloneImage. ZoomOut and ZoomReset move back here, and
    /// NORMAL zoom keeps its z.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// True from ZoomIn until ZoomOut or ZoomReset. It blocks a second ZoomIn and picks the branch
    /// in ZoomSwitch.
    /// </summary>
    private bool zooned = false;

    /// <summary>
    /// Writing this field directly skips HideMeshes. Use the creditLabelVisible property to refresh
    /// the renderers.
    /// </summary>
    public bool _creditLabelVisible = true;

    #endregion

    #region overriden functions

    /// <summary>
    /// Setting visibility refreshes renderers and colliders, then raises the show or hide event in
    /// both forms. In play mode, a visible, managed, grouped image also calls
    /// groupManager.HideImages with itself.
    /// </summary>
    public override bool visibleSelf
    {
        get { return _visible; }

        set
        {
            _visible = value;
            HideMeshes();
            HideColliders();
            RaiseEvent(value ? evComponentShowed : evComponentHid);
            RaiseEvent(value ? componentShowedInvoker : componentHidInvoker);

            if (value && isManagedProperty &&
                groupManager != null && Application.isPlaying)
            {
                groupManager.HideImages(this);
            }
        }
    }

    /// <summary>
    /// Writes mainImage.currentSize directly, without viewSize, and leaves mainImage.originalSize
    /// unchanged.
    /// </summary>
    [SuperTriggerProperty(originalSizePropertyName, originalSizePropertyDesc)]
    public Vector2 originalSize
    {
        set
        {
            Vector2 v = value;
            this.mainImage.currentSize = v;
            _originalSize = v;
        }
        get { return _originalSize; }
    }

    /// <summary>
    /// Resizes the picture to mainImage.originalSize * value. For example, 400x200 at 0.5 gives
    /// 200x100. Credit and label are not re-laid out here.
    /// </summary>
    [SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
    public float viewSize
    {
        set
        {
            _viewSize = value;
            this.mainImage.currentSize = this.mainImage.originalSize * value;
        }

        get
        {
            return _viewSize;
        }
    }

    /// <summary>
    /// The text is set before UpdateCreditPosition because the layout measures the renderer bounds
    /// of the new text.
    /// </summary>
    [SuperTriggerProperty(creditsPropertyName, creditsPropertyDesc)]
    public string credits
    {
        set
        {
            string s = value;
            this.creditMesh.text = s;
            _credits = s;

            UpdateCreditPosition();
        }

        get
        {
            return _credits;
        }
    }

    /// <summary>
    /// Each credit placement setter stores first and then re-lays out, since UpdateCreditPosition
    /// reads the stored values through the properties.
    /// </summary>
    [SuperTriggerProperty(creditPositionPropertyName, creditPositionPropertyDesc)]
    public CreditPosition creditPosition
    {
        set
        {
            _creditPosition = value;

            UpdateCreditPosition();
        }

        get
        {
            return _creditPosition;
        }
    }

    [SuperTriggerProperty(creditPositionSubPropertyName, creditPositionSubPropertyDesc)]
    public WordPosition creditPositionSub
    {
        set
        {
            _creditPositionSub = value;

            UpdateCreditPosition();
        }

        get
        {
            return _creditPositionSub;
        }
    }

    [SuperTriggerProperty(creditBGTypePropertyName, creditBGTypePropertyDesc)]
    public BGType creditBGType
    {
        set
        {
            _creditBGType = value;

            UpdateCreditPosition();
        }

        get
        {
            return _creditBGType;
        }
    }

    /// <summary>
    /// Same order as credits: assign the text, then lay out from its new bounds.
    /// </summary>
    [SuperTriggerProperty(labelPropertyName, labelPropertyDesc)]
    public string label
    {
        set
        {
            string s = value;
            this.labelMesh.text = s;
            _label = s;

            UpdateLabelPosition();
        }

        get
        {
            return _label;
        }
    }

    [SuperTriggerProperty(labelPositionPropertyName, labelPositionPropertyDesc)]
    public LabelPosition labelPosition
    {
        set
        {
            _labelPosition = value;

            UpdateLabelPosition();
        }

        get
        {
            return _labelPosition;
        }
    }

    [SuperTriggerProperty(labelPositionSubPropertyName, labelPositionSubPropertyDesc)]
    public WordPosition labelPositionSub
    {
        set
        {
            _labelPositionSub = value;

            UpdateLabelPosition();
        }

        get
        {
            return _labelPositionSub;
        }
    }

    [SuperTriggerProperty(labelBGTypePropertyName, labelBGTypePropertyDesc)]
    public BGType labelBGType
    {
        set
        {
            _labelBGType = value;

            UpdateLabelPosition();
        }

        get
        {
            return _labelBGType;
        }
    }

    [SuperTriggerProperty(useExifPropertyName, useExifPropertyDesc)]
    public bool useExif
    {
        set
        {
            _useExif = value;
        }

        get
        {
            return _useExif;
        }
    }

    /// <summary>
    /// If this is set to NO while zoomed, ZoomOut returns early. Only ZoomReset then restores size
    /// and position.
    /// </summary>
    [SuperTriggerProperty(zoomTypePropertyName, zoomTypePropertyDesc)]
    public ZoomType zoomType
    {
        set
        {
            _zoomType = value;
        }

        get
        {
            return _zoomType;
        }
    }

    [SuperTriggerProperty(zoomSizePropertyName, zoomSizePropertyDesc)]
    public float zoomSize
    {
        set
        {
            _zoomSize = value;
        }

        get
        {
            return _zoomSize;
        }
    }

    /// <summary>
    /// Values below 0.1 are raised to it, so 0 gives a 0.1 second tween.
    /// </summary>
    [SuperTriggerProperty(zoomTimePropertyName, zoomTimePropertyDesc)]
    public float zoomTime
    {
        set
        {
            _zoomTime = Mathf.Max(value, 0.1f);
        }

        get
        {
            return _zoomTime;
        }
    }

    [SuperTriggerProperty(zoomPositionPropertyName, zoomPositionPropertyDesc)]
    public Vector2 zoomPosition
    {
        set
        {
            _zoomPosition = value;
        }

        get
        {
            return _zoomPosition;
        }
    }

    [SuperTriggerProperty(touchMapPropertyName, touchMapPropertyDesc)]
    public Texture touchMap
    {
        set
        {
            _touchMap = value;
        }

        get
        {
            return _touchMap;
        }
    }

    /// <summary>
    /// Goes straight to mainImage.texture. Unlike SetTextureAction, it does not call
    /// mainImage.Reset afterwards.
    /// </summary>
    [SuperTriggerProperty(mainTexturePropertyName, mainTexturePropertyDesc)]
    public Texture mainTexture
    {
        set
        {
            this.mainImage.texture = value;
        }

        get
        {
            return this.mainImage.texture;
        }
    }

    [SuperTriggerAction(ZoomInActionName, ZoomInActionDesc)]
    public void ZoomIn()
    {
        // Disabled zoom or an existing zoom leaves everything untouched, so repeated calls do not
        // stack tweens.
        if (zoomType == ZoomType.NO || zooned) return;

        Hashtable hash = new Hashtable();

        Vector3 zoomScale;
        Vector3 zoomPos;

        if (zoomType == ZoomType.FULLSCREEN)
        {
            // A missing camera logs and returns before any state changes, so zooned stays false.
            if (AppController.mainCameraInUse == null)
            {
                UnifyDebugger.LogError("Camera main is null");
                return;
            }

            // Configured view size for the page orientation given by isHPage.
            Vector2 camSize = isHPage ? AppController.CameraHorizontalSize : AppController.CameraVerticalSize;
            // Visible area of the orthographic camera: height is 2 * orthographicSize and width is
            // aspect times that height.
            Vector2 camRealSize = new Vector2(AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2, AppController.mainCameraInUse.orthographicSize * 2);

            // Outside the editor, a device view narrower than the configured width fits to the
            // real camera area instead.
            if (!Application.isEditor && camRealSize.x < camSize.x)
            {
                camSize = camRealSize;
            }

            float camAspect = camSize.x / camSize.y;

            float zoomTemp;
            // The image fits by width when its aspect is at least the camera's, otherwise by
            // height. With camSize 1024x768 and originalSize 400x200 on the width branch, zoomTemp
            // is 2.56.
            if (mainImage.aspect >= camAspect)
            {
                zoomTemp = camSize.x / mainImage.originalSize.x;
            }
            else
            {
                zoomTemp = camSize.y / mainImage.originalSize.y;
            }

            // The Vector2 result converts to a Vector3 with z 0, so z is set to 1 to keep the
            // scale from going flat. The 2.56 example gives 1024x512x1.
            zoomScale = mainImage.originalSize * zoomTemp;
            zoomScale.z = 1;

            // Fullscreen moves in world space, because "islocal" is false below, to the camera
            // position offset 50 units on z.
            zoomPos = AppController.mainCameraInUse.transform.position;
            zoomPos.z += 50;

            // The backdrop is switched on and sized to twice camSize.
            fullscreenBG.gameObject.SetActive(true);
            fullscreenBG.currentSize = camSize * 2;
        }
        else
        {
            // NORMAL zoom: size comes from zoomSize, and the position comes from zoomPosition x
            // and y with the resting z.
            zoomScale = mainImage.originalSize * zoomSize;
            zoomScale.z = 1;

            Vector2 pos = zoomPosition;
            zoomPos = new Vector3(pos.x, zoomPosition.y, originalPosition.z);
        }

        // One Hashtable is reused, so it is cleared before each tween's arguments are added.
        hash.Clear();
        hash.Add("scale", zoomScale);
        hash.Add("time", zoomTime);
        hash.Add("islocal", true);

        iTween.ScaleTo(mainImage.gameObject, hash);

        hash.Clear();
        hash.Add("position", zoomPos);
        hash.Add("time", zoomTime);
        hash.Add("islocal", zoomType != ZoomType.FULLSCREEN);
        // iTween calls iTweenUpdate on this object every frame of the move, so the credit and
        // label follow the growing image.
        hash.Add("onupdate", "iTweenUpdate");
        iTween.MoveTo(gameObject, hash);

        // The state flips and the entered event fires at the start of the tween, not when it ends.
        zooned = true;
        RaiseEvent(evZoomEntered);
        RaiseEvent(zoomEnteredInvoker);
    }

    [SuperTriggerAction(ZoomOutActionName, ZoomOutActionDesc)]
    public void ZoomOut()
    {
        // Returns early if zoom is disabled or the image is not zoomed.
        if (zoomType == ZoomType.NO || !zooned) return;

        Hashtable hash = new Hashtable();

        hash.Clear();
        // Only the x and y keys are given, so the tween leaves the z scale as it is and returns to
        // originalSize * viewSize.
        hash.Add("x", mainImage.originalSize.x * viewSize);
        hash.Add("y", mainImage.originalSize.y * viewSize);
        hash.Add("time", zoomTime);
        hash.Add("islocal", true);

        iTween.ScaleTo(mainImage.gameObject, hash);

        hash.Clear();
        hash.Add("position", originalPosition);
        hash.Add("time", zoomTime);
        hash.Add("islocal", true);
        hash.Add("onupdate", "iTweenUpdate");
        // The exited event waits for the move to finish through iTweenComplete.
        hash.Add("oncomplete", "iTweenComplete");
        iTween.MoveTo(gameObject, hash);

        // The fullscreen backdrop is hidden at once, while the image is still shrinking.
        if (zoomType == ZoomType.FULLSCREEN)
        {
            fullscreenBG.gameObject.SetActive(false);
        }

        // Cleared before the tween ends, so a ZoomSwitch during the shrink starts a new ZoomIn.
        zooned = false;
    }

    [SuperTriggerAction(ZoomSwitchActionName, ZoomSwitchActionDesc)]
    public void ZoomSwitch()
    {
        // Toggles on zooned alone. With ZoomType.NO both branches return without effect.
        if (!zooned) ZoomIn();
        else ZoomOut();
    }

    [SuperTriggerAction(ZoomResetActionName, ZoomResetActionDesc)]
    public void ZoomReset()
    {
        // Instant restore with no tween. The move uses time 0. The backdrop is hidden whatever the
        // zoom type, and no events are raised.
        mainImage.currentSize = mainImage.originalSize * viewSize;
        iTween.MoveUpdate(gameObject, iTween.Hash("position", originalPosition, "islocal", true, "time", 0f));
        fullscreenBG.gameObject.SetActive(false);
        zooned = false;
    }

    [SuperTriggerAction(setTextureActionName, setTextureActionDesc, setTextureActionParam0)]
    public void SetTextureAction(Texture value)
    {
        // The texture is assigned before mainImage.Reset so the reset works with the new picture.
        mainImage.texture = value;
        mainImage.Reset();
    }

    /// <summary>
    /// Shows or hides both texts and their backgrounds through HideMeshes without touching the main
    /// picture.
    /// </summary>
    public bool creditLabelVisible
    {
        get { return _creditLabelVisible; }
        set
        {
            _creditLabelVisible = value;
            HideMeshes();
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        // The backdrop gets the mask effect and starts inactive until a fullscreen zoom turns it
        // on.
        fullscreenBG.SetEffects(Image3D.EfxType.MASK);
        fullscreenBG.gameObject.SetActive(false);
        // The resting position is captured once here. Moving the component later without
        // CloneImage leaves zoom returning to this point.
        originalPosition = this.transform.localPosition;
        // mainImage must carry a SolnonexButtonBase; if it is absent, GetComponent returns null
        // and this subscription throws.
        mainImage.GetComponent<SolnonexButtonBase>().Activate += OnImageTouch;
    }

    void OnImageTouch(object sender, System.EventArgs e)
    {
        // A touch is reported as a COMPLETED access first, then raised as the touched event in
        // both forms.
        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
        RaiseEvent(evImageTouched);
        RaiseEvent(imageTouchedInvoker);
    }

    /// <summary>
    /// Set the image texture.
    /// </summary>
    public void SetTexture(Texture texture, UserData imageData)
    {
        // Hands both the texture and its data to mainImage.Init, which decides how they are
        // applied.
        mainImage.Init(texture, imageData);
    }

    public void UpdateCreditFont(Font creditFont, int fontSize, Color fontColor)
    {
        creditColor = fontColor;
        UpdateFont(creditFont, fontSize, fontColor, creditMesh, creditBG);
    }

    public void UpdateLabelFont(Font labelFont, int fontSize, Color fontColor)
    {
        labelColor = fontColor;
        UpdateFont(labelFont, fontSize, fontColor, labelMesh, labelBG);
    }

    /// <summary>
    /// A new Material is made from the font's material only when the font changes, so repeated
    /// calls with the same font create none. The background tint is white minus the font colour
    /// with alpha 0.7; for example, font (1, 0.8, 0) gives (0, 0.2, 1, 0.7).
    /// </summary>
    void UpdateFont(Font font, int fontSize, Color fontColor, TextMesh textMesh, Image3D background)
    {
        if (font != textMesh.font)
        {
            textMesh.font = font;
            textMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
        }
        textMesh.fontSize = fontSize;
        textMesh.gameObject.GetComponent<ImageEfxBehaviour>().tint = fontColor;
        Color bgTint = Color.white - fontColor;
        bgTint.a = 0.7f;
        background.gameObject.GetComponent<ImageEfxBehaviour>().tint = bgTint;
    }

    void UpdateCreditPosition()
    {
        // Starts from the current local position so z and any unchanged axis are kept.
        Vector3 creditLocalPos = creditMesh.transform.localPosition;
        // Offset that recentres a LINE background on the image edge. The other BG types ignore it.
        Vector3 creditHPos = Vector3.zero;
        Vector3 creditLocalEulerAngle = creditMesh.transform.localEulerAngles;

        TextAnchor anchor = TextAnchor.UpperCenter;
        TextAlignment alignment = TextAlignment.Center;

        float imageSize = 0f;

        // The first bounds use the text's current rotation and give the world centre. The second
        // are measured with rotation briefly zeroed, so size.x is the text length and size.y its
        // height on any edge. Rotation is then restored.
        Bounds creditMainBounds = creditMesh.GetComponent<Renderer>().bounds;
        Vector3 creditEuler = creditMesh.transform.eulerAngles;
        creditMesh.transform.eulerAngles = Vector3.zero;
        Bounds creditMesgBounds = creditMesh.GetComponent<Renderer>().bounds;
        creditMesh.transform.eulerAngles = creditEuler;

        switch (creditPosition)
        {
            // TOP keeps the text upright with its upper anchor on the top edge, so it hangs down
            // into the image.
            case CreditPosition.TOP:
                creditLocalEulerAngle.z = 0;
                imageSize = mainImage.currentSize.x;
                switch (creditPositionSub)
                {
                    case WordPosition.LEFT:
                        creditLocalPos.x = -mainImage.currentSize.x / 2;
                        creditLocalPos.y = mainImage.currentSize.y / 2;
                        // The LINE bar's centre moves from the text centre to the image centre.
                        // With width 300 and text 100, the text centre is at -100 and the offset
                        // 100 brings it to 0.
                        creditHPos.x = (mainImage.currentSize.x - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        creditLocalPos.x = 0;
                        creditLocalPos.y = mainImage.currentSize.y / 2;
                        creditHPos.x = 0;
                        anchor = TextAnchor.UpperCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        creditLocalPos.x = mainImage.currentSize.x / 2;
                        creditLocalPos.y = mainImage.currentSize.y / 2;
                        creditHPos.x = -(mainImage.currentSize.x - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
            // BOTTOM mirrors TOP with lower anchors on the bottom edge, so the text sits up inside
            // the image.
            case CreditPosition.BOTTOM:
                creditLocalEulerAngle.z = 0;
                imageSize = mainImage.currentSize.x;
                switch (creditPositionSub)
                {
                    case WordPosition.LEFT:
                        creditLocalPos.x = -mainImage.currentSize.x / 2;
                        creditLocalPos.y = -mainImage.currentSize.y / 2;
                        creditHPos.x = (mainImage.currentSize.x - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.LowerLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        creditLocalPos.x = 0;
                        creditLocalPos.y = -mainImage.currentSize.y / 2;
                        creditHPos.x = 0;
                        anchor = TextAnchor.LowerCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        creditLocalPos.x = mainImage.currentSize.x / 2;
                        creditLocalPos.y = -mainImage.currentSize.y / 2;
                        creditHPos.x = -(mainImage.currentSize.x - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.LowerRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
            // LEFT turns the text 90 degrees onto the left edge. The sub position then runs along
            // y, with sub LEFT at the bottom, and the bar length is the image height.
            case CreditPosition.LEFT:
                creditLocalEulerAngle.z = 90;
                imageSize = mainImage.currentSize.y;
                switch (creditPositionSub)
                {
                    case WordPosition.LEFT:
                        creditLocalPos.x = -mainImage.currentSize.x / 2;
                        creditLocalPos.y = -mainImage.currentSize.y / 2;
                        creditHPos.y = (mainImage.currentSize.y - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        creditLocalPos.x = -mainImage.currentSize.x / 2;
                        creditLocalPos.y = 0;
                        creditHPos.y = 0;
                        anchor = TextAnchor.UpperCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        creditLocalPos.x = -mainImage.currentSize.x / 2;
                        creditLocalPos.y = mainImage.currentSize.y / 2;
                        creditHPos.y = -(mainImage.currentSize.y - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
            // RIGHT turns the text 270 degrees onto the right edge, so sub LEFT is at the top and
            // sub RIGHT at the bottom.
            case CreditPosition.RIGHT:
                creditLocalEulerAngle.z = 270;
                imageSize = mainImage.currentSize.y;
                switch (creditPositionSub)
                {
                    case WordPosition.LEFT:
                        creditLocalPos.x = mainImage.currentSize.x / 2;
                        creditLocalPos.y = mainImage.currentSize.y / 2;
                        creditHPos.y = -(mainImage.currentSize.y - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        creditLocalPos.x = mainImage.currentSize.x / 2;
                        creditLocalPos.y = 0;
                        creditHPos.y = 0;
                        anchor = TextAnchor.UpperCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        creditLocalPos.x = mainImage.currentSize.x / 2;
                        creditLocalPos.y = -mainImage.currentSize.y / 2;
                        creditHPos.y = (mainImage.currentSize.y - creditMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
        }

        creditMesh.transform.localPosition = creditLocalPos;
        creditMesh.transform.localEulerAngles = creditLocalEulerAngle;

        creditMesh.anchor = anchor;
        creditMesh.alignment = alignment;

        if (creditBGType != BGType.NO)
        {
            if (creditBGType == BGType.WORD)
            {
                // WORD centres the background on the text, 10 units further along z. Its world
                // size is divided by the component scale to get a local scale.
                creditBG.transform.position = creditMainBounds.center + new Vector3(0, 0, 10);
                creditBG.transform.localEulerAngles = creditLocalEulerAngle;
                // The scale step is skipped when either scale axis is not positive, which avoids
                // dividing by zero.
                if (scale.x > 0 && scale.y > 0)
                {
                    creditBG.transform.localScale = new Vector3(creditMesgBounds.size.x / scale.x, creditMesgBounds.size.y / scale.y, 1);
                }
            }
            else if (creditBGType == BGType.LINE)
            {
                creditBG.transform.position = creditMainBounds.center + new Vector3(0, 0, 10);
                // LINE adds the edge offset, then stretches the bar to imageSize along the text
                // and to the text height across it.
                creditBG.transform.position += creditHPos;
                creditBG.transform.localEulerAngles = creditLocalEulerAngle;

                if (scale.x > 0 && scale.y > 0)
                {
                    creditBG.transform.localScale = new Vector3(imageSize / scale.x, creditMesgBounds.size.y / scale.y, 1);
                }
            }
        }

        // Renderers are refreshed so a background appears or disappears with the chosen BG type.
        HideMeshes();
    }

    void UpdateLabelPosition()
    {
        Vector3 labelLocalPos = labelMesh.transform.localPosition;
        Vector3 labelHPos = Vector3.zero;
        TextAnchor anchor = TextAnchor.UpperCenter;
        TextAlignment alignment = TextAlignment.Center;

        // Same two measurements as in the credit layout: the world centre as rotated, and the
        // unrotated size.
        Bounds labelMainBounds = labelMesh.GetComponent<Renderer>().bounds;
        Vector3 labelEuler = labelMesh.transform.eulerAngles;
        labelMesh.transform.eulerAngles = Vector3.zero;
        Bounds labelMesgBounds = labelMesh.GetComponent<Renderer>().bounds;
        labelMesh.transform.eulerAngles = labelEuler;

        switch (labelPosition)
        {
            case LabelPosition.UNDER:
                // The upper anchor 10 units below the bottom edge leaves a gap between picture and
                // label.
                labelLocalPos.y = -mainImage.currentSize.y / 2 - 10;
                switch (labelPositionSub)
                {
                    case WordPosition.LEFT:
                        labelLocalPos.x = -mainImage.currentSize.x / 2;
                        labelHPos.x = (mainImage.currentSize.x - labelMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        labelLocalPos.x = 0;
                        labelHPos.x = 0;
                        anchor = TextAnchor.UpperCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        labelLocalPos.x = mainImage.currentSize.x / 2;
                        labelHPos.x = -(mainImage.currentSize.x - labelMesgBounds.size.x) / 2;
                        anchor = TextAnchor.UpperRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
            case LabelPosition.OVER:
                // OVER uses the same edge without the gap but with lower anchors, so the label
                // sits inside the picture.
                labelLocalPos.y = -mainImage.currentSize.y / 2;
                switch (labelPositionSub)
                {
                    case WordPosition.LEFT:
                        labelLocalPos.x = -mainImage.currentSize.x / 2;
                        labelHPos.x = (mainImage.currentSize.x - labelMesgBounds.size.x) / 2;
                        anchor = TextAnchor.LowerLeft;
                        alignment = TextAlignment.Left;
                        break;
                    case WordPosition.CENTER:
                        labelLocalPos.x = 0;
                        labelHPos.x = 0;
                        anchor = TextAnchor.LowerCenter;
                        alignment = TextAlignment.Center;
                        break;
                    case WordPosition.RIGHT:
                        labelLocalPos.x = mainImage.currentSize.x / 2;
                        labelHPos.x = -(mainImage.currentSize.x - labelMesgBounds.size.x) / 2;
                        anchor = TextAnchor.LowerRight;
                        alignment = TextAlignment.Right;
                        break;
                }
                break;
            default:
                break;
        }

        labelMesh.transform.localPosition = labelLocalPos;
        labelMesh.anchor = anchor;
        labelMesh.alignment = alignment;

        if (labelBGType != BGType.NO)
        {
            if (labelBGType == BGType.WORD)
            {
                labelBG.transform.position = labelMainBounds.center + new Vector3(0, 0, 10);
                if (scale.x > 0 && scale.y > 0)
                {
                    labelBG.transform.localScale = new Vector3(labelMesgBounds.size.x / scale.x, labelMesgBounds.size.y / scale.y, 1);
                }
            }
            else if (labelBGType == BGType.LINE)
            {
                labelBG.transform.position = labelMainBounds.center + new Vector3(0, 0, 10);
                // The LINE offset is added in local space here, and the bar width is the image
                // width.
                labelBG.transform.localPosition += labelHPos;
                if (scale.x > 0 && scale.y > 0)
                {
                    labelBG.transform.localScale = new Vector3(mainImage.currentSize.x / scale.x, labelMesgBounds.size.y / scale.y, 1);
                }
            }
        }

        HideMeshes();
    }

    void iTweenUpdate()
    {
        // Called every frame of a zoom move so both texts track the image.
        UpdateCreditPosition();
        UpdateLabelPosition();
    }

    void iTweenComplete()
    {
        // Runs only when the ZoomOut move finishes.
        RaiseEvent(evZoomExited);
        RaiseEvent(zoomExitedInvoker);
    }

    public void CloneImage(ImageComponent original)
    {
        // mainImage.Init copies the picture. The properties below go through their setters, so
        // meshes update and layout reruns after each assignment.
        mainImage.Init(original.mainImage);

        viewSize = original.viewSize;
        credits = original.credits;
        label = original.label;

        creditPosition = original.creditPosition;
        creditPositionSub = original.creditPositionSub;
        creditBGType = original.creditBGType;

        labelPosition = original.labelPosition;
        labelPositionSub = original.labelPositionSub;
        labelBGType = original.labelBGType;

        useExif = original.useExif;

        zoomType = original.zoomType;
        zoomSize = original.zoomSize;
        zoomPosition = original.zoomPosition;

        touchMap = original.touchMap;
        // The clone starts unzoomed, with its resting point taken from its own transform.
        zooned = false;
        originalPosition = this.transform.localPosition;
    }

    public override void Reset()
    {
        base.Reset();

        // After base.Reset the texts are laid out again before the tints are reapplied.
        UpdateCreditPosition();
        UpdateLabelPosition();

        if (labelMesh.gameObject.GetComponent<ImageEfxBehaviour>() != null)
        {
            labelMesh.gameObject.GetComponent<ImageEfxBehaviour>().tint = labelColor;
        }
        if (creditMesh.gameObject.GetComponent<ImageEfxBehaviour>() != null)
        {
            creditMesh.gameObject.GetComponent<ImageEfxBehaviour>().tint = creditColor;
        }
        if (labelBG.gameObject.GetComponent<ImageEfxBehaviour>() != null)
        {
            // The background tint inverts each channel of the text colour with alpha 0.7, the same
            // formula UpdateFont uses.
            labelBG.gameObject.GetComponent<ImageEfxBehaviour>().tint = new Color(1-labelColor.r, 1-labelColor.g, 1-labelColor.b, 0.7f);
        }
        if (creditBG.gameObject.GetComponent<ImageEfxBehaviour>() != null)
        {
            creditBG.gameObject.GetComponent<ImageEfxBehaviour>().tint = new Color(1-creditColor.r, 1-creditColor.g, 1-creditColor.b, 0.7f);
        }
        if (fullscreenBG.gameObject.GetComponent<ImageEfxBehaviour>() != null)
        {
            // The fullscreen backdrop is tinted black at 70% opacity.
            fullscreenBG.gameObject.GetComponent<ImageEfxBehaviour>().tint = new Color(0, 0, 0, 0.7f);
        }
    }

    public override string name
    {
        get
        {
            // Returns the fixed text "Image", whatever the GameObject is called.
            return "Image";
        }
    }

    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // All four Image3D children reset, the component is marked unmanaged, and grouping is then
        // re-evaluated.
        mainImage.Reset();
        creditBG.Reset();
        labelBG.Reset();
        fullscreenBG.Reset();
        isManagedProperty = false;

        OnCluster();
    }

    public override void OnRevert()
    {
        mainImage.Reset();
        creditBG.Reset();
        labelBG.Reset();
        fullscreenBG.Reset();
    }

    /// <summary>
    /// When grouped, it reuses or adds a SimpleImageGroupingManager on the first group and
    /// refreshes it. When not grouped, it detaches from any previous manager and drops the
    /// reference.
    /// </summary>
    public override void OnCluster()
    {
        if (isGrouped)
        {
            groupManager = GetFirstGroup().gameObject.GetComponent<SimpleImageGroupingManager>();

            if (groupManager == null)
            {
                groupManager = GetFirstGroup().gameObject.AddComponent<SimpleImageGroupingManager>();
            }

            groupManager.Refresh();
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

    public override Texture GetMainTexture()
    {
        return mainImage.texture;
    }

    public override BoxCollider GetMainCollider()
    {
        // The "as" cast yields null when mainImage's collider is not a BoxCollider.
        return mainImage.GetComponent<Collider>() as BoxCollider;
    }

    public override void UpdateCollider()
    {
        // The collider size comes from colliderScale on the base.
        GetMainCollider().size = colliderScale;
    }

    public override Vector2 GetMainSize()
    {
        // Multiplies each axis: currentSize 300x200 with scale 2x1 gives 600x200.
        return Vector2.Scale(mainImage.currentSize, scale);
    }

    protected override void HideColliders_Child()
    {
        // The picture's collider follows touchableInHierarchy, so hidden or untouchable parents
        // disable touches.
        mainImage.GetComponent<Collider>().enabled = touchableInHierarchy;
    }


    #endregion

    protected override void HideMeshes()
    {
        // The picture follows hierarchy visibility alone. The texts also need creditLabelVisible,
        // and each background also needs its BG type not to be NO.
        mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
        creditBG.GetComponent<Renderer>().enabled = visibleInHierarchy && creditLabelVisible && (creditBGType != BGType.NO);
        labelBG.GetComponent<Renderer>().enabled = visibleInHierarchy && creditLabelVisible && (labelBGType != BGType.NO);
        creditMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && creditLabelVisible;
        labelMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && creditLabelVisible;
    }

    #region overriden functions

    public override System.Collections.Generic.Dictionary<string, System.Action> actionsList
    {
        get
        {
            // Built once on first access as a copy of the base list plus the three zoom actions.
            // Dictionary.Add throws if the base already uses one of these names.
            if (_actionsList == null)
            {
                _actionsList = new System.Collections.Generic.Dictionary<string, System.Action>(base.actionsList);
                _actionsList.Add(ZoomInActionName, ZoomIn);
                _actionsList.Add(ZoomOutActionName, ZoomOut);
                _actionsList.Add(ZoomSwitchActionName, ZoomSwitch);
            }

            return _actionsList;
        }
    }

    public override System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            // Built once and cached. It adds the three event names with null handlers to a copy of
            // the base list.
            if (_eventsList == null)
            {
                _eventsList = new System.Collections.Generic.Dictionary<string, System.EventHandler<System.EventArgs>>(base.eventsList);
                _eventsList.Add(evImageTouched, null);
                _eventsList.Add(evZoomEntered, null);
                _eventsList.Add(evZoomExited, null);
            }

            return _eventsList;
        }
    }

    #endregion

}

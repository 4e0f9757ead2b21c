/*
 * Runs a connect-the-dots module. A list of 2D points drives the child dot objects under "Dots",
 * and each dot has its own line renderer. There is also a background image, and a linking line
 * that follows the pointer while a drag is under way. Input comes either from the per-frame
 * polling in Update and CheckToBeginLinking (drag) or from Touch (tap); both push a start index
 * through BeginLinking, then Link or FinishLink records the link, and EndLinking clears the
 * pending state. A link lives on its end dot: a dot whose indiceLinked is not -1 was linked from
 * that index, and every query rescans the children to find it. Start runs the Update* methods with
 * initializing raised, so the links it makes or erases fire no events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TouchScript;

/// <summary>
/// Dot index i, child i under "Dots" and _points[i] all refer to the same dot. Every method that
/// takes an index relies on that match.
/// </summary>
public class DotConnectController : BaseExternalModule {

	//EVENTS
	private const string lastConnectedName = "Last Connected Dot";
	/// <summary>
	/// Reported by lastConnected, which Link sets to the end index plus one.
	/// </summary>
	private const string lastConnectedDesc = "Index of last connected dot 1..N";

	/// <summary>
	/// The action names label the SuperTriggerAction attributes and are listed by GetActions in the
	/// same order as their delegates.
	/// </summary>
	public const string actionTurnOnAllConnections = "Link All Dots";
	public const string actionTurnOnAllConectionsDescription = "link all raise events all dots connected ";

	public const string actionTurnOffAllConections = "unLink All Dots";
	public const string actionTurnOffAllConectionsDescription =  "unlink all raise events of ";


	public const string actionShowBackGround = "Show Background";
	public const string actionShowBackGroundDescription =  "unlink all raise events of ";
	public const string actionHideBackGround = "Hide Background";
	public const string actionHideBackGroundDescription=  "unlink all raise events of ";

	/// <summary>
	/// Gates most of the logging. Some UnifyDebugger.Log calls in this class run whatever its
	/// value.
	/// </summary>
	public bool debug = false;
	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool pointsFold=false;

	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool imageFold=false;

	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool modeFold=false;

	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool numbersFold=false;

	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool lineFold=false;

	[Space(10)]
	[Header("Editor Properties")]
	[HideInInspector]
	public bool labelFold=false;

    public Texture2D eraseTextureDot;
    public Texture2D moveTextureDot;
    public Texture2D addTextureDot;
    public Texture2D TextureDot;

	//EVENTS
	public const string evFirstDotConnected = "First Dot Connected";
	public const string evAllDotsConnected = "All Dots Connected";
	public const string evDotConnected = "Dot Connected";
	public const string evDisConnected = "Dot DisConnected";
	public const string evAllDotsDisconnected = "All Dots Disconnected";
	public const string evFirstDotConnectedDescription = "First Dot Connected Description";
	public const string evAllDotsConnectedDescription = "All Dots Connected Description";
	public const string evDotConnectedDescription = "Dot Connected Description";
	public const string evDisConnectedDescription = "Dot DisConnected Description";
	public const string evAllDotsDisConnectedDescription = "All Dots DisConnected Description";




	[Header("Mode Properties")]
	[Space(10)]
	public bool Sequential;
	/// <summary>
	/// Link, Touch, Update and BeginLinking compare this mode for equality only. BOTH is its own
	/// case and is never tested bit by bit.
	/// </summary>
	public enum DotConnectMode{TAP=1, DRAG=2, BOTH=3};
	public DotConnectMode dotConnectMode = DotConnectMode.BOTH;
	/// <summary>
	/// Read by CheckMoveDot and Touch. When set, a drag that reaches the next dot in order closes
	/// the current link and starts the next one without lifting the touch.
	/// </summary>
	public bool allowDirectMode
	{
		get { return _allowDirectMode; }
		set
		{
			if (value != _allowDirectMode)
			{
				_allowDirectMode = value;
			}
		}
	}
	/// <summary>
	/// Adds a closing link from the last dot back to dot 0. Completion then needs PointsNumber
	/// links instead of PointsNumber - 1.
	/// </summary>
	public bool allowCircuit=false;
	[SerializeField]
	private bool _allowDirectMode;
	[SerializeField]
	private bool _allowTurnOffDots = false;
	/// <summary>
	/// When set, touching the end of an existing link removes that link and starts again from its
	/// start. It also makes labels count down, and Start copies it into ShowLines.
	/// </summary>
	public bool allowTurnOffDots
	{
		get { return _allowTurnOffDots; }
		set
		{
			if (value != _allowTurnOffDots)
			{
				_allowTurnOffDots = value;
			}
		}
	}

	//background
	private UnityEngine.UI.RawImage _imageBackground;
	/// <summary>
	/// Looks up and caches the RawImage on the child named "Background". UpdateBackground and
	/// rectSize both go through this getter.
	/// </summary>
	public UnityEngine.UI.RawImage imageBackground{
		get{
			if(_imageBackground==null){
				_imageBackground = transform.FindChild("Background").GetComponent<UnityEngine.UI.RawImage>();
			}
			return _imageBackground;
		}
	} 


	[Space(10)]
	[Header("BackGround Properties")]
	public Texture backgroundTexture;
    public Texture backgroundTexturePlaceholder;
    public bool showImageOnStart;
	public bool showImageOnComplete;
	public float scalerSizeBackgroundEditor = 1;
    public bool showImage = true;
    public bool showImageEditor = true;

    private BoxCollider _myBoxCollider;
    /// <summary>
    /// UpdateBackground sets this collider's size and center. CheckToBeginLinking uses its size as
    /// the rectangle a touch must land in.
    /// </summary>
    public BoxCollider myBoxCollider
    {
        get
        {
            if (_myBoxCollider == null)
            {
                _myBoxCollider = GetComponent<BoxCollider>();
            }
            return _myBoxCollider;
        }
    }
    [SerializeField]
    private float _scalerColliderBackGround = 1;

    /// <summary>
    /// Used only when customColliderBackground is true, where it multiplies the texture's pixel
    /// size. The setter reapplies the background only when the value changes.
    /// </summary>
    public float scalerColliderBackGround
	{
		get {return _scalerColliderBackGround;}
		set
		{
			if (_scalerColliderBackGround != value)
			{
				_scalerColliderBackGround = value;
				UpdateBackground();
			}
		}
	}

    [SerializeField]
    private Vector2 _OffsetColliderBackGround = Vector2.zero;

    /// <summary>
    /// Unlike the other background properties, this setter does not call UpdateBackground. A new
    /// offset takes effect at the next UpdateBackground call.
    /// </summary>
    public Vector2 OffsetColliderBackGround
    {
        get { return _OffsetColliderBackGround; }
        set { _OffsetColliderBackGround = value; }
    }

    [SerializeField]
    private bool _useScalerCollider = false;
    /// <summary>
    /// Chooses between the scalerColliderBackGround size with an offset center, and a collider that
    /// matches scalerBackground and sits at the origin.
    /// </summary>
    public bool customColliderBackground
	{
		get {return _useScalerCollider;}
		set
		{
			if (_useScalerCollider != value)
			{
				_useScalerCollider = value;
				UpdateBackground();
			}
		}
	}

    [SerializeField]
    private float _scalerBackground =1;
    /// <summary>
    /// Scales the background image, the default collider and every dot position. That is why the
    /// setter runs both UpdateBackground and UpdateDots.
    /// </summary>
    public float scalerBackground
	{
		get {return _scalerBackground;}
		set
		{
			if (_scalerBackground != value)
			{
				_scalerBackground = value;
				UpdateBackground();
                UpdateDots();
            }
		}
	}

	//label
	[Space(10)]
	[Header("Label Properties")]
    [SerializeField]
    private bool _showLabelEditor;
    /// <summary>
    /// In edit mode this flag alone shows or hides labels. In play mode a label shows only when
    /// both ShowLabel and this flag are true.
    /// </summary>
    public bool ShowLabelEditor
    {
        get { return _showLabelEditor; }
        set
        {
            if (_showLabelEditor != value)
            {
                _showLabelEditor = value;
                UpdateLabelProperties();
            }
        }
    }

    public bool ShowLabel;
	public Color labelColor;
    /// <summary>
    /// Becomes the font size as (int)(10 * labelSize). For example, 5 gives 50 and 2.55 truncates
    /// to 25.
    /// </summary>
    public float labelSize =5;
	public Font labelFont;

    [SerializeField]
    private float _offsetXLabel = 1;
    /// <summary>
    /// The label's local position is (offsetXLabel, offsetYLabel, 0) * 12, so the default (1, 1)
    /// puts it at (12, 12, 0). The setter reapplies label settings even when the value is
    /// unchanged.
    /// </summary>
    public float offsetXLabel
    {
        get { return _offsetXLabel; }
        set
        {
            _offsetXLabel = value;
            UpdateLabelProperties();
        }
    }

    [SerializeField]
    private float _offsetYLabel = 1;
    public float offsetYLabel
    {
        get { return _offsetYLabel; }
        set
        {
            _offsetYLabel = value;
            UpdateLabelProperties();
        }
    }



	//dots
	[Space(10)]
	[Header("Dot Properties")]
    [SerializeField]
    private bool _showDot;
    /// <summary>
    /// Enables or disables the RawImage of each active dot. The collider is left as it is, so a
    /// hidden dot can still be hit.
    /// </summary>
    public bool showDot
    {
        get { return _showDot; }
        set
        {
            if (_showDot != value)
            {
                _showDot = value;
                UpdateDotProperties();
            }
        }
    }

	public Material dotColorMaterial;
	public Material dotTextureMaterial;

    [SerializeField]
    private bool _useColorDot;
    public bool useColorDot
    {
        get { return _useColorDot; }
        set
        {
            _useColorDot = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private float _scalerDotSize;
    /// <summary>
    /// The image scale is dotSize * scalerDotSize / 100. For example, dotSize (10, 10) with scaler
    /// 100 gives scale (10, 10, 1).
    /// </summary>
    public float scalerDotSize
    {
        get { return _scalerDotSize; }
        set
        {
            _scalerDotSize = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private float _scalerColliderDotSize;
    /// <summary>
    /// The dot collider size is dotSize / 2 * scalerDotSize * scalerColliderDotSize * 1.6. For
    /// example, dotSize (10, 10), scaler 100 and collider scaler 1 give 800 per axis.
    /// </summary>
    public float scalerColliderDotSize
    {
        get { return _scalerColliderDotSize; }
        set
        {
            _scalerColliderDotSize = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private float _scalerDotsPosition = 1;
    /// <summary>
    /// Multiplies each point after scalerBackground when SetDotSettings places a dot. For example,
    /// point (2, 3) with scalers 2 and 1.5 lands at (6, 9, 0).
    /// </summary>
    public float scalerDotsPosition
    {
        get { return _scalerDotsPosition; }
        set
        {
            if (_scalerDotsPosition != value)
            {
                _scalerDotsPosition = value;
                UpdateDots();
            }
        }
    }

    [SerializeField]
    private Vector2 _dotSize;
    public Vector2 dotSize
    {
        get { return _dotSize; }
        set
        {
            _dotSize = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private Vector2 _dotOffset;
    public Vector2 dotOffset
    {
        get { return _dotOffset; }
        set
        {
            _dotOffset = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private float _dotRotation;
    /// <summary>
    /// Measured in turns. UpdateDotProperties rotates by dotRotation * 360 degrees about z, so 0.25
    /// gives 90 degrees.
    /// </summary>
    public float dotRotation
    {
        get { return _dotRotation; }
        set
        {
            _dotRotation = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private Texture _dotTexture;
    /// <summary>
    /// When nothing is assigned, the getter loads the "dotImage" texture from Resources and keeps
    /// it for later reads.
    /// </summary>
    public Texture dotTexture
    {
        get
        {
            if (_dotTexture == null)
            {
                _dotTexture = (Texture)Resources.Load("dotImage", typeof(Texture));
            }
            return _dotTexture;
        }
        set
        {
            _dotTexture = value;
            UpdateDotProperties();
        }
    }

    [SerializeField]
    private Color _dotColor = Color.green;
    public Color dotColor
    {
        get { return _dotColor; }
        set
        {
            _dotColor = value;
            UpdateDotProperties();
        }
    }

    public GameObject dotPrefab;

    private Transform _dotsTransform;
    /// <summary>
    /// Parent of the dot objects, found by the child name "Dots" and cached.
    /// </summary>
    private Transform DotsTransform
    {
        get
        {
            if (_dotsTransform == null)
            {
                _dotsTransform = transform.FindChild("Dots");
            }
            return _dotsTransform;
        }
    }
    /// <summary>
    /// Builds a new list on every read, in child order, so index i is child i. Loops that read it
    /// on each pass rebuild it each time.
    /// </summary>
    public List<DotBehaviour> GetDotsBehaviours
    {
        get
        {
            List<DotBehaviour> list = new List<DotBehaviour>();

            for (int i = 0; i < DotsTransform.childCount; i++)
            {
                list.Add(DotsTransform.GetChild(i).GetComponent<DotBehaviour>());
            }
            return list;
        }
    }

    //line
    [Space(10)]
    [Header("Line Properties")]

    public bool ShowLines = true;
    public Color CustomlineColor = Color.green;
    public bool useCustomLineColor = false;

    [SerializeField]
    private Line _linetype = Line.SLIM;
    /// <summary>
    /// On a change, the setter copies the matching predefined size into CustomLineSize; CUSTOM
    /// keeps the current size. The renderers are not restyled until UpdateLineProperties runs.
    /// </summary>
    public Line lineType
    {
        get { return _linetype; }
        set
        {
            if (value != _linetype)
            {
                _linetype = value;
                switch (value)
                {
                    case Line.SLIM:
                        CustomLineSize = predefinedLineSlimSize;
                        break;
                    case Line.THICK:
                        CustomLineSize = predefinedLineThickSize;
                        break;
                    case Line.COUPLE:
                        CustomLineSize = predefinedLineCoupledSize;
                        break;
                    case Line.DOTTED:
                        CustomLineSize = predefinedLineDottedSize;
                        break;
                    case Line.DASHED:
                        CustomLineSize = predefinedLineDashedSize;
                        break;
                    case Line.CHALK:
                        CustomLineSize = predefinedLineChalkedSize;
                        break;
                    case Line.CUSTOM:
                        break;
                    default:
                        break;
                }
            }
        }
    }
    public enum Line { SLIM = 0, THICK = 1, COUPLE = 2, DOTTED = 3, DASHED = 4, CHALK = 5, CUSTOM = 6 }
	/// <summary>
	/// Line width for every type. For CUSTOM, UpdateLineProperties multiplies it by 10.
	/// </summary>
	public float CustomLineSize = 1;
    public LineRenderer linkingLineRenederer;

    //  tilings for texture shaders
    public Vector2 tilingCustomLine;
    [Space(10)]
    [Header("Predefined Line Properties")]
    public Vector2 predefinedTilingSlim = new Vector2(1, 1);
    public Vector2 predefinedTilingThick = new Vector2(1, 1);
    public Vector2 predefinedTilingDotted = new Vector2(1, 1);
    public Vector2 predefinedTilingDashed = new Vector2(1, 1);
    public Vector2 predefinedTilingCoupled = new Vector2(1, 1);
    public Vector2 predefinedTilingChalked = new Vector2(1, 1);
    //  offset in shaders
    private Vector2 predefinedOffsetSlim = new Vector2(1, 1);
    private Vector2 predefinedOffsetThick = new Vector2(1, 1);
    private Vector2 predefinedOffsetDotted = new Vector2(1, 1);
    private Vector2 predefinedOffsetDashed = new Vector2(1, 1);
    private Vector2 predefinedOffsetCoupled = new Vector2(1, 2);
    private Vector2 predefinedOffsetChalked = new Vector2(1, 1);
    public Vector2 offsetCustomLine;

    //  textures
    public Texture CustomLineTexture;
    public Texture predefinedLineTextureSlim;
    public Texture predefinedLineTextureThick;
    public Texture predefinedLineTextureDotted;
    public Texture predefinedLineTextureDashed;
    public Texture predefinedLineTextureCoupled;
    public Texture predefinedLineTextureChalked;

    //  sizes
    public float predefinedLineSlimSize = 1;
    public float predefinedLineThickSize = 1;
    public float predefinedLineDottedSize = 1;
    public float predefinedLineDashedSize = 1;
    public float predefinedLineCoupledSize = 1;
    public float predefinedLineChalkedSize = 1;

    //  shader
    public Shader LineRendererShader;

    /// <summary>
    /// True only while Start runs. It silences events in Link, unLink, TurnOffAllConections and
    /// every RaiseEvent* method.
    /// </summary>
    private bool initializing;
    /// <summary>
    /// Materials are created here, before Start styles the lines, so later writes to sharedMaterial
    /// change only that renderer's own material.
    /// </summary>
    private void Awake()
    {
        InitializeMaterials();
    }
    private void Start()
    {
        // Raised before UpdateLineProperties, because that call links or unlinks every pair, and
        // those calls must not fire events.
        initializing =true;
        showImage = showImageOnStart;
        // Lines start linked when allowTurnOffDots is set and unlinked otherwise, through
        // UpdateLineProperties below.
        ShowLines = allowTurnOffDots;
        UpdateBackground();
		UpdateLineProperties();
		UpdateDotProperties();
		UpdateLabelProperties();
		// OnInstantiate disables the module collider. It is turned back on here once setup is
		// done.
		myBoxCollider.enabled = true;
		initializing =false;
	}
    #region LinkLine

    private LineRenderer _linkingLineRerderer;
    /// <summary>
    /// Found by the child name "LinkingLineRenderer" and cached. It is separate from the public
    /// linkingLineRenederer field, which is the renderer InitializeMaterials gives a material.
    /// </summary>
    private LineRenderer linkingLineRenderer
    {
        get
        {
            if (_linkingLineRerderer == null)
            {
                _linkingLineRerderer = transform.FindChild("LinkingLineRenderer").GetComponent<LineRenderer>();
            }
            return _linkingLineRerderer;
        }
    }
    private bool _isLinking;
    /// <summary>
    /// Setting true in DRAG or BOTH mode gives the drag line two vertices and anchors the first at
    /// the firstDotDrawing dot. Setting false removes the vertices. EndLinking writes the backing
    /// field directly, so in that path Update clears the line on the next frame.
    /// </summary>
    public bool isLinking{
		get{
			return _isLinking;
		}
		set{
			if(value!=_isLinking){
				_isLinking=value;
				if(value){
					if (dotConnectMode == DotConnectMode.DRAG || dotConnectMode == DotConnectMode.BOTH)
                    {
						if(firstDotDrawing>=0) {
							linkingLineRenderer.SetVertexCount(2);
                            linkingLineRenderer.SetPosition(0, GetDotsBehaviours[firstDotDrawing].transform.position);
						}
					}
				}else{
					linkingLineRenderer.SetVertexCount(0);
				}
			}
		}
		}
	/// <summary>
	/// While linking outside TAP mode, the second vertex follows the pointer at the module's z;
	/// otherwise the drag line is emptied. The ray origin's x and y match the pointer when the main
	/// camera is orthographic.
	/// </summary>
	void Update () {
        if (isLinking && dotConnectMode != DotConnectMode.TAP)
        {	
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Vector3 pos;
            pos = new Vector3();
            pos.x = ray.origin.x;
            pos.y = ray.origin.y;
            pos.z = transform.position.z;
            linkingLineRenderer.SetPosition(1, pos);
        }
        else
        {
            linkingLineRenderer.SetVertexCount(0);
        }
        // Touches are polled every frame in DRAG and BOTH modes. TAP mode depends on Touch being
        // called from elsewhere.
        if (dotConnectMode == DotConnectMode.DRAG || dotConnectMode == DotConnectMode.BOTH)
        {
            CheckToBeginLinking();
        }
    }
    #endregion LinkLine

    #region events
    //Events
    [SuperTriggerEvent(evDotConnected, evDotConnectedDescription)]
    public event EventHandler<EventArgs> dotConnectedEvent
    {
        add { dotConnectedInvoker += value; }
        remove { dotConnectedInvoker -= value; }
    }
    [SuperTriggerEvent(evDisConnected, evDisConnectedDescription)]
    public event EventHandler<EventArgs> dotDisConnectedEvent
    {
        add { dotDisConnectedInvoker += value; }
        remove { dotDisConnectedInvoker -= value; }
    }

    [SuperTriggerEvent(evAllDotsConnected, evAllDotsConnectedDescription)]
    public event EventHandler<EventArgs> dotAllConnectedEvent
    {
        add { dotAllConnectedInvoker += value; }
        remove { dotAllConnectedInvoker -= value; }
    }
    [SuperTriggerEvent(evFirstDotConnected, evFirstDotConnectedDescription)]
    public event EventHandler<EventArgs> dotFirstConnectedEvent
    {
        add { dotFirstConnectedInvoker += value; }
        remove { dotFirstConnectedInvoker -= value; }
    }
    [SuperTriggerEvent(evAllDotsDisconnected, evAllDotsDisConnectedDescription)]
    public event EventHandler<EventArgs> allDotsDisConnectedEvent
    {
        add { allDotsDisconnectedInvoker += value; }
        remove { allDotsDisconnectedInvoker -= value; }
    }


    //iml events
    private EventHandler<EventArgs> dotConnectedInvoker;
    private EventHandler<EventArgs> dotDisConnectedInvoker;
    private EventHandler<EventArgs> dotAllConnectedInvoker;
    private EventHandler<EventArgs> dotFirstConnectedInvoker;
    private EventHandler<EventArgs> allDotsDisconnectedInvoker;
	#endregion

	#region dots

	/// <summary>
	/// Kept one-based: a link into dot 3 sets it to 4. unLink leaves it as it is.
	/// </summary>
	private int _lastConnected = 0;
	[SuperTriggerProperty(lastConnectedName,lastConnectedDesc)]
	public int lastConnected{
		get{
			return _lastConnected;
		}
	}
	/// <summary>
	/// Counts dots whose indiceLinked is not -1, including inactive ones, which the Is* queries
	/// skip. A chain 0→1→2 stores links on dots 1 and 2, so this gives 2.
	/// </summary>
	public int GetLinksNumber  {
        get
        {
		int n = 0;
        foreach (DotBehaviour dot in GetDotsBehaviours)
        {
            if (dot.indiceLinked != -1)
            {
                        n++;
            }
        }
        return n;}
        }
    /// <summary>
    /// Gives the linking line and every existing dot line a new material built from
    /// LineRendererShader. That way, per-dot changes such as the dotted tiling stay on one line.
    /// </summary>
    public void InitializeMaterials()
    {
        if (debug)
        {
            UnifyDebugger.Log("initializing LinkingLineRendererMaterial");
        }
            linkingLineRenederer.sharedMaterial = new Material(LineRendererShader);
            linkingLineRenederer.sharedMaterial.name = "LinkingLineRendererMaterial";
        
        foreach (DotBehaviour dot in GetDotsBehaviours)
       {
            if (debug)
            {
                UnifyDebugger.Log("initializing LineRendererMaterial");
            }
            dot.lineRenderer.sharedMaterial = new Material(LineRendererShader);
            dot.lineRenderer.sharedMaterial.name = "LineRendererMaterial";
        }
    }

    /// <summary>
    /// The new dot is appended as the last child, inactive, with index -1, at the origin.
    /// SetDotSettings later activates it and gives it its real index.
    /// </summary>
    public void AddDotBehaviour()
    {
        DotBehaviour newDot = (Instantiate(dotPrefab) as GameObject).GetComponent<DotBehaviour>();
        newDot.indice = -1;
        newDot.transform.FindChild("DotImage").localScale = new Vector3(_dotSize.x, _dotSize.y, 1);

        newDot.transform.parent = DotsTransform;
        newDot.transform.position = Vector3.zero;
        newDot.gameObject.SetActive(false);
        UnifyDebugger.Log("initializing LineRendererMaterial");
        newDot.lineRenderer.sharedMaterial = new Material(LineRendererShader);
        newDot.lineRenderer.sharedMaterial.name = "LineRendererMaterial";
     }

    /// <summary>
    /// The image scale is the texture's pixel size / 100 * scalerBackground, so an 800x600 texture
    /// at scaler 1 gives (8, 6). The default collider is the pixel size * scalerBackground, (800,
    /// 600) here. A background texture must be assigned, because its width and height are read.
    /// </summary>
    public void UpdateBackground()
	{
        imageBackground.texture = backgroundTexture;
        var imageScaler = new Vector2(imageBackground.texture.width, imageBackground.texture.height) / 100 * _scalerBackground;
		imageBackground.transform.localScale =imageScaler;
        if(customColliderBackground)
        {
            myBoxCollider.size = new Vector2(imageBackground.texture.width, imageBackground.texture.height) * _scalerColliderBackGround;
            myBoxCollider.center = new Vector3(OffsetColliderBackGround.x, OffsetColliderBackGround.y,0);
        } else
        {
            myBoxCollider.size = new Vector2(imageBackground.texture.width, imageBackground.texture.height) * _scalerBackground;
            myBoxCollider.center = new Vector3(0, 0,0);
        }

        imageBackground.enabled = showImage;

        // Application.isEditor is also true in play mode inside the editor. There showImageEditor
        // decides visibility instead of showImage.
        if (Application.isEditor)
        {
            imageBackground.enabled = showImageEditor;
        }

	}
    /// <summary>
    /// The GameObjects are collected first and destroyed afterwards, because DestroyImmediate
    /// detaches children and would shift the child indices mid-loop.
    /// </summary>
    public void DestroyAllDots()
    {
        List<DotBehaviour> list = GetDotsBehaviours;
        List<GameObject> toDestroy = new List<GameObject>();

        for (int i = 0; i < DotsTransform.childCount; i++)
        {
            DotBehaviour childTransform = list[i];
            toDestroy.Add(childTransform.gameObject);
        }
        foreach (GameObject go in toDestroy)
        {
            DestroyImmediate(go.gameObject);
        }
    }
    /// <summary>
    /// Dots at index PointsNumber or higher are destroyed. The list is gathered before any
    /// destruction, so toDestroy[i] still names the original i-th child.
    /// </summary>
    public void DestroyExtraDotsBehaviour()
    {
        List<DotBehaviour> list = GetDotsBehaviours;
        List<GameObject> toDestroy = new List<GameObject>();

        for (int i = 0; i < DotsTransform.childCount; i++)
        {
            DotBehaviour childTransform = list[i];
            toDestroy.Add(childTransform.gameObject);
        }
        for (int i = 0; i < DotsTransform.childCount; i++)
        {
             if (i >=PointsNumber)
             {
                DestroyImmediate(toDestroy[i]);
            }
        }

    }



	/// <summary>
	/// Trims the dots, then walks the points. When i reaches the current child count, a dot is
	/// appended; with 3 dots and 5 points, dots are added at i = 3 and i = 4. Every dot is then
	/// placed and initialised, and UpdateLineProperties relinks or unlinks all pairs.
	/// </summary>
	public void UpdateDots()
    {
        DestroyExtraDotsBehaviour();

        for (int i = 0; i < PointsNumber; i++)
        {
			if(i==DotsTransform.childCount){
				AddDotBehaviour();
			}
            SetDotSettings(GetDotsBehaviours[i], i);
        }
        UpdateLineProperties();
	}

	/// <summary>
	/// The dot is looked up again by indice, so the dot argument is not read. The object is renamed
	/// as index=x,y, for example "2=2,3" for point (2, 3) at index 2.
	/// </summary>
	public void SetDotSettings(DotBehaviour dot, int indice)
    {
        Vector2 dotPosition = Point(indice);

        var dotSelected = GetDotsBehaviours[indice];
        dotSelected.gameObject.SetActive(true);
		var position = new Vector3(dotPosition.x,dotPosition.y,0);
		position*=scalerBackground;
		position *=_scalerDotsPosition;
        dotSelected.transform.localPosition = position;

        dotSelected.name = indice + "=" + dotPosition.x + "," + dotPosition.y;
        dotSelected.Init(this, indice);
        dotSelected.Draw();
    }

    /// <summary>
    /// Only active dots are styled. Each one is moved to local z -5 with x and y kept, and the tint
    /// goes through the image material's "_Color", white when useColorDot is off.
    /// </summary>
    public void UpdateDotProperties()
    {
        foreach (DotBehaviour dot in GetDotsBehaviours)
        {
            if (dot.gameObject.activeSelf)
            {
				dot.dotRawImage.transform.localScale = new Vector3(dotSize.x, dotSize.y, 1) *_scalerDotSize/100;
                dot.dotRawImage.transform.localPosition = new Vector3(dotOffset.x, dotOffset.y, 0);
				dot.dotRawImage.transform.rotation = Quaternion.Euler(0, 0, dotRotation * 360);

				dot.transform.localPosition = new Vector3(dot.transform.localPosition.x,dot.transform.localPosition.y,-5);

                dot.dotRawImage.texture = dotTexture;
                if (useColorDot)
                {
					dot.dotRawImage.material.SetColor("_Color", dotColor);
                }
                else
                {
					dot.dotRawImage.material.SetColor("_Color",Color.white);
                }
                dot.myCollider.size = new Vector3(dotSize.x/2,dotSize.y/2,0)*scalerDotSize*scalerColliderDotSize*1.6f;
                dot.dotRawImage.enabled = showDot;
            }
        }

    }
    /// <summary>
    /// First links or unlinks every consecutive pair according to ShowLines, then applies the
    /// current line style to each dot line and to the drag line. Dots whose name contains "off" are
    /// not styled.
    /// </summary>
    public void UpdateLineProperties()
    {
        if (ShowLines)
            TurnOnAllConnections();
        else
            TurnOffAllConections();


        foreach (DotBehaviour dot in GetDotsBehaviours)
        {
            if (!dot.name.Contains("off"))
            {
                switch (lineType)
                {
                    case Line.SLIM:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureSlim, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingSlim, predefinedOffsetSlim);
                        break;
                    case Line.THICK:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureThick, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingThick, predefinedOffsetThick);
                        break;
                    case Line.DOTTED:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureDotted, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingDotted, predefinedOffsetDotted);
                        break;
                    case Line.DASHED:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureDashed, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingDashed, predefinedOffsetDashed);
                        break;
                    case Line.COUPLE:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureCoupled, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingCoupled, predefinedOffsetCoupled);
                        break;
                    case Line.CHALK:
                        UpdateLineRendererProperties(dot.lineRenderer, predefinedLineTextureChalked, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingChalked, predefinedOffsetChalked);
                        break;
                    case Line.CUSTOM:
                        UpdateLineRendererProperties(dot.lineRenderer, CustomLineTexture, CustomlineColor, Vector2.one * CustomLineSize * 10, useCustomLineColor, tilingCustomLine, offsetCustomLine);
                        break;
                    default:
                        UnifyDebugger.Log("type of line not implemented");
                        break;
                }
            }
        }
        switch (lineType)
        {
            case Line.SLIM:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureSlim, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingSlim, predefinedOffsetSlim);
                break;
            case Line.THICK:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureThick, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingThick, predefinedOffsetThick);
                break;
            case Line.DOTTED:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureDotted, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingDotted, predefinedOffsetDotted);
                break;
            case Line.DASHED:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureDashed, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingDashed, predefinedOffsetDashed);
                break;
            case Line.COUPLE:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureCoupled, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingCoupled, predefinedOffsetCoupled);
                break;
            case Line.CHALK:
                UpdateLineRendererProperties(linkingLineRenderer, predefinedLineTextureChalked, CustomlineColor, Vector2.one * CustomLineSize, useCustomLineColor, predefinedTilingChalked, predefinedOffsetChalked);
                break;
            case Line.CUSTOM:
                UpdateLineRendererProperties(linkingLineRenderer, CustomLineTexture, CustomlineColor, Vector2.one * CustomLineSize * 10, useCustomLineColor, tilingCustomLine, offsetCustomLine);
                break;

            default:
                UnifyDebugger.Log("type of line not implemented");
                break;


        }
    }

    /// <summary>
    /// For DOTTED dot lines, the texture repeats lenghtLine / width times, so the dot spacing does
    /// not depend on line length; a length of 6 with width 0.5 gives x tiling 12. This requires the
    /// renderer's parent to carry a DotBehaviour. The drag line takes the plain tiling.
    /// </summary>
    private void UpdateLineRendererProperties(LineRenderer lineRenderer, Texture mainTexture, Color color, Vector2 size, bool useColor, Vector2 tilingLine, Vector2 offsetLine)
    {
        if (useColor)
        {
            lineRenderer.sharedMaterial.SetColor("_EmisColor", color);
        }
        else
        {
            lineRenderer.sharedMaterial.SetColor("_EmisColor", Color.white);
        }
        if (lineType == Line.DOTTED && lineRenderer != linkingLineRenderer)
        {
   
            //divide texture in the amount of segments in the line
            var newScale = Vector2.zero;
            newScale.x = lineRenderer.transform.parent.GetComponent<DotBehaviour>().lenghtLine / size.x;
            newScale.y = tilingLine.y;
            lineRenderer.sharedMaterial.mainTextureScale = newScale;
        }
        else
        {
            lineRenderer.sharedMaterial.mainTextureScale = tilingLine;
        }

        lineRenderer.sharedMaterial.mainTextureOffset = offsetLine;
        lineRenderer.sharedMaterial.SetTexture("_MainTex", mainTexture);
        lineRenderer.SetWidth(size.x, size.y);
    }

    /// <summary>
    /// Only active dots are updated. Font, color, text and position change only while ShowLabel is
    /// true.
    /// </summary>
    public void UpdateLabelProperties()
    {
        foreach (DotBehaviour dot in GetDotsBehaviours)
        {
            if (dot.gameObject.activeSelf)
            {
                
                if (!Application.isPlaying)
                    dot.textUI.enabled = ShowLabelEditor;
                else
                {

                    dot.textUI.enabled = ShowLabel;
                    if (ShowLabel)
                        dot.textUI.enabled = ShowLabelEditor;
                }
                if (ShowLabel) { 
                dot.textUI.fontSize = (int)(10*labelSize);
                dot.textUI.font = labelFont;
                dot.textUI.color = labelColor;


                // With allowTurnOffDots, labels count down: with 5 points, dot 0 reads "5" and dot
                // 4 reads "1". Otherwise dot 0 reads "1".
                if (allowTurnOffDots)
                {
                        dot.textUI.text = (PointsNumber - dot.indice).ToString();
                }
                else
                {
                    dot.textUI.text = (dot.indice + 1).ToString();
                }

                dot.textUI.transform.localPosition = new Vector3(offsetXLabel, offsetYLabel, 0) * 12;
            }
            }
        }
    }

    /// <summary>
    /// True when the active dot at endindice records initialIndice as the dot it was linked from.
    /// </summary>
    public bool IsLinked(int initialIndice, int endindice)
    {
        foreach (DotBehaviour auxDot in GetDotsBehaviours)
        {
            if (auxDot.gameObject.activeSelf)
            {
                if (auxDot.indiceLinked != -1)
                {
                    if (auxDot.indiceLinked == initialIndice && auxDot.indice == endindice)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the active dot at endindice has any link into it.
    /// </summary>
    public bool IsEndLinked(int endindice)
    {
        foreach (DotBehaviour auxDot in GetDotsBehaviours)
        {
            if (auxDot.gameObject.activeSelf)
            {
                if (auxDot.indiceLinked != -1)
                {
                    if (auxDot.indice == endindice)
                    {
                        return true;
                    }
                }
            }
        }
            return false;
    }

    /// <summary>
    /// True when some active dot was linked from initialIndice, meaning that start already has its
    /// outgoing link. CanILink uses this to allow one link per start.
    /// </summary>
    public bool IsInitialLinked(int initialIndice)
    {
        foreach (DotBehaviour auxDot in GetDotsBehaviours)
        {
            if (auxDot.gameObject.activeSelf)
            {
                if (auxDot.indiceLinked != -1)
                {
                    if (auxDot.indiceLinked == initialIndice)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// After CanILink passes, the link is stored on the end dot and the pending input is cleared.
    /// In edit mode, or during initializing, it returns before any event. An open chain of 4 points
    /// completes at 3 links, and a circuit at 4.
    /// </summary>
    public bool Link(int initialIndice, int endIndice)
    {
		if (!CanILink(initialIndice, endIndice))
        {
            return false;
        }
		GetDotsBehaviours[endIndice].SetLink(initialIndice);
        GetDotsBehaviours[endIndice].Draw();

        EndLinking();
        UnifyDebugger.Log("Link " + initialIndice + " -> " + endIndice);

		if (!Application.isPlaying)
        {
            return true;
        }

		if(initializing){
			return true;
		}

		_lastConnected = endIndice +1;
		RaiseEventDotConnected ();

		var numLinks = GetLinksNumber;
		if (numLinks ==1){
			RaiseEventFirstDotConnected();
		}
		if (allowCircuit)
        {
			if (numLinks >= PointsNumber)
            {
				RaiseEventAllDotsConnected();
            }
        }
        else
        {
			if (numLinks >= PointsNumber - 1)
            {
				RaiseEventAllDotsConnected();
            }
        }
        return true;
    }

    /// <summary>
    /// Uses the top of the input stack as the start and the next index as the end; in a circuit
    /// with 5 points, start 4 wraps to end 0. EndLinking runs on success (inside Link) and on
    /// failure, so the stack is empty after either.
    /// </summary>
    public bool FinishLink()
    {
        if (!isLinking)
        {
            if(debug)
				 UnifyDebugger.Log("finishing link cant islinking==false");
            return false;
        }
        if (indiceStackInput.Count == 0)
        {
            if (debug)
				UnifyDebugger.Log("finishing link cant stack=0");
            return false;
        }
        int initialIndice = indiceStackInput.Peek();
        int endIndice = initialIndice+1;

        if(allowCircuit&&initialIndice==PointsNumber-1){
			endIndice=0;
		}
        if (debug)
		UnifyDebugger.Log ("finishing link initial="+initialIndice+ " end="+endIndice);
		if(!Link(initialIndice,endIndice)){
			EndLinking();
			return false;
		}
		return true;
    }

	/// <summary>
	/// With the default end of -1, only the checks on the start apply. This is how BeginLinking
	/// tests whether a start may open a link.
	/// </summary>
	public bool CanILink(int initialIndice, int endIndice = -1)
    {
        if (initialIndice > PointsNumber)
        {
            UnifyDebugger.Log("can I link: initial link > points number");
            return false;
        }
		if (endIndice>PointsNumber)
        {
            UnifyDebugger.Log("can I link: endIndice link > points number");
            return false;
        }
		if(IsInitialLinked(initialIndice)){
			return false;
		}
        // The end must be the dot right after the start. The only other accepted case is a start
        // at the last dot of a circuit. An end of -1 means "no end chosen yet" and skips every end
        // check, which lets BeginLinking test only the start.
        if ((endIndice!=-1) && ((initialIndice + 1 != endIndice) && (initialIndice != PointsNumber - 1 || !allowCircuit)))
        {

			UnifyDebugger.Log("can I link: not a valid input initial=" + initialIndice + " end=" + endIndice);
            return false;
        }

		// The check above lets any end through when the start is the last dot of a circuit. This
		// check narrows that end to dot 0.
		if(allowCircuit&&initialIndice==PointsNumber-1 && endIndice!=0 && endIndice!=-1){
            if (debug)
				UnifyDebugger.Log("can i link allow circuit, should be endindice=" + 0 + " and its is endindice=" + endIndice);
            return false;
        }

		// For example, with links 0→1 and 1→2 made, GetLinksNumber is 2, so only start 2 is
		// accepted.
		if(Sequential&&initialIndice!=GetLinksNumber) {
            if (debug)
				UnifyDebugger.Log("can I link: i=" + initialIndice+ " f="+endIndice + " sequential not allowed,should be initial=" + GetLinksNumber );
            return false;
        }


        if (!allowCircuit)
        {

			// In an open chain of 4 points, once 3 links exist no further link is accepted. A
			// circuit is limited only by each start having one link.
			if(GetLinksNumber>=PointsNumber-1){
				if (debug)
                UnifyDebugger.Log(" can I link: reached total links");
                return false;
            }
        }

		if((endIndice!=-1)&&(initialIndice==endIndice)){
            if (debug)
				UnifyDebugger.Log("can I link: trying to link same dots");
            return false;

        }

        return true;
    }

    /// <summary>
    /// Mirrors CanILink for removal. The link must exist, its end must be the start plus one or the
    /// circuit's wrap to 0, and Sequential allows only the newest link to go.
    /// </summary>
    public bool CanIUnLink(int initialIndice, int endIndice)
    {

        if ((endIndice!=-1)&&(initialIndice == endIndice))
        {
            if (debug)
				UnifyDebugger.Log("trying to link same dots");
            return false;
        }
		if (initialIndice == PointsNumber - 1 && allowCircuit&&endIndice!=0)
        {
            if (debug)
				UnifyDebugger.Log("can I unlink: i=" + initialIndice+ " f="+endIndice + " sequential not allowed,should be initial=" + GetLinksNumber );
            return false;
        }
		// For example, with 3 links made, a start below 2 is refused, while start 2 (the newest
		// link) may be removed. The circuit's closing link is exempt.
		if(Sequential&&initialIndice<GetLinksNumber-1){

			if(initialIndice!=PointsNumber-1 || !allowCircuit){
				if (debug)
            UnifyDebugger.Log("can I unlink: i=" + initialIndice+ " f="+endIndice + " sequential not allowed,should be initial=" + GetLinksNumber );
            return false;
            }
        }
        if (initialIndice > PointsNumber)
        {
            UnifyDebugger.Log("initial link > points number");
            return false;
        }
		if (endIndice>= PointsNumber)
        {
            UnifyDebugger.Log("endIndice link > points number");
            return false;
        }
	
        if (!IsInitialLinked(initialIndice))
        {
			if(debug)
			UnifyDebugger.Log("this point is not linked initial=" + initialIndice + " end=" + endIndice);
            return false;
        }
		
        if ((endIndice!=-1)&&(endIndice != initialIndice + 1))
        {

            if (allowCircuit)
            {
				if(initialIndice !=PointsNumber-1 || endIndice !=0){
					if (debug)
					UnifyDebugger.Log(" sequential not allowed, should be endindice=" + (initialIndice + 1) + " and its is endindice=" + endIndice);
	                return false;
				}
            }
            else
            {
				
				if (debug)
					UnifyDebugger.Log(" sequential not allowed, should be endindice=" + (initialIndice + 1) + " and its is endindice=" + endIndice);
                return false;
            }



        }

        return true;
    }

    /// <summary>
    /// The link is removed by erasing the line on its end dot, which is where the link is stored. A
    /// disconnect event follows outside initialization, and the all-disconnected event follows too
    /// in play mode once no link is left.
    /// </summary>
    public bool unLink(int initial, int end)
    {

		if(!CanIUnLink(initial,end)){
            return false;
        }
        if (debug)
		UnifyDebugger.Log("unlinking " + initial + "-" + end + " ");
		GetDotsBehaviours[end].EraseLine();

		if(initializing){
			return true;
		}

		RaiseEventDotDisConnected ();
		if (GetLinksNumber == 0&&Application.isPlaying){
			RaiseEventAllDotsDisConnected();
		}
       
		
        return true;
    }

    /// <summary>
    /// In a circuit, dot 0 is reported as reached from the last dot without looking at the dots.
    /// Otherwise this returns the predecessor stored on the active dot at endindice, or -1.
    /// </summary>
    public int GetInitialLink(int endindice)
    {
        if (allowCircuit && endindice==0 )
            return PointsNumber-1;
        
       
        foreach (DotBehaviour aux in GetDotsBehaviours)
        {
            if (aux.gameObject.activeSelf)
            {
                if (aux.indice == endindice)
                {
                    return aux.indiceLinked;

                }
            }
        }
        return -1;
    }
    /// <summary>
    /// The inverse of GetInitialLink. In a circuit the last dot maps to 0 directly; otherwise this
    /// finds the active dot that records initial as its predecessor.
    /// </summary>
    public int GetEndLink(int initial)
    {
        if (allowCircuit && initial == PointsNumber - 1)
            return 0;
       
        foreach (DotBehaviour aux in GetDotsBehaviours)
        {
            if (aux.gameObject.activeSelf)
            {
                if (aux.indiceLinked == initial)
                {
                    return aux.indice;

                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Handles a drag in direct mode that has reached dot aux.
    /// </summary>
    private void CheckMoveDot(DotBehaviour aux)
    {
        if (allowDirectMode)
        {
            if (isLinking)
            {
                // With allowTurnOffDots, only the dot the drag currently starts from matters.
                // Reaching it removes the link into it and moves the start back to its
                // predecessor, so each visit undoes one link. Any other dot is ignored.
                if (allowTurnOffDots)
                {
                    if (indiceStackInput.Peek() == aux.indice)
                    {
                        if (debug)
							UnifyDebugger.Log("Direct Mode allowTurnOffDots=> dislink");

                        int initialAux = GetInitialLink(aux.indice);
                        // A dot that nothing links into has no predecessor, and the drag goes on
                        // from it.
                        if (initialAux == -1)
                            return;
                        EndLinking();
						unLink(initialAux,aux.indice);
						BeginLinking(initialAux);
                        return;
                    }
                    else
                    {
                        if (debug)
							UnifyDebugger.Log("Direct Mode allowTurnOffDots => not dislink ");
                        return;
                    }
                }
                if (indiceStackInput.Peek() == aux.indice)
                {
                    return;
                }
				UnifyDebugger.Log("linking initial="+indiceStackInput.Peek());
                // Only the next dot in order continues the chain, and in circuit mode the last dot
                // continues to 0.
                if (indiceStackInput.Peek() + 1 == aux.indice || indiceStackInput.Peek() == PointsNumber - 1 && aux.indice == 0 && allowCircuit)
                {
                    // FinishLink empties the stack, so the reached dot is pushed as the new start
                    // and the drag carries on along the chain.
                    FinishLink();
                    BeginLinking(aux.indice);

                }else
                {
                    if (debug)
						UnifyDebugger.Log("Direct Mode allowTurnOffDots => not link not valid sequence initial="+GetEndLink(indiceStackInput.Peek())+" end="+aux.indice);
                    return;
                }

            }
        }
    } 
	/// <summary>
	/// While linking, releasing every touch cancels the link, and a touch over a dot is handed to
	/// CheckMoveDot. When idle, the first touch must fall in a rectangle centred on the module
	/// position with the collider's size, ignoring the collider's center; position (0, 0) and size
	/// (800, 600) cover x -400..400 and y -300..300.
	/// </summary>
	public void CheckToBeginLinking(){
		if (isLinking)
        {
            if (global::TouchScript.TouchManager.Instance.TouchesCount == 0)
            {
				UnifyDebugger.Log("canceling linking");
                EndLinking();
                return;
            }

            DotBehaviour aux = DotBehaviour.RayCastToDotBehaviour(TouchManager.Instance.Touches[0]);

            if (aux == null)
            {
                UnifyDebugger.Log("didnt find any dot to continue");
                return;
            }
			CheckMoveDot(aux);

        }
        else
        {
			
			if(global::TouchScript.TouchManager.Instance.TouchesCount==0)
				return;
            Vector3 pointTouched = Camera.main.ScreenToWorldPoint(TouchScript.TouchManager.Instance.Touches[0].Position);

			Rect rectLooking = new Rect (transform.position-(Vector3)(myBoxCollider.size/2f),myBoxCollider.size);
			if(!rectLooking.Contains(new Vector2(pointTouched.x,pointTouched.y))){
				return;
			}
            DotBehaviour aux = DotBehaviour.RayCastToDotBehaviour(TouchManager.Instance.Touches[0]);

            if (aux == null)
            {
				UnifyDebugger.Log("didnt find any dot to start");
                return;
            }   
            Touch(aux.indice);
			UnifyDebugger.Log("CheckToBeginLinking: OnTouchBegan="+aux.indice);
        }
    }
    #endregion




    #region unity functions
    /// <summary>
    /// The module size is the background image's local scale, which UpdateBackground also writes.
    /// </summary>
    public override Vector2 rectSize
    {
        get
        {
            return imageBackground.transform.localScale;
        }
        set
        {
            imageBackground.transform.localScale = value;
        }
    }
    private Canvas _myCanvas;
    private Canvas myCanvas
    {
        get
        {
            if (_myCanvas == null)
            {
                _myCanvas = GetComponent<Canvas>();
            }
            return _myCanvas;
        }
    }
    /// <summary>
    /// Dots are created and placed before they, their labels and their lines are styled. The module
    /// collider stays off here until Start enables it.
    /// </summary>
    public override void OnInstantiate()
    {
        myCanvas.worldCamera = Camera.main;
        GetComponent<Collider>().enabled = false;
        UpdateBackground();
        UpdateDots();
        UpdateDotProperties();
        UpdateLabelProperties();
        UpdateLineProperties();
    }
    #endregion

    #region visibility
    public override void SetVisible(bool isVisible)
    {
        showDot = isVisible;
        ShowLabel = isVisible;
        // The lines are hidden or shown as they are: ShowLines links or unlinks every dot.
        foreach (DotBehaviour dot in GetDotsBehaviours)
            dot.lineRenderer.enabled = isVisible;
        // UpdateBackground below applies this together with the editor override.
        showImage=isVisible;

        UpdateBackground();
        UpdateDotProperties();
        UpdateLabelProperties();
    }

    public override void SetTouchable(bool isTouchable)
    {
        if(debug)
			UnifyDebugger.Log("SetTouchable="+isTouchable);
        SetDotsTouchable(isTouchable);
    }
    #endregion visibility



    /// <summary>
    /// Erases lines without going through CanIUnLink, so Sequential and circuit rules do not apply
    /// here.
    /// </summary>
    [SuperTriggerAction(actionTurnOffAllConections, actionTurnOffAllConectionsDescription)]
	public void TurnOffAllConections()
    {
        UnifyDebugger.Log("TurnOffAllConections being called");

        // Every consecutive pair is erased without checking whether it was linked. A disconnect
        // event is raised for each pair, so listeners may see more events than real links. The
        // all disconnected event is raised once, when no link is left.
        bool allDisconnectedRaised = false;
        for (int initial = 0; initial < GetDotsBehaviours.Count - 1; initial++)
        {
            int end = initial + 1;
            if (debug)
				UnifyDebugger.Log("unlinking " + initial + "-" + end+" ");


			GetDotsBehaviours[end].EraseLine();

			if(!initializing){
				RaiseEventDotDisConnected ();
				if (GetLinksNumber == 0 && !allDisconnectedRaised){
					allDisconnectedRaised = true;
					RaiseEventAllDotsDisConnected();
				}
			}
        }
		// The closing link of a circuit is stored on dot 0, so erasing dot 0's line removes it.
		if (allowCircuit)
        {
			int initial = PointsNumber - 1;
			int end = 0;
            if (debug)
				UnifyDebugger.Log("unlinking " + initial + "-" + end+" ");
			GetDotsBehaviours[end].EraseLine();

			if(!initializing){
				RaiseEventDotDisConnected ();
				if (GetLinksNumber == 0 && !allDisconnectedRaised){
					allDisconnectedRaised = true;
					RaiseEventAllDotsDisConnected();
				}
			}
        }
        
       UpdateBackground();
    }
    /// <summary>
    /// Each pair goes through Link and so through CanILink. Pairs already linked are refused, and
    /// events fire for each new link outside initialization and edit mode. With 4 points it tries
    /// 0→1, 1→2 and 2→3, then 3→0 in a circuit.
    /// </summary>
    [SuperTriggerAction(actionTurnOnAllConnections, actionTurnOnAllConectionsDescription)]
	public void TurnOnAllConnections()
	{
		if (PointsNumber < 2) {
			UnifyDebugger.Log ("not enough points :( ");
			return;
		}
        for (int initial = 0; initial < PointsNumber -1; initial++)
        {
            Link(initial, initial + 1);
        }
        if (allowCircuit)
        {
            Link(PointsNumber-1, 0);

        }else
        {
            // In an open chain, dot 0's line is erased so that no closing link is left on dot 0.
            int aux = PointsNumber - 1;
            int end = 0;
            if (debug)
                UnifyDebugger.Log("unlinking " + aux + "-" + end + " ");


            GetDotsBehaviours[end].EraseLine();
        }
		
    }
    [SuperTriggerAction(actionShowBackGround, actionShowBackGroundDescription)]
    public void ShowBackground()
    {
        showImage = true;
        UpdateBackground();
    }
    
    [SuperTriggerAction(actionHideBackGround, actionHideBackGroundDescription)]
    public void HideBackground()
    {
        showImage = false;
        UpdateBackground();

    }


    /// <summary>
    /// Both arrays are built in the same order, so actionNames[i] names actions[i].
    /// </summary>
    public override void GetActions(out string[] actionNames, out System.Action[] actions){
		actionNames = new string[] {actionTurnOffAllConections,	actionTurnOnAllConnections,actionShowBackGround,actionHideBackGround};
       



        actions = new Action[] {TurnOffAllConections,	TurnOnAllConnections,ShowBackground,HideBackground};
	}
	public override void GetEvents(out string[] eventNames){
		eventNames = new string[] {evFirstDotConnected,evAllDotsConnected,evDotConnected,evDisConnected,evAllDotsDisconnected};
	}

	/// <summary>
	/// Applies showImageOnComplete to the background before raising, so listeners see the finished
	/// state.
	/// </summary>
	public void RaiseEventAllDotsConnected(){
		if (initializing) {
			UnifyDebugger.Log ("no events in initialiazing");
			return;
		}

        showImage = showImageOnComplete;
		UpdateBackground();


		UnifyDebugger.Log("All dots connected!");
		RaiseEvent(evAllDotsConnected);
		RaiseEvent(dotAllConnectedInvoker);
	}
	public void RaiseEventDotDisConnected(){
		if (initializing) {
			UnifyDebugger.Log ("no events in initialiazing");
			return;
		}

		UnifyDebugger.Log("Dot Disconnected!");
		RaiseEvent(evDisConnected);
		RaiseEvent(dotDisConnectedInvoker);
	}
	public void RaiseEventDotConnected(){
		if (initializing) {
			UnifyDebugger.Log ("no events in initialiazing");
			return;

		}

		UnifyDebugger.Log("Dot connected!");
		RaiseEvent(evDotConnected);
		RaiseEvent(dotConnectedInvoker);
	}

	public void RaiseEventFirstDotConnected ()
	{
		if (initializing) {
			UnifyDebugger.Log ("no events in initialiazing");
			return;

		}
		UnifyDebugger.Log("dirst dot connected");
		RaiseEvent(evFirstDotConnected);
		RaiseEvent(dotFirstConnectedInvoker);
	}
	public void RaiseEventAllDotsDisConnected ()
	{
		if (initializing) {
			UnifyDebugger.Log ("no events in initialiazing");
			return;

		}
		RaiseEvent(evAllDotsDisconnected);
		RaiseEvent(allDotsDisconnectedInvoker);
		UnifyDebugger.Log("all dots disconnected");
	}

	#region PointsHandler	

    /// <summary>
    /// The order of the points defines the dot indices and therefore the link order. AddPoint
    /// refuses a point that is already in the list.
    /// </summary>
    public List<Vector2> _points = new List<Vector2>();
	/// <summary>
	/// After adding, the dots, labels and lines are rebuilt, which relinks or unlinks every pair
	/// according to ShowLines.
	/// </summary>
	public bool AddPoint(Vector2 point){
		if (_points.Contains (point)) {
			UnifyDebugger.Log ("point already exists");
			return false;
		}
		UnifyDebugger.Log ("added point=" + point);
		_points.Add (point);
		UpdateDots ();
		UpdateLabelProperties();
		UpdateLineProperties();
		return true;
	}
	public int PointsNumber{
		get{
			return _points.Count;
		}
	}
	/// <summary>
	/// An index outside 0..Count-1 logs and returns (0, 0) instead of throwing.
	/// </summary>
	public Vector2 Point(int indice)
    {
        if (indice <_points.Count && indice>=0)
        {
            return _points[indice];
        }
        else
        {
            UnifyDebugger.Log("failed to load indice");
            return Vector2.zero;
        }
    }
    /// <summary>
    /// Removing a point shifts every later index down by one, and UpdateDots then rebuilds the
    /// dots.
    /// </summary>
    public bool RemovePoint(Vector2 point)
    {
        if (_points.Contains(point))
        {
            UnifyDebugger.Log("removed point=" + point);
            _points.Remove(point);
            UpdateDots();
            return true;
        }
        else
        {
            UnifyDebugger.Log("point not found");
            return false;
        }
    }
    /// <summary>
    /// Keeps the point's place in the order. For points A, B, C, moving B to D finds index 1,
    /// removes B to leave A, C, then inserts at 1 to give A, D, C. UpdateDots runs in RemovePoint
    /// with one point fewer, then again here.
    /// </summary>
    public bool MovePoint(Vector2 before, Vector2 after)
    {
        if (_points.Contains(before))
        {
			var indice = _points.FindIndex(x => x == before);
			RemovePoint(before);
			_points.Insert(indice,after);
			UpdateDots();
			UnifyDebugger.Log("replaced point");

			return true;
        }
        else
        {
            UnifyDebugger.Log("point not found");
            return false;
        }
    }
    /// <summary>
    /// All dots are destroyed first, so the UpdateDots that follows starts from an empty "Dots"
    /// parent.
    /// </summary>
    public void ClearPoints()
    {
        _points.Clear();
		DestroyAllDots ();
		UpdateDots();
    }
	#endregion


	#region TouchScript

	/// <summary>
	/// Holds the start of the pending link, read with Peek. BeginLinking pushes onto it and
	/// EndLinking clears it.
	/// </summary>
	public Stack<int> indiceStackInput = new Stack<int>();
	public enum LinkState{LINKING, IDLE}
	/// <summary>
	/// Touch branches on this state. BeginLinking sets LINKING and EndLinking sets IDLE.
	/// </summary>
	private LinkState _currentLinkState = LinkState.IDLE;






    /// <summary>
    /// A two-step state machine for taps. When idle, an end touch is ignored, and leftover stack
    /// entries are treated as a bad state and reset. When linking, the top of the stack is linked
    /// to the touched dot. If Link refuses, the state and stack stay, so the next touch tries again
    /// from the same start.
    /// </summary>
    public void Touch(int indiceTouched, bool isEndTouch = false)
    {
        if (_currentLinkState == LinkState.IDLE)
        {
            if (isEndTouch)
            {
				if(debug)
					UnifyDebugger.Log("touch end is not valid to begin input");
                return;
            }

			if(indiceStackInput.Count>0){
				EndLinking();

				if(debug)
					UnifyDebugger.LogError("idle state with stack >0: wrong state");

				return;
			}

			if(!allowTurnOffDots){


				BeginLinking(indiceTouched);
			}else{
				if(IsEndLinked(indiceTouched)){
                    var initialAux =  GetInitialLink(indiceTouched);
                    if (Sequential)
                    {
                        // In an open chain, only the end of the newest link may be reopened. With
                        // links 0→1 and 1→2, the count is 2, so touching dot 2 passes and touching
                        // dot 1 is refused.
                        if (indiceTouched != GetLinksNumber && !(allowCircuit) || (allowCircuit&& indiceTouched==0 && initialAux !=PointsNumber-1))
                        {
                            if(debug)
								UnifyDebugger.LogError("allowTurnOffDots, cant dislink , sequential only!  initial="+ initialAux+ " end="+indiceTouched);
                          
                            return;
                        }
                    }
                 unLink(initialAux,indiceTouched);
					BeginLinking(initialAux);
				}
			}
        }
        else if (_currentLinkState == LinkState.LINKING)
        {
            if (indiceStackInput.Count < 1)
            {
				if(debug)
					UnifyDebugger.Log("end linking, wrong state no indice " );
                EndLinking();
                return;
            }
			if(allowTurnOffDots&&allowDirectMode){
				// In this combination, any further touch closes the pending link toward the next
				// index, whichever dot was touched.
				FinishLink();
				return;
			}
            // Outside TAP mode, a begin touch while linking cancels the pending link instead of
            // completing it.
            if (!isEndTouch && dotConnectMode != DotConnectMode.TAP)
            {
                if (debug)
					UnifyDebugger.Log("cant finish link with begin touch");
                EndLinking();

                return;
            }
            int indiceTouchedEnd = indiceTouched;
            int indiceToLinkTop = indiceStackInput.Peek();

            Link(indiceToLinkTop, indiceTouchedEnd);

        }
    }

    /// <summary>
    /// Start dot for the drag line. The isLinking setter reads it to place the first vertex.
    /// </summary>
    private int firstDotDrawing;
	public void BeginLinking(int InitialIndice)
    {
        if(!CanILink(InitialIndice))
        {
            return;
        }
        // Must be set before isLinking becomes true, because the setter anchors the drag line at
        // this index.
        firstDotDrawing = InitialIndice;
		if (dotConnectMode != DotConnectMode.TAP) {
			isLinking=true;
        } 
		indiceStackInput.Push (InitialIndice);
		_currentLinkState = LinkState.LINKING;

        if (debug)
			UnifyDebugger.Log("linking indice=" + InitialIndice + " to...");

      
    }

	/// <summary>
	/// Writes the backing field rather than isLinking, so the drag line's vertices are left for
	/// Update to clear on the next frame.
	/// </summary>
	public void EndLinking()
    {
        _isLinking = false;
        _currentLinkState = LinkState.IDLE;
		indiceStackInput.Clear ();
        if (debug)
			UnifyDebugger.Log("end linking");
    }

	#endregion

	#region GLobalCommands
	/// <summary>
	/// Turns the collider on or off for every dot child, inactive ones included, which decides
	/// whether RayCastToDotBehaviour can find them.
	/// </summary>
	public void SetDotsTouchable(bool touchable){
		foreach (DotBehaviour dot in GetDotsBehaviours) {
			dot.GetComponent<Collider> ().enabled = touchable;
		}
	}
	/// <summary>
	/// Only the module's own collider is changed; the dots keep their current colliders.
	/// </summary>
	public void SetBackgroundTouchable(bool touchable){
		GetComponent<Collider> ().enabled = touchable;
	}
	#endregion GlobalCommads

  
}

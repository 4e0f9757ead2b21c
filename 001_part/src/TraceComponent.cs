/*
 * Lets a user trace over an image by touch: each touch paints soft circular dabs of a fill color
 * into a transparent mask texture that replaces the image's texture, and the painted area is
 * scored against the original image when the touch ends. Start reads the original pixels, creates
 * the mask through the maskTexture getter, builds the brush and counts reference pixels. The touch
 * handlers call Paint, and OnTouchEnded compares the painted ratios with maxErrorRate and
 * minCompleteRate to raise the wrong or right events. CompleteTrace snapshots the mask and starts
 * an iTween fade whose OnFadeUpdate callback fills the target pixels and clears the rest.
 * originalColors, preFadeColors and the mask all use the same row-major pixel indexing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

public class TraceComponent : BaseComponent {

	#region Variables
    /// <summary>
    /// Per-cell paint falloff for one dab, row-major over brushWidth×brushWidth: 0 inside radius,
    /// rising to 1 at radius+softness; Paint adds 1 minus this value to alpha.
    /// </summary>
    private float[] brush;
    private int brushWidth;
    /// <summary>
    /// Pixels of the image as it was before the mask replaced it; a pixel whose r, g and b are all
    /// above 0 counts as target ("white"), and any other pixel counts as "black".
    /// </summary>
    private Color[] originalColors;
    private Color[] preFadeColors;
    /// <summary>
    /// Fractions from 0 to 1 set by OnTouchEnded, CompleteTrace and ResetTrace; IsAlpha reads them
    /// to decide whether the trace is still open.
    /// </summary>
    private float amountCompleted;
    private float amountErrored;
    /// <summary>
    /// Totals of target and non-target pixels in originalColors, counted once in Start and used as
    /// denominators in OnTouchEnded.
    /// </summary>
    private int originalWhiteCount;
    private int originalBlackCount;
    public Texture2D _maskTexture;
	#endregion

    [SerializeField, HideInInspector] private bool _autoComplete = true;
    [HideInInspector, SerializeField] private float _minCompleteRate = 0.6f;
    [HideInInspector, SerializeField] private float _maxErrorRate = 0.2f;
    /// <summary>
    /// Radius and softness are in texture pixels; the brush is built only in Start, so changing
    /// them afterwards has no effect on painting until CalculateBrush runs again.
    /// </summary>
    [HideInInspector, SerializeField] private float _radius = 30;
    [HideInInspector, SerializeField] private float _softness = 10;
    [HideInInspector, SerializeField] private float _viewSize = 1;
    [SerializeField, HideInInspector] private Color _fillColor = new Color32(76, 126, 255, 255);

	public Image3D mainImage;

	[SerializeField, HideInInspector] private Vector2 myScale = Vector2.one;

	#region Events
	private const string minCompleteRatePropertyName = "Min Complete Rate";
	private const string minCompleteRatePropertyDesc = "Description for the <b>Min Complete Rate</b> property.";

	private const string maxErrorRatePropertyName = "Max Error Rate";
	private const string maxErrorRatePropertyDesc = "Description for the <b>Max Error Rate</b> property.";

	private const string autoCompletePropertyName = "Auto Complete";
	private const string autoCompletePropertyDesc = "Description for the <b>Auto Complete</b> property.";

	private const string sizePropertyName = "Size";
	private const string sizePropertyDesc = "Description for the <b>Size</b> property.";

	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";

	private const string radiusPropertyName = "Radius";
	private const string radiusPropertyDesc = "Description for the <b>Radius</b> property.";

	private const string softnessPropertyName = "Softness";
	private const string softnessPropertyDesc = "Description for the <b>Softness</b> property.";

	private const string fillColorPropertyName = "Fill Color";
	private const string fillColorPropertyDesc = "Description for the <b>Fill Color</b> property.";

	private const string resetTraceActionName = "Reset Trace";
	private const string resetTraceActionDesc = "Description for the <b>Reset Trace</b> action.";

	private const string completeTraceActionName = "Complete Trace";
	private const string completeTraceActionDesc = "Description for the <b>Complete Trace</b> action.";

	/// <summary>
	/// These public names match the const event names and serve as keys in eventsList and as
	/// arguments to RaiseEvent.
	/// </summary>
	public static readonly string evCompletedTraceRight = "Completed Trace Right";
	private const string completedTraceRightEventName = "Completed Trace Right";
	private const string completedTraceRightEventDesc = "Description for the <b>Completed Trace Right</b> event.";

	public static readonly string evCompletedTraceWrong = "Completed Trace Wrong";
	private const string completedTraceWrongEventName = "Completed Trace Wrong";
	private const string completedTraceWrongEventDesc = "Description for the <b>Completed Trace Wrong</b> event.";

	public static readonly string evResetedTrace = "Reseted Trace";
	private const string resetedTraceEventName = "Reseted Trace";
	private const string resetedTraceEventDesc = "Description for the <b>Reseted Trace</b> event.";

	public static readonly string evTouchedTrace = "Touched Trace";
	private const string touchedTraceEventName = "Touched Trace";
	private const string touchedTraceEventDesc = "Description for the <b>Touched Trace</b> event.";

	public static readonly string evTouchTraceEnded = "Touch Trace Ended";
	private const string touchTraceEndedEventName = "Touch Trace Ended";
	private const string touchTraceEndedEventDesc = "Description for the <b>Touch Trace Ended</b> event.";

	/// <summary>
	/// Backing delegate for the event below; RaiseEvent(completedTraceRightInvoker) invokes
	/// whatever handlers the accessors have added.
	/// </summary>
	private EventHandler<EventArgs> completedTraceRightInvoker;
	[SuperTriggerEvent(completedTraceRightEventName, completedTraceRightEventDesc)]
	public event EventHandler<EventArgs> completedTraceRightEvent
	{
		add
		{
			completedTraceRightInvoker += value;
		}
		remove
		{
			completedTraceRightInvoker -= value;
		}
	}

	private EventHandler<EventArgs> completedTraceWrongInvoker;
	[SuperTriggerEvent(completedTraceWrongEventName, completedTraceWrongEventDesc)]
	public event EventHandler<EventArgs> completedTraceWrongEvent
	{
		add
		{
			completedTraceWrongInvoker += value;
		}
		remove
		{
			completedTraceWrongInvoker -= value;
		}
	}

	private EventHandler<EventArgs> resetedTraceInvoker;
	[SuperTriggerEvent(resetedTraceEventName, resetedTraceEventDesc)]
	public event EventHandler<EventArgs> resetedTraceEvent
	{
		add
		{
			resetedTraceInvoker += value;
		}
		remove
		{
			resetedTraceInvoker -= value;
		}
	}

	private EventHandler<EventArgs> touchedTraceInvoker;
	[SuperTriggerEvent(touchedTraceEventName, touchedTraceEventDesc)]
	public event EventHandler<EventArgs> touchedTraceEvent
	{
		add
		{
			touchedTraceInvoker += value;
		}
		remove
		{
			touchedTraceInvoker -= value;
		}
	}

	private EventHandler<EventArgs> touchTraceEndedInvoker;
	[SuperTriggerEvent(touchTraceEndedEventName, touchTraceEndedEventDesc)]
	public event EventHandler<EventArgs> touchTraceEndedEvent
	{
		add
		{
			touchTraceEndedInvoker += value;
		}
		remove
		{
			touchTraceEndedInvoker -= value;
		}
	}
	#endregion

	#region Properties
	[SuperTriggerProperty(minCompleteRatePropertyName, minCompleteRatePropertyDesc)]
	public float minCompleteRate
	{
		get
		{
			return _minCompleteRate;
		}

		set
		{
			_minCompleteRate = value;
		}
	}

	[SuperTriggerProperty(maxErrorRatePropertyName, maxErrorRatePropertyDesc)]
	public float maxErrorRate
	{
		get
		{
			return _maxErrorRate;
		}

		set
		{
			_maxErrorRate = value;
		}
	}

	[SuperTriggerProperty(autoCompletePropertyName, autoCompletePropertyDesc)]
	public bool autoComplete
	{
		get
		{
			return _autoComplete;
		}

		set
		{
			_autoComplete = value;
		}
	}

	[SuperTriggerProperty(sizePropertyName, sizePropertyDesc)]
	public Vector2 size
	{
		get
		{
			// Reading size creates the mask if it does not exist yet, since it goes through the
			// maskTexture getter.
			return new Vector2(maskTexture.width, maskTexture.height);
		}
	}

	[SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
	public float viewSize
	{
		get
		{
			return _viewSize;
		}

		set
		{
			// Negative values become 0; scale is always derived from the base myScale, e.g.
			// myScale (0.5, 0.5) with viewSize 2 gives scale (1, 1).
			_viewSize = Mathf.Max(value, 0);
			scale = myScale * _viewSize;
		}
	}

	[SuperTriggerProperty(radiusPropertyName, radiusPropertyDesc)]
	public float radius
	{
		get
		{
			return _radius;
		}

		set
		{
			_radius = value;
		}
	}

	[SuperTriggerProperty(softnessPropertyName, softnessPropertyDesc)]
	public float softness
	{
		get
		{
			return _softness;
		}

		set
		{
			_softness = value;
		}
	}

	[SuperTriggerProperty(fillColorPropertyName, fillColorPropertyDesc)]
	public Color fillColor
	{
		get
		{
			return _fillColor;
		}

		set
		{
			_fillColor = value;
		}
	}
	#endregion

	#region Actions
	/// <summary>
	/// es: Recarga la imagen original
	/// en: Reload the original image
	/// </summary>
	[SuperTriggerAction(resetTraceActionName, resetTraceActionDesc)]
	public void ResetTrace()
	{
		// Stops a running CompleteTrace fade so that OnFadeUpdate cannot repaint over the cleared
		// mask.
		iTween.Stop(gameObject, "value");

		// Every pixel becomes fully transparent, which is the same empty state the maskTexture
		// getter creates.
		var pixels = new Color[maskTexture.width * maskTexture.height];

		for (var i = 0; i < pixels.Length; i++)
		{
			pixels[i] = new Color(0, 0, 0, 0);
		}
		maskTexture.SetPixels(pixels);
		maskTexture.Apply();

		amountErrored = 0;
		amountCompleted = 0;

		RaiseEvent(evResetedTrace);
		RaiseEvent(resetedTraceInvoker);
	}

	/// <summary>
	/// es: Pinta toda la imagen
	/// en: Paint the entire image
	/// </summary>
	[SuperTriggerAction(completeTraceActionName, completeTraceActionDesc)]
	public void CompleteTrace()
	{
		// Snapshot of the painted mask; every fade frame is rebuilt from it rather than from the
		// previous frame.
		preFadeColors = maskTexture.GetPixels();
		// Tweens a value from 1 to 0 over 0.2 seconds, calling OnFadeUpdate by name with the
		// current value on each update.
		iTween.ValueTo(gameObject, new Hashtable 
			{
				{ "from", 1f },
				{ "to", 0f },
				{ "time", 0.2f },
				{ "onupdate", "OnFadeUpdate" }
			});

		amountErrored = 0;
		// Setting completion to 1 makes IsAlpha return false as long as minCompleteRate is at most
		// 1.
		amountCompleted = 1;

		RaiseEvent(evCompletedTraceRight);
		RaiseEvent(completedTraceRightInvoker);
	}
	#endregion

	#region Integration

	private Texture2D maskTexture
	{
		get
		{
			// The mask is created lazily with the dimensions of mainImage.texture at that moment,
			// and it then replaces that texture, so later reads of mainImage.texture return the
			// mask.
			if (_maskTexture == null)
			{
				_maskTexture = new Texture2D(mainImage.texture.width, mainImage.texture.height);
				_maskTexture.name = "MemoryTexture2D";

				var pixels = new Color[_maskTexture.width * _maskTexture.height];

				for (var i = 0; i < pixels.Length; i++)
				{
					pixels[i] = new Color(0, 0, 0, 0);
				}
				_maskTexture.SetPixels(pixels);
				_maskTexture.Apply();

				mainImage.texture = _maskTexture;
			}

			return _maskTexture;
		}
	}
	#endregion

	#region Instance Callbacks
	protected override void Awake()
	{
		base.Awake();

	}

    protected override void Start()
    {
        base.Start();

		// Touch input is taken from a MetaGesture added to the image's object at runtime, with its
		// began, moved and ended callbacks routed to the handlers below.
		mainImage.gameObject.AddComponent<TraceHitTest>().trace = this;
		var tapGesture = mainImage.gameObject.AddComponent<MetaGesture>();
        tapGesture.TouchPointBegan += OnTouchBegan;
        tapGesture.TouchPointMoved += OnTouchMoved;
        tapGesture.TouchPointEnded += OnTouchEnded;

		// This must run before the maskTexture read on the next line, because the getter swaps
		// mainImage.texture for the transparent mask; in reverse order the reference pixels would
		// be the mask's.
		originalColors = (mainImage.texture as Texture2D).GetPixels();
		_maskTexture = maskTexture;

		brushWidth = 0;
        CalculateBrush();

        // Example: a 100×100 image with 1,200 pixels whose r, g and b are all above 0 gives
        // originalWhiteCount 1,200 and originalBlackCount 8,800.
        originalWhiteCount = originalBlackCount = 0;
        for (int i = 0; i < originalColors.Length; i++)
        {
            if (originalColors[i].r > 0 && originalColors[i].g > 0 && originalColors[i].b > 0)
            {
                originalWhiteCount++;
            }
            else
            {
                originalBlackCount++;
            }
        }
    }

    void OnDestroy()
    {

    }

    #region Events consumers
    void OnTouchBegan(object sender, MetaGestureEventArgs args)
    {
        RaiseEvent(evTouchedTrace);
        RaiseEvent(touchedTraceInvoker);

        // textureCoord is a 0–1 UV position, scaled to pixels by size: (0.5, 0.25) on a 512×256
        // mask gives (256, 64).
        Paint(Vector2.Scale(args.TouchPoint.Hit.textureCoord, size));
    }

    void OnTouchMoved(object sender, MetaGestureEventArgs args)
    {
		RaycastHit hit;
		// Moved touches cast a fresh ray from the touch layer's camera against the image collider;
		// a touch outside the collider paints nothing.
		if (mainImage.GetComponent<Collider>().Raycast(args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position), out hit, float.MaxValue))
		{

			try
			{
				Paint(Vector2.Scale(hit.textureCoord, size));
			}
			catch (Exception e)
			{
				// Logs the UV, the mask size and their product so that a failing position can be
				// traced back.
				UnifyDebugger.LogError("Trace: " + e.Message + "(" + hit.textureCoord.ToString("F4") + " * " + size + " = " + Vector2.Scale(hit.textureCoord, size) + ")");
			}
		}
    }

    void OnTouchEnded(object sender, MetaGestureEventArgs args)
    {
        RaiseEvent(evTouchTraceEnded);
        RaiseEvent(touchTraceEndedInvoker);

        int whiteCount = 0, blackCount = 0;
        // A mask pixel counts as painted only when its alpha is at least 0.9, so a lone soft edge
        // does not count until overlapping dabs add up.
        Color[] texturePixels = maskTexture.GetPixels();
        for (int i = 0; i < texturePixels.Length; i++)
        {
            if (texturePixels[i].a >= 0.9f)
            {
                if (originalColors[i].r > 0 && originalColors[i].g > 0 && originalColors[i].b > 0)
                {
                    whiteCount++;
                }
                else
                {
                    blackCount++;
                }
            }
        }

		// Example: 300 of 1,200 target pixels painted gives amountCompleted 0.25. With float
		// division, a zero denominator gives NaN when nothing was counted and Infinity otherwise.
		amountErrored = (float)blackCount / originalBlackCount;
		amountCompleted = (float)whiteCount / originalWhiteCount;

        UnifyDebugger.Log("Right: " + amountCompleted.ToString("F2") + '\n' +
            "Wrong: " + amountErrored.ToString("F2"));

        // The error test comes first, so a trace that is both mostly complete and over the error
        // limit is reported as wrong. Every touch end re-scores the whole mask from scratch.
        if (amountErrored >= maxErrorRate)
        {
            RaiseEvent(evCompletedTraceWrong);
            RaiseEvent(completedTraceWrongInvoker);
        }
        else if (amountCompleted >= minCompleteRate)
        {
            // CompleteTrace raises Right itself; otherwise it is raised here, once either way.
            if (autoComplete) CompleteTrace();
            else
            {
                RaiseEvent(evCompletedTraceRight);
                RaiseEvent(completedTraceRightInvoker);
            }
        }
    }
    #endregion
    #endregion
    #region Methods
    void CalculateBrush()
    {
        // Example: radius 30 and softness 10 give a width of 80; radius 30.5 gives floor(81) = 81,
        // bumped to 82 so the center lands on a whole pixel.
        brushWidth = Mathf.FloorToInt((radius + softness) * 2);
        if (brushWidth % 2 != 0) brushWidth++;

        brush = new float[brushWidth * brushWidth];
        // The center is at integer coordinates, e.g. (40, 40) for width 80, and distances below
        // are measured from cell corners.
        Vector2 center = new Vector2(brushWidth / 2, brushWidth / 2);
        for (int y = 0; y < brushWidth; y++)
        {
            for (int x = 0; x < brushWidth; x++)
            {
                int i = y * brushWidth + x;
                float dist = Vector2.Distance(new Vector2(x, y), center);
                // With radius 30 and softness 10, distance 25 gives 0 (full paint), 35 gives 0.5,
                // and 40 or more gives 1 (no paint), which includes the square's corners.
                brush[i] = Mathf.Clamp01((dist - radius) / softness);
            }
        }
    }

    void Paint(Vector2 pos)
    {
        // Bottom-left corner of the brush block centered on pos: pos (10, 100) with width 80 gives
        // x = -30, y = 60.
        int x = (int)pos.x - brushWidth / 2;
        int y = (int)pos.y - brushWidth / 2;

        int xOut = x + brushWidth;
        int yOut = y + brushWidth;

        // Offsets into the brush that skip the parts hanging off the mask: x = -30 gives xBrushMin
        // 30, and xOut 50 inside the mask keeps xBrushMax at 80, a span of 50.
        int xBrushMin = x >= 0 ? 0 : Mathf.Abs(x);
        int yBrushMin = y >= 0 ? 0 : Mathf.Abs(y);
        int xBrushMax = xOut < size.x ? brushWidth : brushWidth - (xOut - (int)size.x);
        int yBrushMax = yOut < size.y ? brushWidth : brushWidth - (yOut - (int)size.y);

        // After clamping, the texture block for that example runs from x 0 to 50, a width of 50
        // that matches the brush span.
        x = Mathf.Clamp(x, 0, (int)size.x);
        y = Mathf.Clamp(y, 0, (int)size.y);
        xOut = Mathf.Clamp(xOut, 0, (int)size.x);
        yOut = Mathf.Clamp(yOut, 0, (int)size.y);

        int width = xOut - x;
        int height = yOut - y;

        // A dab wholly off the mask fails this check: x = -100 gives a texture width of 0 against
        // a brush span of -20, so it is logged and skipped.
        if (width != xBrushMax - xBrushMin || height != yBrushMax - yBrushMin)
        {
            UnifyDebugger.LogError("Trace: texture block " + width + "x" + height + " for brush block " + (xBrushMax - xBrushMin) + "x" + (yBrushMax - yBrushMin));
            return;
        }

        // GetPixels returns the block row by row, matching the iTexture index below.
        Color[] texturePixels = maskTexture.GetPixels(x, y, width, height);
        for (int yBlock = 0; yBlock < height; yBlock++)
        {
            for (int xBlock = 0; xBlock < width; xBlock++)
            {
                int iTexture = yBlock * width + xBlock,
                    iBrush = (yBrushMin + yBlock) * brushWidth + (xBrushMin + xBlock);

                Color color = fillColor;
                // RGB is replaced by fillColor while alpha accumulates, so repeated dabs over a
                // soft edge keep raising coverage toward the 0.9 scoring threshold.
                color.a = texturePixels[iTexture].a + (1 - brush[iBrush]);
                texturePixels[iTexture] = color;
            }
        }
        maskTexture.SetPixels(x, y, width, height, texturePixels);
        maskTexture.Apply();
    }

    void OnFadeUpdate(float newValue)
    {
        // A clone is taken so that preFadeColors stays the baseline for every frame of the fade.
        Color[] newTexturePixels = (Color[])preFadeColors.Clone();
        for (int i = 0; i < newTexturePixels.Length; i++)
        {
            // As newValue falls from 1 to 0, target pixels rise to a full fillColor and other
            // pixels fade out; at 0.5, targets have alpha of at least 0.5 and the rest at most
            // 0.5.
            if (originalColors[i].r > 0 && originalColors[i].g > 0 && originalColors[i].b > 0)
            {
                newTexturePixels[i] = fillColor;
                newTexturePixels[i].a = Mathf.Max(preFadeColors[i].a, 1 - newValue);
            }
            else
            {
                newTexturePixels[i].a = Mathf.Min(preFadeColors[i].a, newValue);
            }
        }
        maskTexture.SetPixels(newTexturePixels);
        maskTexture.Apply();
    }

	public void SetMaskTexture(Texture texture, UserData imageData)
	{
		mainImage.Init(texture,imageData);
		mainImage.currentSize = new Vector2(texture.width,texture.height);
		// The base scale is the ratio of original to current size, e.g. 1024 over 512 gives 2;
		// viewSize later multiplies this value.
		scale = myScale = new Vector2(mainImage.originalSize.x / mainImage.currentSize.x,mainImage.originalSize.y / mainImage.currentSize.y);
	}

    public bool IsAlpha(RaycastHit hit)
    {
        // The result depends only on the stored ratios: true while neither the completion nor the
        // error threshold has been reached.
        Color pixel = maskTexture.GetPixelBilinear(hit.textureCoord.x, hit.textureCoord.y);

        return !(amountCompleted >= minCompleteRate || amountErrored >= maxErrorRate);
    }

    #endregion
    #region Debug
    void OnDrawGizmos()
    {
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color32(140, 235, 135, 255);
		// Draws the collider's box in local space, with its x and y divided by scale.
		Gizmos.DrawWireCube(Vector3.zero,new Vector3(mainImage.GetComponent<Collider>().bounds.size.x / scale.x, mainImage.GetComponent<Collider>().bounds.size.y / scale.y, mainImage.GetComponent<Collider>().bounds.size.z));
    }
    #endregion

	public override void Reset()
	{

	}

	public override string name { get { return "Trace"; } }
	
	public override void OnInstantiate()
	{
		base.OnInstantiate();
		mainImage.Reset();
	}

	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}

	public override BoxCollider GetMainCollider()
	{
		// The as cast yields null when the image's collider is not a BoxCollider.
		return mainImage.GetComponent<Collider>() as BoxCollider;
	}
	
	public override void UpdateCollider () {}

	public override Vector2 GetMainSize()
	{
		return mainImage.currentSize;
	}

	public override void OnRevert()
	{
		mainImage.Reset();
	}

	public override void OnCluster()
	{

	}

	#region Visibility and Touchability
	protected override void HideColliders_Child()
	{
		// The collider's enabled state follows touchableInHierarchy, which decides whether touches
		// reach the trace.
		mainImage.GetComponent<Collider>().enabled = touchableInHierarchy;
	}

	protected override void HideMeshes()
	{
		mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
	}
	#endregion

	#region Properties
	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// Built once and cached, merging the base actions with the two trace actions; the
			// collection initializer calls Add, so a name already in the base list would throw.
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>(base.actionsList)
				{
					{ resetTraceActionName, ResetTrace },
					{ completeTraceActionName, CompleteTrace }
				};
			}

			return _actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			if (_eventsList == null)
			{
				// Registers the five trace event names with null handlers on top of the base
				// events, built once and cached like actionsList.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList)
				{
					{ evCompletedTraceRight, null },
					{ evCompletedTraceWrong, null },
					{ evResetedTrace, null },
					{ evTouchedTrace, null },
					{ evTouchTraceEnded, null }
				};
			}

			return _eventsList;
		}
	}

	#endregion
}

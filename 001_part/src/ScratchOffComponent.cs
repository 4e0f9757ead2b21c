/*
 * Turns the main image into a scratch-off mask. The image's texture is copied into an editable
 * in-memory texture, and the alpha of that copy is lowered as the user drags, revealing whatever
 * lies behind it. Start attaches a hit-test and a touch gesture to the main image, caches the
 * original pixels and counts those already near-transparent. Touch began and moved convert the
 * touch to texture pixels and send it to Erase (a soft round brush) or MagicLine (everything left
 * of a vertical line is cleared). On touch end, the share of newly transparent pixels is compared
 * with minCompleteRate, which leads to ScratchMask or to the completion events. ScratchMask fades
 * the remainder with iTween and records completion through TriggerAccessEvent, and Start checks
 * that stored state to restore an already completed mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures.Simple;

public class ScratchOffComponent : BaseComponent
{
	# region constants
	
	private const string minCompleteRatePropertyName = "Min Complete Rate";
	private const string minCompleteRatePropertyDesc = "Description for the <b>Min Complete Rate</b> property.";
	
	private const string autoCompletePropertyName = "Auto Complete";
	private const string autoCompletePropertyDesc = "Description for the <b>Auto Complete</b> property.";
	
	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";
	
	private const string radiusPropertyName = "Radius";
	private const string radiusPropertyDesc = "Description for the <b>Radius</b> property.";
	
	private const string softnessPropertyName = "Softness";
	private const string softnessPropertyDesc = "Description for the <b>Softness</b> property.";
	
	private const string magicStartPropertyName = "Magic Start";
	private const string magicStartPropertyDesc = "Description for the <b>Magic Start</b> property.";
	
	private const string useMagicHandlePropertyName = "Use Magic Handle";
	private const string useMagicHandlePropertyDesc = "Description for the <b>Use Magic Handle</b> property.";
	
	private const string magicHandleColorPropertyName = "Magic Handle Color";
	private const string magicHandleColorPropertyDesc = "Description for the <b>Magic Handle Color</b> property.";
	
	private const string scratchModePropertyName = "Scratch Mode";
	private const string scratchModePropertyDesc = "Description for the <b>Scratch Mode</b> property.";

	private const string resetMaskActionName = "Reset Mask";
	private const string resetMaskActionDesc = "Resets the mask to its original state.";

	private const string scratchMaskActionName = "Scratch Mask";
	private const string scratchMaskActionDesc = "Completes the mask and reveals the object behind it.";

	private const string setMagicLinePercentActionName = "Set Magic Line Percent";
	private const string setMagicLinePercentActionDesc = "Sets the magic line X normalized percent position (0..1).";
	private const string setMagicLinePercentActionArg0 = "Normalized Percentage";

	private const string completedMaskEventName = "Scratched Mask";
	private const string completedMaskEventDesc = "Description for the <b>Scratched Mask</b> event.";

	private const string touchedMaskEventName = "Touched Mask";
	private const string touchedMaskEventDesc = "Description for the <b>Touched Mask</b> event.";

	// mode of operation
	public enum ScratchMode
	{
		ERASE,
		MAGICLINE
	}

	/// <summary>
	/// Chooses how touches edit the mask: ERASE stamps the brush and MAGICLINE moves a vertical
	/// reveal line. HideMeshes also reads it, because the handle and separator are only shown in
	/// MAGICLINE.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private ScratchMode _scratchMode = ScratchMode.ERASE;

	# endregion

	# region events
	
	public static readonly string evCompletedMask = completedMaskEventName;
	/// <summary>
	/// Backing delegate for completedMaskEvent. It is invoked from ScratchMask and from
	/// OnTouchEnded when autoComplete is off, but not from the completed-state restore in Start.
	/// </summary>
	private EventHandler<System.EventArgs> completedMaskInvoker;
	[SuperTriggerEvent(completedMaskEventName, completedMaskEventDesc)]
	public event EventHandler<System.EventArgs> completedMaskEvent
	{
		add
		{
			completedMaskInvoker += value;
		}
		
		remove
		{
			completedMaskInvoker -= value;
		}
	}

	public static readonly string evTouchedMask = touchedMaskEventName;
	private EventHandler<System.EventArgs> touchedMaskInvoker;
	[SuperTriggerEvent(touchedMaskEventName, touchedMaskEventDesc)]
	public event EventHandler<System.EventArgs> touchedMaskEvent
	{
		add
		{
			touchedMaskInvoker += value;
		}
		
		remove
		{
			touchedMaskInvoker -= value;
		}
	}
	
	# endregion



	# region backing fields

	[SerializeField]
	[HideInInspector]
	private bool _autoComplete = true;
		
	/// <summary>
	/// Fraction from 0 to 1 of the originally opaque pixels (alpha above 0.25) that must become
	/// transparent before completion fires.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private float _minCompleteRate = 0.5f;

	[SerializeField]
	[HideInInspector]
	private float _radius = 30;

	[SerializeField]
	[HideInInspector]
	private float _softness = 10;

	[SerializeField]
	[HideInInspector]
	private float _viewSize = 1;

	[HideInInspector]
	[SerializeField]
	private float _magicStart = 0.5f;

	[HideInInspector]
	[SerializeField]
	private bool _useMagicHandle = true;

	[SerializeField]
	[HideInInspector]
	private Color _magicHandleColor = Color.white;


	/// <summary>
	/// Per-axis ratio of the image's original size to its texture size, set by SetMaskTexture.
	/// viewSize multiplies it into scale, and CalculateBrush uses it to keep the brush round.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private Vector2 myScale = Vector2.one;

	# endregion

	# region components

	public Image3D mainImage;									// o pedaço a ser raspado
	public Image3D imageHandle;									// o controle para raspar
	public Image3D imageSeparator;								// o separador entre parte raspada e não raspada
	public GameObject handleContainer;							// o objeto contêiner do manipulador

	# endregion

	# region properties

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

	[SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
	public float viewSize
	{
		get
		{
			return _viewSize;
		}
		
		set
		{
			_viewSize = value;
			// Example: myScale (0.5, 2) with viewSize 2 gives scale (1, 4).
			scale = (myScale*value);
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

	[SuperTriggerProperty(magicStartPropertyName, magicStartPropertyDesc)]
	public float magicStart
	{
		get
		{
			return _magicStart;
		}
		
		set
		{
			_magicStart = value;
			// Only the handle moves here; the mask pixels follow magicStart only when Start or
			// ResetMask calls MagicLine.
			UpdateHandlePosition(Vector2.Scale(maskSize, new Vector2(value, 0.5f)));
		}
	}

	[SuperTriggerProperty(useMagicHandlePropertyName, useMagicHandlePropertyDesc)]
	public bool useMagicHandle
	{
		get
		{
			return _useMagicHandle;
		}
		
		set
		{
			_useMagicHandle = value;
			// Recomputes renderer visibility so the handle and separator appear only in MAGICLINE
			// mode with the handle enabled.
			HideMeshes();
		}
	}

	[SuperTriggerProperty(magicHandleColorPropertyName, magicHandleColorPropertyDesc)]
	public Color magicHandleColor
	{
		get
		{
			return _magicHandleColor;
		}
		
		set
		{
			_magicHandleColor = value;
			imageHandle.SetTint(value);
			imageSeparator.SetTint(value);
		}
	}

	[SuperTriggerProperty(scratchModePropertyName, scratchModePropertyDesc)]
	public ScratchMode scratchMode
	{
		get
		{
			return _scratchMode;
		}
		
		set
		{
			_scratchMode = value;
			HideMeshes();
		}
	}

	# endregion

	# region actions
	
	[SuperTriggerAction(resetMaskActionName, resetMaskActionDesc)]
	public void ResetMask()
	{
		// originalColors is captured in Start, so this restore needs Start to have run first.
		if (scratchMode == ScratchMode.ERASE)
		{
			maskTexture.SetPixels(originalColors);
			maskTexture.Apply();
		}
		else if (scratchMode == ScratchMode.MAGICLINE)
		{
			MagicLine(Vector2.Scale(maskSize, new Vector2(magicStart, 0.5f)), true);
		}
		// In MAGICLINE this matches the progress MagicLine has just set from the same magicStart
		// position.
		amountCompleted = magicStart;
	}

	[SuperTriggerAction(scratchMaskActionName, scratchMaskActionDesc)]
	public void ScratchMask()
	{
		// Completion is recorded in the access state before the animation starts.
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
		// Snapshot of the current pixels, which OnFadeUpdate scales on each frame so the fade does
		// not compound frame after frame.
		preFadeColors = maskTexture.GetPixels();
		if (scratchMode == ScratchMode.ERASE)
		{
			Hashtable fadePar = new Hashtable();
			fadePar.Add("from", 1.0f);
			fadePar.Add("to", 0.0f);
			fadePar.Add("time", 0.2f);
			fadePar.Add("onupdate", "OnFadeUpdate");
			// iTween calls OnFadeUpdate by name on this GameObject with values going from 1 to 0
			// over 0.2 seconds, multiplying every remaining alpha by that value.
			iTween.ValueTo(gameObject,fadePar);
		}
		else if (scratchMode == ScratchMode.MAGICLINE)
		{
			Hashtable fadePar = new Hashtable();
			fadePar.Add("from", amountCompleted);
			fadePar.Add("to", 1.0f);
			fadePar.Add("time", 0.2f);
			fadePar.Add("onupdate", "OnMagicUpdate");
			// Sweeps the line from the current progress to the full width, with OnMagicUpdate
			// converting each value into an x position.
			iTween.ValueTo(gameObject,fadePar);
		}
		// Progress is set to 1 at once rather than when the tween ends, so IsAlpha treats cleared
		// pixels as complete from this call on.
		amountCompleted = 1.0f;
		RaiseEvent(evCompletedMask);
		RaiseEvent(completedMaskInvoker);
	}

	[SuperTriggerAction(setMagicLinePercentActionName, setMagicLinePercentActionDesc)]
	public void SetMagicLinePercent(float percent)
	{
		// Does nothing in ERASE mode.
		if (scratchMode == ScratchMode.MAGICLINE)
		{
			percent = Mathf.Clamp01(percent);
			// Example: a percent of 1.5 clamps to 1, which places the line at the right edge and
			// clears the whole mask.
			MagicLine(Vector2.Scale(maskSize, new Vector2(percent, 0.5f)), true);
			// Runs the same pixel-count completion check as a finger lift; OnTouchEnded reads
			// neither argument, so nulls are accepted.
			OnTouchEnded(null, null);
		}
	}
	
	# endregion

	# region implementation

	/// <summary>
	/// Square grid of alpha multipliers, brushSize by brushSize, stored row by row. The value is 0
	/// inside the radius and ramps to 1 at radius plus softness.
	/// </summary>
	private float[] brush;
	private int brushSize;
	private Color[] originalColors, preFadeColors;
	private float amountCompleted = 0.0f;
	/// <summary>
	/// Pixels already at alpha 0.25 or less when Start ran; they are left out of the progress
	/// ratio.
	/// </summary>
	private int originalAlphaCount = 0;
	/// <summary>
	/// Previous touch position in texture pixels; MagicLine compares against it to tell the drag
	/// direction.
	/// </summary>
	private Vector2 lastPos;

	private Texture2D _maskTexture;
	/// <summary>
	/// Lazily copies the main image's pixels into a new texture and points mainImage at the copy,
	/// so all scratching edits the copy. The cast expects a Texture2D whose pixels can be read.
	/// </summary>
	private Texture2D maskTexture
	{
		get
		{
			if (_maskTexture == null)
			{
				_maskTexture = new Texture2D(mainImage.texture.width, mainImage.texture.height);
				_maskTexture.name = "MemoryTexture2D";
				_maskTexture.SetPixels((mainImage.texture as Texture2D).GetPixels());
				_maskTexture.Apply();
				mainImage.texture = _maskTexture;
			}
			
			return _maskTexture;
		}
	}

	public Vector2 maskSize
	{
		get
		{
			// Outside play mode the size comes from the image texture, so the copy is never
			// created and swapped in while editing.
			if (!Application.isPlaying)
			{
				return new Vector2(mainImage.texture.width, mainImage.texture.height);
			}
			else
			{
				return new Vector2(maskTexture.width, maskTexture.height);
			}
		}
	}

	# region monobehaviour events

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		GameObject mainObject = mainImage.gameObject;
		mainObject.AddComponent<ScratchOffHitTest>().scratchOff = this;
		MetaGesture gesture = mainObject.AddComponent<MetaGesture>();
		gesture.TouchPointBegan += OnTouchBegan;
		gesture.TouchPointMoved += OnTouchMoved;
		gesture.TouchPointEnded += OnTouchEnded;
		// Captured before any erasing; ResetMask and GetOriginalPixels restore from this array.
		originalColors = maskTexture.GetPixels();
		originalAlphaCount = 0;
		foreach(Color pixel in originalColors)
		{
			// 0.25 is the same transparency threshold used by OnTouchEnded and IsAlpha.
			if (pixel.a <= 0.25f)
			{
				originalAlphaCount++;
			}
		}
		
		if (scratchMode == ScratchMode.ERASE)
		{
			// The brush is built once here, so later changes to radius, softness or myScale do not
			// reshape it.
			CalculateBrush();
		}
		else if (scratchMode == ScratchMode.MAGICLINE)
		{
			// Example: on a 400-pixel-wide mask with magicStart 0.5, the columns left of x = 200
			// are cleared.
			MagicLine(Vector2.Scale(maskSize, new Vector2(magicStart, 0.5f)), true);
		}

		imageHandle.SetTint(magicHandleColor);
		imageSeparator.SetTint(magicHandleColor);

        Dictionary<string, Dictionary<string, Dictionary<string, ComponentAccessProperties>>> data = ComponentAccessorManager.instance.componentsAccessProperties;
        string type = this.GetType().ToString();
        string location = AppController.CurrentLocation;
		// When the stored access state for this component at this location is 3, the same value
		// TriggerAccessEvent(COMPLETED) records on completion, the mask starts fully faded and completed.
		// No completion handlers are invoked here, only the named event is raised.
		if (data.ContainsKey(type) && data[type].ContainsKey(location) && data[type][location].ContainsKey(guid)
		    && data[type][location][guid].componentAcessDescription == 3)
		{
			preFadeColors = originalColors;
			OnFadeUpdate(0.0f);
			amountCompleted = 1.0f;
			RaiseEvent(evCompletedMask);
		}
	}

	void OnDestroy()
	{

	}

	# endregion

	private void OnTouchBegan(object sender, MetaGestureEventArgs args)
	{
		// Every new touch records the INCOMPLETE access state.
		TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
		RaiseEvent(evTouchedMask);
		RaiseEvent(touchedMaskInvoker);
		// The hit's UV runs from 0 to 1; for example, (0.25, 0.5) on a 400 by 300 mask becomes
		// pixel (100, 150).
		Vector2 pos = Vector2.Scale(args.TouchPoint.Hit.textureCoord, maskSize);
		lastPos = pos;
		if (scratchMode == ScratchMode.ERASE)
		{
			Erase(pos);
		}
		else if (scratchMode == ScratchMode.MAGICLINE)
		{
			// first is true, so the line jumps straight to the touched x instead of sweeping from
			// lastPos.
			MagicLine(pos, true);

		}
	}

	private void OnTouchMoved(object sender, MetaGestureEventArgs args)
	{
		RaycastHit hit;
		// Each move is raycast again against the main image collider; moves that miss it are
		// ignored and lastPos keeps the last hit.
		if (mainImage.GetComponent<Collider>().Raycast(args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position), out hit, float.MaxValue))
		{
			Vector2 pos = Vector2.Scale(hit.textureCoord, maskSize);
			try
			{
				if (scratchMode == ScratchMode.ERASE)
				{
					Erase(pos);
				}
				else if (scratchMode == ScratchMode.MAGICLINE)
				{
					MagicLine(pos, false);
				}
			}
			catch (Exception exception)
			{
				// The log shows the UV, the mask size and their product, and lastPos is still
				// updated afterwards.
				UnifyDebugger.LogError("Raspadinha: " + exception.Message + "(" + hit.textureCoord.ToString("F4") + " * " + maskSize + " = " + Vector2.Scale(hit.textureCoord, maskSize) + ")");
			}
			lastPos = pos;
		}
	}

	private void OnTouchEnded(object sender, MetaGestureEventArgs args)
	{
		int alphaCount = 0;
		Color[] pixels = maskTexture.GetPixels();
		for (int k = 0; k < pixels.Length; k++)
		{
			if (pixels[k].a <= 0.25f)
			{
				alphaCount++;
			}
		}

		// Example: 1000 pixels, 200 originally transparent and 600 now transparent give (600 -
		// 200) / 800 = 0.5. In MAGICLINE this overwrites the line-based progress.
		amountCompleted = (alphaCount - originalAlphaCount) / (float)(pixels.Length - originalAlphaCount);
		// Completion fires again on every touch end while progress stays at or above the
		// threshold.
		if (amountCompleted >= minCompleteRate)
		{
			// With autoComplete off, completion is only recorded and announced, and the mask keeps
			// its partly scratched pixels.
			if (autoComplete)
			{
				ScratchMask();
			}
			else
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				RaiseEvent(evCompletedMask);
				RaiseEvent(completedMaskInvoker);
			}
		}
	}

	private void CalculateBrush()
	{
		// Example: radius 30 and softness 10 give 80. Radius 30.5 gives floor(81) = 81, which is
		// then bumped to 82.
		brushSize = Mathf.FloorToInt((radius + softness) * 2);
		// An even size makes brushSize / 2 the exact centre used by CalculateBrush and Erase.
		if (brushSize % 2 != 0)
		{
			brushSize++;
		}
		brush = new float[0];
		Array.Resize(ref brush, brushSize*brushSize);
		Vector2 center = new Vector2(brushSize/2, brushSize/2);
		for (int y = 0; y < brushSize; y++)
		{
			for (int x = 0; x < brushSize; x++)
			{
				int index = y*brushSize+x;
				// Sample positions are scaled by myScale so the brush stays circular on screen
				// when the texture is stretched unevenly; the centre is scaled likewise.
				float distance = Vector2.Distance(new Vector2(x * myScale.x, y * myScale.y), Vector2.Scale(center, myScale));
				// Example: at distance 35 with radius 30 and softness 10 the weight is 0.5;
				// anywhere within the radius it is 0, which clears the pixel fully.
				brush[index] = Mathf.Clamp01((distance - radius)/softness);
			}
		}
	}

	private void Erase(Vector2 pos)
	{
		// Bottom-left corner of the brush square centred on pos; for example, pos.x 10 with
		// brushSize 80 gives x = -30.
		int x = (int)pos.x - brushSize/2;
		int y = (int)pos.y - brushSize/2;
		int width = x + brushSize;
		int height = y + brushSize;

		// Offset into the brush where the on-texture part begins; x = -30 skips the first 30 brush
		// columns.
		int blockStartX = (x >= 0 ? 0 : Mathf.Abs(x));
		int blockStartY = (y >= 0 ? 0 : Mathf.Abs(y));
		// Brush columns that still fall inside the texture; a square overrunning the right edge by
		// 20 keeps brushSize - 20 columns.
		int blockWidth = (width < maskSize.x ? brushSize : brushSize - (width - (int)maskSize.x));
		int blockHeight = (height < maskSize.y ? brushSize : brushSize - (height - (int)maskSize.y));

		// The texture rectangle is clamped to the mask so GetPixels stays in range.
		x = Mathf.Clamp(x, 0, (int)maskSize.x);
		y = Mathf.Clamp(y, 0, (int)maskSize.y);
		width = Mathf.Clamp(width, 0, (int)maskSize.x);
		height = Mathf.Clamp(height, 0, (int)maskSize.y);

		int getWidth = width - x;
		int getHeight = height - y;

		// When the clipped texture rectangle and the brush window differ in size, the stroke is
		// logged and skipped.
		if (getWidth != blockWidth - blockStartX || getHeight != blockHeight - blockStartY)
		{
			UnifyDebugger.LogError("Raspadinha: texture block " + getWidth + "x" + getHeight + " for brush block " + (blockWidth - blockStartX) + "x" + (blockHeight - blockStartY));
			return;
		}

		Color[] block = maskTexture.GetPixels(x, y, getWidth, getHeight);
		for (int j = 0; j < getHeight; j++)
		{
			for (int i = 0; i < getWidth; i++)
			{
				int index = j * getWidth + i;
				int brushIndex = (blockStartY + j) * brushSize + (blockStartX + i);
				Color pixel = block[index];
			    // Alpha is multiplied, so repeated passes only ever lower it.
			    pixel.a *= brush[brushIndex];
				block[index] = pixel;
			}
		}

		maskTexture.SetPixels(x, y, getWidth, getHeight, block);
		maskTexture.Apply();
	}

	private void MagicLine(Vector2 pos, bool first)
	{
		int x = 0;
		int y = 0;
		int blockWidth;
		int blockHeight;
		Color[] block;

		// MagicLine always edits whole columns over the full mask height.
		blockHeight = Mathf.FloorToInt(maskSize.y);

		if (first)
		{
			x = 0;
			blockWidth = Mathf.FloorToInt(pos.x);
			block = maskTexture.GetPixels(x, y, blockWidth, blockHeight);
			for (int i = 0; i < block.Length; i++)
			{
				Color pixel = block[i];
				pixel.a = 0;
				block[i] = pixel;
			}
			maskTexture.SetPixels(x, y, blockWidth, blockHeight, block);

			x = Mathf.FloorToInt(pos.x);
			blockWidth = Mathf.FloorToInt(maskSize.x - pos.x);
			block = GetOriginalPixels(x, y, blockWidth, blockHeight);
			maskTexture.SetPixels(x, y, blockWidth, blockHeight, block);
			maskTexture.Apply();
		}
		else
		{
			// A leftward drag sets erase, and then the strip is refilled from the original pixels;
			// a rightward drag clears the strip instead.
			bool erase = pos.x < lastPos.x;

			y = 0;
			blockHeight = Mathf.FloorToInt(maskSize.y);
			if (erase)
			{
				x = Mathf.FloorToInt(pos.x);
				// The strip reaches 10 pixels past lastPos; for example, moving from 150 to 120
				// restores x = 120 with width 40.
				blockWidth = Mathf.FloorToInt(lastPos.x - x + 10);
			}
			else
			{
				// Example: moving from 150 to 180 clears x = 140 with width 40, overlapping the
				// previous stroke by 10 pixels.
				x = Mathf.FloorToInt(lastPos.x - 10);
				blockWidth = Mathf.FloorToInt(pos.x - x);
			}
			if (x < 0)
			{
				x = 0;
			}
			// Trims the strip so it ends at the right edge of the mask.
			if (x + blockWidth > maskSize.x)
			{
				blockWidth = (int)(maskSize.x - x);
			}
			if (erase)
			{
				block = GetOriginalPixels(x, y, blockWidth, blockHeight);
			}
			else
			{
				block = maskTexture.GetPixels(x, y, blockWidth, blockHeight);
				for (int i = 0; i < block.Length; i++)
				{
					Color pixel = block[i];
					pixel.a = erase ? 1 : 0;
					block[i] = pixel;
				}
			}
			maskTexture.SetPixels(x, y, blockWidth, blockHeight, block);
			maskTexture.Apply();
		}

		UpdateHandlePosition(pos);

		// Example: a line at x = 200 on a 400-wide mask gives progress 0.5.
		amountCompleted = pos.x / maskSize.x;
	}

	private void UpdateHandlePosition(Vector2 pos)
	{
		// Maps texture x from 0 to width onto a local x from -width/2 to width/2, with the
		// container kept at z = -50.
		handleContainer.transform.localPosition = new Vector3(pos.x - maskSize.x/2f, 0, -50);
		// Keeps the handle vertically inside the image's original height, less half the handle's
		// own height at each end.
		imageHandle.transform.localPosition = new Vector2(0, Mathf.Clamp(pos.y - maskSize.y/2f, -mainImage.originalSize.y/2f + imageHandle.currentSize.y/2f,
		                                                            mainImage.originalSize.y/2f - imageHandle.currentSize.y/2f));
	}

	/// <summary>
	/// Copies a rectangle from originalColors, reading its rows in ascending order from a row index
	/// flipped against the mask height.
	/// </summary>
	private Color[] GetOriginalPixels(int x, int y, int blockWidth, int blockHeight)
	{
		List<Color> pixels = new List<Color>();
		// hack: não funcionava usando dessa maneira
		y = ((int)maskSize.y - y - 1);
		for (int yy = y - blockHeight+1; yy <= y; yy++)
		{
			for (int xx = x; xx < x + blockWidth; xx++)
			{
				// originalColors is flat and row-major, so the index is row times mask width plus
				// column.
				pixels.Add(originalColors[(yy * (int)maskSize.x + xx)]);
			}
		}
		return pixels.ToArray();
	}

	private void OnFadeUpdate(float newValue) 
	{
		// Works on a clone so the snapshot stays intact for the next frame of the tween.
		Color[] pixelColor = (Color[])preFadeColors.Clone();
	  	for (int i = 0; i < pixelColor.Length; i++)
		{
	       	pixelColor[i].a *= newValue;
	  	}
	 	maskTexture.SetPixels(pixelColor);
		maskTexture.Apply();
	}

	private void OnMagicUpdate(float newValue) 
	{
		// newValue is a fraction of the mask width; y is fixed at mid-height.
		MagicLine(Vector2.Scale(maskSize, new Vector2(newValue, 0.5f)), false);
	}

	# endregion

	# region public methods

	public void SetMaskTexture(Texture texture, UserData imageData)
	{
		mainImage.Init(texture, imageData);
		// hack: neste momento a imagem principal ainda não foi criada para calcular o scale
		mainImage.currentSize = new Vector2(texture.width, texture.height);
		// Example: an original size of 200 by 100 over a 400 by 400 texture gives myScale (0.5,
		// 0.25), which also becomes the scale.
		scale = (myScale = new Vector2(mainImage.originalSize.x/mainImage.currentSize.x,
		                                        mainImage.originalSize.y/mainImage.currentSize.y));
		// The inverse scale keeps the handle undistorted inside the scaled component.
		handleContainer.transform.localScale = new Vector2(1/myScale.x, 1/myScale.y);
		// The separator is 6 units wide and spans the image's full original height.
		imageSeparator.currentSize = new Vector2(6, mainImage.originalSize.y);

		UpdateHandlePosition(Vector2.Scale(maskSize, new Vector2(magicStart, 0.5f)));
	}

	public bool IsAlpha(RaycastHit hit)
	{
		Color pixel = maskTexture.GetPixelBilinear(hit.textureCoord.x, hit.textureCoord.y);
		// Returns false only in ERASE mode, when the bilinearly sampled pixel has alpha of 0.25 or
		// less and progress has reached minCompleteRate; in every other case it returns true.
		return !((scratchMode == ScratchMode.ERASE && pixel.a <= 0.25f && amountCompleted >= minCompleteRate) );
	}

	# endregion

	# region editor

	void OnDrawGizmos()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color32((byte)140, (byte)235, (byte)135, (byte)255);
		
		// The collider bounds are divided by scale on x and y before the box is drawn in local
		// space.
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(mainImage.GetComponent<Collider>().bounds.size.x/scale.x,mainImage.GetComponent<Collider>().bounds.size.y/scale.y,mainImage.GetComponent<Collider>().bounds.size.z));
	}

	# endregion

	public override void Reset()
	{
		base.Reset();
	}

	public override string name
	{
		get
		{
			return "Scratch Off";
		}
	}

	public override void OnInstantiate()
	{
		base.OnInstantiate();
		mainImage.Reset();
		imageHandle.Reset();
		imageSeparator.Reset();
	}

	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}

	public override BoxCollider GetMainCollider()
	{
		return null;
	}

	public override void UpdateCollider()
	{

	}

	public override Vector2 GetMainSize()
	{
		return mainImage.currentSize;
	}

	public override void OnRevert()
	{
		mainImage.Reset();
		imageHandle.Reset();
		imageSeparator.Reset();
	}

	public override void OnCluster()
	{
	}

	protected override void HideColliders_Child()
	{
		// Touches reach the mask only while the component is touchable in the hierarchy.
		mainImage.GetComponent<Collider>().enabled = touchableInHierarchy;
	}

	protected override void HideMeshes()
	{
		mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
		// The handle is drawn only when the component is visible, useMagicHandle is set and the
		// mode is MAGICLINE; the separator on the next line follows the same rule.
		imageHandle.GetComponent<Renderer>().enabled = visibleInHierarchy && useMagicHandle && scratchMode == ScratchMode.MAGICLINE;
		imageSeparator.GetComponent<Renderer>().enabled = visibleInHierarchy && useMagicHandle && scratchMode == ScratchMode.MAGICLINE;
	}

    public override Dictionary<string, System.Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                // Built once from a copy of the base list. Only the two parameterless actions are
                // added, since SetMagicLinePercent takes an argument and does not fit
                // System.Action.
                _actionsList = new Dictionary<string, System.Action>(base.actionsList);
                _actionsList.Add(resetMaskActionName, this.ResetMask);
                _actionsList.Add(scratchMaskActionName, this.ScratchMask);
            }
            return _actionsList;
        }
    }
    
    public override Dictionary<string, EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<System.EventArgs>>(base.eventsList);
                // Both event names are registered with null handlers.
                _eventsList.Add(evCompletedMask, null);
                _eventsList.Add(evTouchedMask, null);
            }
            return _eventsList;
        }
    }
}

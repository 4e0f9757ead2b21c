/*
 * Connects the painting screen's UI and pointer events to DrawingGL. Drag begin, move and end
 * become BEGAN, MOVE and END touches, with moves throttled to pointsPerSecondWhenPaintToolIsOn and
 * a tool sound that Update pauses once drag updates stop arriving. The bucket takes a separate
 * path: OnTouch maps the click to overlay pixels, starts a FloodFill coroutine and locks the
 * panel. ApplyBackOverlayImage, subscribed to FloodFill.onFinishJob, then pushes the result
 * through DrawingGL.ApplyCustomTool and unlocks the panel. Tool, size and colour buttons update
 * DrawingGL and the selected sprites. An aim panel follows the pointer, fades through iTween and
 * is sized from the current tool size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class PaintController : MonoBehaviour {

	[Header("Audio")]
	public AudioSource audioSource;
	public AudioClip onApplyBrush;
	public AudioClip onApplyPencil;
	public AudioClip onApplyEraser;
	public AudioClip onApplyBucket;
	public AudioClip onApplyMagicBrush;
	public AudioClip onApplySpray;
	public AudioClip onChangeTool;
	public AudioClip onChangeColor;
	public AudioClip onClearImage;
	public AudioClip onChangeSize;

	[Header("UI components")]
	public ToolboxInterface toolboxInterface;
	public RectTransform backCameraRender;
	public ColorBoxInterface colorBoxInterface;
	public SizeBoxInterface sizeBoxInterface;
	public Sprite colorUpSprite;
	public Sprite colorDownSprite;
	public RectTransform cursorAimPanel;
	public DrawingGL drawingGL;
	public RectTransform mainRectTransform;
	public RectTransform PaintToolPanel;
	public RawImage overlayImage;
	public Animator loadingAnimator;

	[Header("Properties")]
	public float bucketAlpha = 1f;
	/// <summary>
	/// Rate cap for MOVE touches during a drag. At 40 the threshold is 1/40 = 0.025 s, so at 60 fps
	/// (about 0.0167 s per frame) a point is sent every second frame.
	/// </summary>
	public float pointsPerSecondWhenPaintToolIsOn = 40f;
	public float timeOfAction = 1.0f;
	/// <summary>
	/// Base duration for the aim cursor fades; ToggleMouseAim uses 60% of it, which is 0.6 s at the
	/// default of 1.
	/// </summary>
	public float timeToFade = 1f;
	/// <summary>
	/// Passed to each FloodFill created here, and to the loading animator's "Sound" parameter in
	/// Start.
	/// </summary>
	public bool showFloodGrow;
	public Button clearButton;
	public Material bucketMaterial;


	Texture floodOutputTexture;
	Vector3 initialBrushPosition = Vector3.zero;
	Vector3 initialPencilPosition = Vector3.zero;
	Vector3 initialSprayPosition = Vector3.zero;
	Vector3 initialEraserPosition = Vector3.zero;
	/// <summary>
	/// Index of the selected colour panel, -1 until the first OnToggleColor. OnClickTool indexes
	/// colorPanels with it, so a colour must have been chosen before switching tools.
	/// </summary>
	int lastColorNumber = -1;
	/// <summary>
	/// Index of the selected size entry, -1 until the first OnToggleSize; tool switches reapply a
	/// size only once this is set.
	/// </summary>
	int lastSizeNumber = -1;
	bool paintToolIsActive = true;
	/// <summary>
	/// Seconds accumulated since the last MOVE touch was sent; reset on drag start and whenever a
	/// point is sent.
	/// </summary>
	float OnHighlightElapsedTime;
	bool mouseIsOverCanvasArea;
	/// <summary>
	/// True from a drag start on the canvas until its end. While it is set, OnDragUpdate moves the
	/// aim panel instead of Update.
	/// </summary>
	bool draggingOnCanvas;
	/// <summary>
	/// Set for the duration of a drag so that Update can pause the sound when drag updates stop
	/// arriving.
	/// </summary>
	bool useAudioStopTrigger;
	/// <summary>
	/// Zeroed by every OnDragUpdate and advanced in Update. Once it exceeds triggerTime (0.15 s)
	/// without a drag update, the sound pauses, so holding the pointer still silences the tool.
	/// </summary>
	float timeCounter;
	float triggerTime = 0.15f;
	/// <summary>
	/// Created once, from the overlay texture, when the bucket is selected or ApplyOverlayOnImage
	/// runs; OnTouch relies on it already existing.
	/// </summary>
	FloodFill floodFill;
	Texture2D backOverlayTexture;
	/// <summary>
	/// Each of these flags lets the first selection of its kind apply even when nothing changes,
	/// and keeps that first selection silent.
	/// </summary>
	bool firstColorSet;
	bool firstSizeSet;
	bool firstToolSet;

	/// <summary>
	/// Reused across bucket applications; created on first need by ApplyOverlayOnImage or
	/// ApplyBackOverlayImage.
	/// </summary>
	DrawingGL.StrokeSettings bucketStrokeSettings;


	void Start () {
		loadingAnimator.SetBool("Sound", showFloodGrow);
	}

	// =============================================================================
	// EVENTS

	public void OnDragUpdate () {
		if (paintToolIsActive) {
			// Bucket input goes through OnTouch instead, so drags are ignored for it.
			if (drawingGL.actualGlTool == GL_TOOLS.BUCKET)
				return;

            // Restarts the tool sound after Update paused it for inactivity. The clip was chosen
            // in OnStartDragUpdate and is null for NONE.
            if(!audioSource.isPlaying && audioSource.clip != null)
                audioSource.Play();

			// Marks this frame as active so that Update's pause timer starts over.
			timeCounter = 0f;


			OnHighlightElapsedTime += Time.deltaTime;

			// Elapsed time is reset to zero rather than reduced by the interval, so leftover time
			// is dropped and the actual rate can fall below the setting.
			if (OnHighlightElapsedTime >= 1 / pointsPerSecondWhenPaintToolIsOn) {
				OnHighlightElapsedTime = 0f;
				// ========>
				Vector2 normalizedMousePosition = GetNormalizedMousePosition();
				drawingGL.SetTouch(normalizedMousePosition, TOUCH_TYPE.MOVE);
				drawingGL.PrintTexture();
				// <========
			}

			// aim
			Vector3 mousePosition = GetMousePosition();
			// Keeps the aim panel at its own depth and moves it only in x and y.
			mousePosition.z = cursorAimPanel.position.z;
			cursorAimPanel.position = mousePosition;
			// <========
		}
	}


	public void OnStartDragUpdate () {
		if (paintToolIsActive) {
			if (drawingGL.actualGlTool == GL_TOOLS.BUCKET)
				return;
			
			// The UI drag threshold is set to zero for the stroke; OnEndDragUpdate resets it.
			if (AppController.instance != null)
				AppController.instance.SetUIDragThreshold(0f);

			// Starts the throttle fresh, so the first MOVE comes one interval after BEGAN.
			OnHighlightElapsedTime = 0f;

			// ========>
			Vector2 normalizedMousePosition = GetNormalizedMousePosition();
			// BEGAN has to precede the MOVE touches from OnDragUpdate and the END from
			// OnEndDragUpdate.
			drawingGL.SetTouch(normalizedMousePosition, TOUCH_TYPE.BEGAN);
			draggingOnCanvas = true;
			useAudioStopTrigger = true;

			// Starting audio
			switch (drawingGL.actualGlTool) {
				// Only selects the clip. Playback starts on the first OnDragUpdate, which plays
				// whenever the source is idle and a clip is set.
				case GL_TOOLS.BRUSH: 
					audioSource.clip = onApplyBrush; 
					break;
				case GL_TOOLS.ERASER: 
					audioSource.clip = onApplyEraser; 
					break;
				case GL_TOOLS.BUCKET: 
					audioSource.clip = onApplyBucket; 
					audioSource.Play(); 
					break;
				case GL_TOOLS.MAGIC_BRUSH: 
					audioSource.clip = onApplyMagicBrush; 
					break;
				case GL_TOOLS.PENCIL: 
					audioSource.clip = onApplyPencil; 
					break;
				case GL_TOOLS.SPRAY: 
					audioSource.clip = onApplySpray; 
					break;
				case GL_TOOLS.NONE: 
					audioSource.clip = null; 
					break;
			}

			// <========
		}
	}

	public void OnEndDragUpdate () {
		// Because of draggingOnCanvas, a repeated call does nothing, such as the one from
		// OnPointerUp after a drag end.
		if (paintToolIsActive && draggingOnCanvas) {
			if (drawingGL.actualGlTool == GL_TOOLS.BUCKET)
				return;
			
			if (AppController.instance != null)
				AppController.instance.ResetUIDragThreshold();

			audioSource.Pause();
			// Clearing this stops Update's pause timer until the next drag starts.
			useAudioStopTrigger = false;

			// ========>
			Vector2 normalizedMousePosition = GetNormalizedMousePosition();
			// END is sent at the release position, and the texture is printed once more.
			drawingGL.SetTouch(normalizedMousePosition, TOUCH_TYPE.END);
			drawingGL.PrintTexture();
			draggingOnCanvas = false;
			// <========
		}
	}

    public void OnPointerUp()
    {
        // Ending a begun drag here as well covers a release without a drag end event; draggingOnCanvas
        // is cleared even when the paint tool is inactive so the aim cursor resumes following the
        // pointer.
        OnEndDragUpdate();
        draggingOnCanvas = false;
    }

	// =============================================================================
	// BUCKET

	public void ApplyOverlayOnImage () {
        // Prepares black bucket stroke settings. Only when the FloodFill is first created here is
        // its overlayTexture handed to DrawingGL; with an existing FloodFill, or no overlay
        // texture, only the settings change.
        if (bucketStrokeSettings == null)
            bucketStrokeSettings = new DrawingGL.StrokeSettings();
        bucketStrokeSettings.materialToUse = bucketMaterial;
        bucketStrokeSettings.colorToUse = Color.black;
        bucketStrokeSettings.toolUsed = GL_TOOLS.BUCKET;
		bucketStrokeSettings.maxAlphaToUse = drawingGL.maxAlpha;
        if (overlayImage.texture != null && floodFill == null) {
            floodFill = new FloodFill((Texture2D)overlayImage.texture);
            floodFill.go = this;
            floodFill.showFloodGrow = showFloodGrow;
            drawingGL.ApplyCustomTool(floodFill.overlayTexture, bucketMaterial, bucketStrokeSettings);
        }
    }

    public void OnTouch () {
        if (drawingGL.actualGlTool == GL_TOOLS.BUCKET) {
            // The bucket paints here, while the other tools paint through the drag events.
            Vector2 normalizedPosition = GetNormalizedMousePosition();
            Color color = drawingGL.color;
            color.a = bucketAlpha;

            // Converts the normalised panel position to overlay pixels. The overlay is taken as
            // centred in the panel, so half the size difference is subtracted before scaling by
            // the FloodFill reference size. Example: panel height 1000, overlay height 800,
            // referenceHeight 512 and normalised y 0.5 give (500 - 100) * 512 / 800 = 256. x comes
            // from the vertical axis and y from the horizontal, and they are passed in that order.
            float x = (normalizedPosition.y * PaintToolPanel.rect.height - (PaintToolPanel.rect.height - overlayImage.rectTransform.rect.height) / 2f) * floodFill.referenceHeight / overlayImage.rectTransform.rect.height;
            float y = (normalizedPosition.x * PaintToolPanel.rect.width - (PaintToolPanel.rect.width - overlayImage.rectTransform.rect.width) / 2f) * floodFill.referenceWidth / overlayImage.rectTransform.rect.width;

			// The int casts truncate toward zero; a click outside the overlay gives values below
			// zero or beyond the reference size.
			StartCoroutine(floodFill.ApplyFloodFill(backOverlayTexture, (int)x, (int)y, color));

			// With blocksRaycasts off, the panel receives no pointer events while the fill runs.
			PaintToolPanel.GetComponent<CanvasGroup>().interactable = false;
			PaintToolPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
            clearButton.interactable = false;

            ToggleBucketProcessingImage(true);

            // Subscribed on each bucket touch, and removed in ApplyBackOverlayImage once the fill
            // no longer reports PAINTING.
            FloodFill.onFinishJob += ApplyBackOverlayImage;
        }
    }

    public void ApplyBackOverlayImage () {
        // Runs when FloodFill.onFinishJob is raised. It takes the fill's output and applies it
        // through DrawingGL in the current colour at bucketAlpha.
        floodOutputTexture = floodFill.outputTexture;

        if (bucketStrokeSettings == null)
            bucketStrokeSettings = new DrawingGL.StrokeSettings();
        bucketStrokeSettings.materialToUse = bucketMaterial;
        bucketStrokeSettings.colorToUse = new Color(drawingGL.color.r, drawingGL.color.g, drawingGL.color.b, bucketAlpha);
        bucketStrokeSettings.toolUsed = GL_TOOLS.BUCKET;
		bucketStrokeSettings.maxAlphaToUse = drawingGL.maxAlpha;
        drawingGL.ApplyCustomTool(floodOutputTexture, bucketMaterial, bucketStrokeSettings);

        // While the fill still reports PAINTING, the UI stays locked and this handler stays
        // subscribed, so later onFinishJob events apply newer output.
        if (floodFill.status != FloodFill.BucketStatus.PAINTING)
        {
			PaintToolPanel.GetComponent<CanvasGroup>().interactable = true;
			PaintToolPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
			clearButton.interactable = true;

            FloodFill.onFinishJob -= ApplyBackOverlayImage;
            ToggleBucketProcessingImage(false);
        }
		// ResetBucket runs after every application, whether or not the fill has finished.
		floodFill.ResetBucket();
	}

    private void ToggleBucketProcessingImage(bool show)
    {
        // Drives the loading animation that is shown while a fill runs.
        loadingAnimator.SetBool("Enabled", show);
    }

	// =============================================================================
	// UPDATE

	void Update () {
		// mouse position update
		if (mouseIsOverCanvasArea && !draggingOnCanvas) {
			// Skipped while dragging, because OnDragUpdate positions the aim then.
			Vector3 mousePosition = GetMousePosition();
			mousePosition.z = cursorAimPanel.position.z;
			cursorAimPanel.position = mousePosition;
		}

		// Bucket sounds are exempt from the inactivity pause.
		if (useAudioStopTrigger && drawingGL.actualGlTool != GL_TOOLS.BUCKET) {
			timeCounter += Time.deltaTime;
			if (timeCounter > triggerTime && audioSource.isPlaying)
				audioSource.Pause();
		}

		// GetKey is true on every frame the key is held, so CloseExternalScene can be called on
		// several frames in a row.
		if(Input.GetKey(KeyCode.Escape)){
			AppController.CloseExternalScene();
		}
	}
		
	public void OnCloseExternalScene () {
		AppController.CloseExternalScene ();
	}	

	// =============================================================================
	// UI EVENTS

	public void OnMouseEnterCanvasArea () {
		// No aim is shown for the bucket or with no tool, but leaving the canvas always hides it.
		if (drawingGL.actualGlTool != GL_TOOLS.BUCKET && drawingGL.actualGlTool != GL_TOOLS.NONE) {
			mouseIsOverCanvasArea = true;
			ToggleMouseAim (true);
		}
	}

	public void OnMouseExitCanvasArea () {
		mouseIsOverCanvasArea = false;
		ToggleMouseAim (false);
	}


	void ToggleMouseAim (bool activateMouseAim) {
		if (activateMouseAim) {
			cursorAimPanel.gameObject.SetActive(true);
			// iTween calls OnMouseAimFade on this GameObject on each update, passing an alpha that
			// goes from 0 to 1 over timeToFade * 0.6 seconds.
			Hashtable parameters = iTween.Hash ("from", 0, "to", 1f, "time", timeToFade * 0.6f, "onupdate", "OnMouseAimFade", "onupdatetarget", gameObject);
			iTween.ValueTo (cursorAimPanel.gameObject, parameters);
		} else {
			// When the fade-out completes it calls DeactivateMouseAim, so the aim object is
			// deactivated only at the end of the fade.
			Hashtable parameters = iTween.Hash ("from", 1f, "to", 0, "time", timeToFade * 0.6f, "onupdate", "OnMouseAimFade", "onupdatetarget", gameObject, "oncomplete", "DeactivateMouseAim",	"oncompletetarget", gameObject);
			iTween.ValueTo (cursorAimPanel.gameObject, parameters);
		}
	}

	/// <summary>
	/// Writes only the alpha and keeps the Image's RGB.
	/// </summary>
	void OnMouseAimFade (float newValue) {
		Color mouseAimPanelColor = cursorAimPanel.GetComponent<Image> ().color;
		mouseAimPanelColor.a = newValue;
		cursorAimPanel.GetComponent<Image> ().color = mouseAimPanelColor;
	}


	void AdjustMouseAimSize () {
		Camera mainCam = AppController.mainCameraInUse;
		if (mainCam != null) {
			float drawSize = drawingGL.currentToolSize;
			// Tool sizes are stored divided by orthographicSize (see OnToggleSize), so the camera
			// cancels out. Example: size 13 with orthographicSize 5 is stored as 2.6, and the aim
			// becomes 5 * 2 * 2.6 * 1.1 = 28.6, which is 2.2 times the raw size.
			cursorAimPanel.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, mainCam.orthographicSize * 2 * drawSize * 1.1f);
			cursorAimPanel.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, mainCam.orthographicSize * 2 * drawSize * 1.1f);
		} else
			UnifyDebugger.LogError ("Camera main is null");
	}

	void DeactivateMouseAim () {
		// If the pointer re-entered the canvas during the fade-out, the aim stays active.
		if (!mouseIsOverCanvasArea)
			cursorAimPanel.gameObject.SetActive(false);
	}

	// =============================================================================
	// INPUT

	Vector3 GetMousePosition () {
		// Returns Vector3.zero, after logging an error, when no camera is in use.
		Vector3 mousePosition = Vector3.zero;
		Camera mainCam = AppController.mainCameraInUse;
		if (mainCam != null) {
			mousePosition = Input.mousePosition;
			// The z of mainRectTransform is used as the depth passed to ScreenToWorldPoint.
			mousePosition.z = mainRectTransform.position.z;
			mousePosition = mainCam.ScreenToWorldPoint(mousePosition);
		} else
			UnifyDebugger.LogError ("Camera main is null");

		return mousePosition;
	}

	Vector3 GetNormalizedMousePosition () {
		Vector3 mousePosition = Vector3.zero;
		Camera mainCam = AppController.mainCameraInUse;
		if (mainCam != null) {
			mousePosition = Input.mousePosition;
			Vector3 cameraPosition = mainRectTransform.position;
			mousePosition.z = cameraPosition.z;
			mousePosition = mainCam.ScreenToWorldPoint(mousePosition);
			// Maps world x and y into 0..1 across PaintToolPanel, treating the panel's position as
			// its centre. With width 800 at x 0, x -400 gives 0, x 0 gives 0.5 and x 400 gives 1;
			// points outside the panel fall outside 0..1.
			mousePosition.x = (mousePosition.x + (PaintToolPanel.rect.width / 2) - PaintToolPanel.position.x) / PaintToolPanel.rect.width;
			mousePosition.y = (mousePosition.y + (PaintToolPanel.rect.height / 2) - PaintToolPanel.position.y) / PaintToolPanel.rect.height;
		} else
			UnifyDebugger.LogError ("Camera main is null");

		return mousePosition;
	}


	// =============================================================================
	// AUDIO

	public void OnClickSize (int sizeIndex) {
		// The bucket has no size; GetToolSizes has no entry for it.
		if (drawingGL.actualGlTool == GL_TOOLS.BUCKET)
			return;
		
		// The candidate size computed below is divided by orthographicSize, as OnToggleSize stores
		// it. With no tool it is -5, a value used only for this comparison, while OnToggleSize
		// itself sets 0.
		Camera mainCam = AppController.mainCameraInUse;
		if (mainCam == null) {
			UnifyDebugger.LogError ("Camera main is null");
			return;
		}

		// get the new size
		float size = (drawingGL.actualGlTool != GL_TOOLS.NONE)? sizeBoxInterface.sizeProperties[sizeIndex].GetToolSizes()[drawingGL.actualGlTool] / mainCam.orthographicSize : -5;

		// conditional to let user touch same size in first time
		if (drawingGL.currentToolSize != size || !firstSizeSet)
		{
			// sizeIndex must be a valid index into sizeBoxInterface.sizeProperties.
			OnToggleSize(sizeIndex);

			// play sound
            if (firstSizeSet)
            {
                audioSource.clip = onChangeSize;
                if(audioSource.clip != null)
                    audioSource.Play();
            }
			else {
				firstSizeSet = true;
			}
		}
	}
		
	public void OnClickColor(int colorNumber){
        // conditional to let user touch same clor in first time
        if (drawingGL.color != colorBoxInterface.colorPanels[colorNumber].GetComponent<Image>().color || !firstColorSet) {
            OnToggleColor(colorNumber);

			// play sound
            if (firstColorSet)
            {
                audioSource.clip = onChangeColor;
				if(audioSource.clip != null)
									audioSource.Play();
            }
			else {
				firstColorSet = true;
			}
        }
		return;
	}

	private void OnToggleSize (int sizeNumber) {
		Camera mainCam = AppController.mainCameraInUse;
		if (mainCam == null) {
			UnifyDebugger.LogError ("Camera main is null");
			return;
		}

		// The new entry is marked selected before the previous one, held in lastSizeNumber, is
		// reverted.
		sizeBoxInterface.sizeProperties[sizeNumber].UpdateSprite (true);
		// NONE gets size 0. Other tools take the entry's size for the current tool divided by
		// orthographicSize, so a tool switch needs a recompute, which OnClickTool does.
		float size = drawingGL.actualGlTool == GL_TOOLS.NONE  ? 0 : sizeBoxInterface.sizeProperties[sizeNumber].GetToolSizes()[drawingGL.actualGlTool] / mainCam.orthographicSize;
		drawingGL.SetToolSize (size);

		// Must run after SetToolSize, since the aim size is read from currentToolSize.
		AdjustMouseAimSize ();

		if (lastSizeNumber >= 0) {
			sizeBoxInterface.sizeProperties[lastSizeNumber].UpdateSprite (false);
		}
		lastSizeNumber = sizeNumber;
	}
		
	public void OnClickClearButton () {
        // Plays the clear sound only; nothing here clears the image.
        audioSource.clip = onClearImage;
        if(audioSource.clip != null)
					audioSource.Play();
    }

    private void OnToggleColor(int colorNumber){
		// Sets the drawing colour from the panel's Image colour, then swaps the pressed and normal
		// sprites in the same pattern as OnToggleSize.
		Image colorPanelImage = colorBoxInterface.colorPanels[colorNumber].GetComponent<Image>();
		drawingGL.SetColor(colorPanelImage.color);
		colorPanelImage.sprite = colorDownSprite;
		if (lastColorNumber >= 0) {
			colorBoxInterface.colorPanels[lastColorNumber].GetComponent<Image>().sprite = colorUpSprite;	
		}
		lastColorNumber = colorNumber;
	}


	public void OnClickTool (int toolNumber) {
		// click on eraser
        if (toolNumber == 0)
        {
            // Tool number 0 only sets a fully transparent drawing colour. actualGlTool and the
            // toolbox stay as they are, and no sound plays.
            drawingGL.color = new Color(0f, 0f, 0f, 0f);
            firstToolSet = true;
        }
		else if (drawingGL.actualGlTool != (GL_TOOLS)toolNumber) {
			Camera mainCam = AppController.mainCameraInUse;
			if (mainCam == null) {
				UnifyDebugger.LogError ("Camera main is null");
				return;
			}
			// The current tool is toggled off before the new one is toggled on. The colour is then
			// reset from lastColorNumber, which undoes a transparent colour set by tool 0.
			OnToggleTool ((int)drawingGL.actualGlTool, false);
			OnToggleTool (toolNumber, true);
			drawingGL.SetColor (colorBoxInterface.colorPanels [lastColorNumber].GetComponent<Image>().color);

			// play sound
			if (firstToolSet)
			{
				audioSource.clip = onChangeTool;
				if(audioSource.clip != null)
								audioSource.Play();
			}
			else {
				firstToolSet = true;
			}

			// Skips the resize for the bucket, whose size has no entry in GetToolSizes.
			if (lastSizeNumber >= 0 && toolNumber != (int)GL_TOOLS.BUCKET) {
				// Reapplies the last chosen size entry, looked up for drawingGL.actualGlTool as
				// OnToggleTool left it.
				float size = sizeBoxInterface.sizeProperties[lastSizeNumber].GetToolSizes()[drawingGL.actualGlTool] / mainCam.orthographicSize;
				drawingGL.SetToolSize(size);
			}
			AdjustMouseAimSize();
			
		}
        else return;
	}

    private void OnToggleTool(int toolNumber, bool activateTool) {
        // Tools outside this switch, such as NONE, only refresh the toolbox. For the listed tools
        // the toolbox toggle runs both ways, while DrawingGL and the label change only on
        // activation.
        switch ((GL_TOOLS)toolNumber) {
            case GL_TOOLS.BRUSH:
			             
                if (activateTool) {
                    drawingGL.SetToolToBrush();
                    toolboxInterface.toolNameText.text = TextManager.GetText("Brush");
                }
                toolboxInterface.ToogleBrush(activateTool);
                break;
            case GL_TOOLS.ERASER:
			             
                if (activateTool) {
                    drawingGL.SetToolToEraser();
                    toolboxInterface.toolNameText.text = TextManager.GetText("Eraser");
                }
                toolboxInterface.ToogleEraser(activateTool);
                break;
            case GL_TOOLS.MAGIC_BRUSH:
			             
                if (activateTool) {
                    drawingGL.SetToolToMagicBrush();
                    toolboxInterface.toolNameText.text = TextManager.GetText("Magic Brush");
                }
                toolboxInterface.ToogleMagicBrush(activateTool);
                break;
            case GL_TOOLS.BUCKET:
			             				
                    if (activateTool) {
						// FloodFill needs a texture to build from, so an empty overlay gets a
						// fully transparent 4x4 placeholder.
						if (overlayImage.texture == null) {
							int aOverlaySize = 4;
							Texture2D aOverlayTex = new Texture2D(aOverlaySize, aOverlaySize, TextureFormat.ARGB32, false);

							Color32[] tPixels = new Color32[aOverlaySize * aOverlaySize];
							// Color32 array entries start at zero; the loop sets alpha to 0
							// explicitly.
							for(int p = 0; p < tPixels.Length; p++)
								tPixels[p].a = 0;

							aOverlayTex.SetPixels32(tPixels);
							// Uploads the pixels without mipmaps and keeps the texture readable
							// from the CPU.
							aOverlayTex.Apply(false, false);
							overlayImage.texture = aOverlayTex;
						}

						// The FloodFill is created only once and keeps the texture it was built
						// with.
						if (overlayImage.texture != null && floodFill == null) {
							floodFill = new FloodFill((Texture2D)overlayImage.texture);
                            floodFill.go = this;
							floodFill.showFloodGrow = showFloodGrow;
						}
                        drawingGL.SetToolToBucket();
                        toolboxInterface.toolNameText.text = TextManager.GetText("Bucket");

                    }
					toolboxInterface.ToogleBucket(activateTool);
                    break;
            case GL_TOOLS.PENCIL:
			            
                if (activateTool) {
                    drawingGL.SetToolToPencil();
                    toolboxInterface.toolNameText.text = TextManager.GetText("Pencil");
                }
                toolboxInterface.TooglePencil(activateTool);
                break;
            case GL_TOOLS.SPRAY:
			            
                if (activateTool) {
                    drawingGL.SetToolToSpray();
                    toolboxInterface.toolNameText.text = TextManager.GetText("Spray");
                }
                toolboxInterface.ToogleSpray(activateTool);
                break;
        }

        toolboxInterface.UpdateToolAspects();
    }

    #region TOOLS
    private void OnToggleBrush(bool activateTool) {

		if (activateTool) {	
			// When activated, moves brushRect to 90 local units above initialBrushPosition over
			// timeOfAction seconds; otherwise moves it back.
			Vector3 newPosition = initialBrushPosition;
			newPosition.y += 90;
			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.brushRect.gameObject, parameters);	
		} else {
			Hashtable parameters = iTween.Hash ("position", initialBrushPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.brushRect.gameObject, parameters);
		}	
	}

	private void OnTogglePencil (bool activateTool) {
		if (activateTool) {
			float safeAngle = 110f;
			Vector3 newPosition = initialPencilPosition;
			// Offsets the position 110 units along the rect's rotated up axis: x -= sin(z) * 110
			// and y += cos(z) * 110, so z 0 gives (0, 110) and z 90 gives (-110, 0).
			newPosition.x -= Mathf.Sin (Mathf.PI * toolboxInterface.pencilRect.localRotation.eulerAngles.z / 180) * safeAngle;
			newPosition.y += Mathf.Cos (Mathf.PI * toolboxInterface.pencilRect.localRotation.eulerAngles.z / 180) * safeAngle;

			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.pencilRect.gameObject, parameters);
		} else {
			Hashtable parameters = iTween.Hash ("position", initialPencilPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.pencilRect.gameObject, parameters);
		}	
	}

	private void OnToggleSpray (bool activateTool) {
		if (activateTool) {
			float safeAngle = 110f;
			Vector3 newPosition = initialSprayPosition;
			// Uses the same rotated 110-unit offset as the pencil, applied to sprayRect with its
			// own rotation.
			newPosition.x -= Mathf.Sin (Mathf.PI * toolboxInterface.sprayRect.localRotation.eulerAngles.z / 180) * safeAngle;
			newPosition.y += Mathf.Cos (Mathf.PI * toolboxInterface.sprayRect.localRotation.eulerAngles.z / 180) * safeAngle;

			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.sprayRect.gameObject, parameters);
		} else {
			Hashtable parameters = iTween.Hash ("position", initialSprayPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.sprayRect.gameObject, parameters);
		}	
	}

	private void OnToggleEraser (bool activateTool) {
		if (activateTool) {
			float safeAngle = 110f;
			Vector3 newPosition = initialEraserPosition;
			// Uses the same rotated offset, taking eraserRect's rotation.
			newPosition.x -= Mathf.Sin (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;
			newPosition.y += Mathf.Cos (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;

			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.eraserRect.gameObject, parameters);
		} else {
			Hashtable parameters = iTween.Hash ("position", initialEraserPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.eraserRect.gameObject, parameters);
		}	
	}

	private void OnToggleMagicBrush (bool activateTool) {
		if (activateTool) {
			float safeAngle = 110f;
			Vector3 newPosition = initialEraserPosition;
			newPosition.x -= Mathf.Sin (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;
			newPosition.y += Mathf.Cos (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;

			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.magicBrushRect.gameObject, parameters);
		} else {
			Hashtable parameters = iTween.Hash ("position", initialEraserPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.magicBrushRect.gameObject, parameters);
		}	
	}

	private void OnToggleBucket (bool activateTool) {
		if (activateTool) {
			float safeAngle = 110f;
			Vector3 newPosition = initialEraserPosition;
			newPosition.x -= Mathf.Sin (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;
			newPosition.y += Mathf.Cos (Mathf.PI * toolboxInterface.eraserRect.localRotation.eulerAngles.z / 180) * safeAngle;

			Hashtable parameters = iTween.Hash ("position", newPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.bucketRect.gameObject, parameters);
		} else {
			Hashtable parameters = iTween.Hash ("position", initialEraserPosition, "time", timeOfAction, "islocal", true);
			iTween.MoveTo (toolboxInterface.bucketRect.gameObject, parameters);
		}	
	}
    #endregion
}

/*
 * Plays a frame-by-frame animation by pointing an Image3D at one cell of one or more sprite sheets
 * at a time. Frames are numbered across the sheets in order, and each sheet holds as many cells as
 * fit by dividing its pixel size by the sprite size. Awake caches every frame's sheet, tiling and
 * offset, and Update then adds elapsed time and steps the frame index by the current direction.
 * GoToIndex is the single place that handles looping, finishing and redrawing. The play, stop,
 * reset and jump actions only set the index, direction, playing flag and an optional target frame
 * for Update to act on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteAnimationComponent : BaseComponent
{
	/* Local Properties */
	private const string ThreeSixtyLayerRendererPropertyName = "Three Sixty Layer Renderer";
	private const string ThreeSixtyLayerRendererPropertyDesc = "Description for the <b>Three Sixty Layer Renderer</b> property.";
	
	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";
	
	private const string arraySizePropertyName = "Array Size";
	private const string arraySizePropertyDesc = "Description for the <b>Array Size</b> property.";
	
	private const string spriteNumberPropertyName = "Sprite Number";
	private const string spriteNumberPropertyDesc = "Description for the <b>Sprite Number</b> property.";
	
	private const string sheetArrayPropertyName = "Sheet Array";
	private const string sheetArrayPropertyDesc = "Description for the <b>Sheet Array</b> property.";
	
	private const string sheetSizePropertyName = "Sheet Size";
	private const string sheetSizePropertyDesc = "Description for the <b>Sheet Size</b> property.";
	
	private const string spriteSizePropertyName = "Sprite Size";
	private const string spriteSizePropertyDesc = "Description for the <b>Sprite Size</b> property.";
	
	private const string tiling360PropertyName = "Tiling 360";
	private const string tiling360PropertyDesc = "Description for the <b>Tiling 360</b> property.";
	
	private const string offset360PropertyName = "Offset 360";
	private const string offset360PropertyDesc = "Description for the <b>Offset 360</b> property.";
	
	private const string durationPropertyName = "Duration";
	private const string durationPropertyDesc = "Description for the <b>Duration</b> property.";

	private const string loopPropertyName = "Loop";
	private const string loopPropertyDesc = "Description for the <b>Loop</b> property.";

	private const string autoPlayPropertyName = "Auto Play";
	private const string autoPlayPropertyDesc = "Description for the <b>Auto Play</b> property.";
	
	private const string hasAlphaPropertyName = "Has Alpha";
	private const string hasAlphaPropertyDesc = "Description for the <b>Has Alpha</b> property.";
	
	private const string activeFramePropertyName = "Active Frame";
	private const string activeFramePropertyDesc = "Description for the <b>Active Frame</b> property.";
	
	

    /* Local Actions */
    private const string playAnimationActionName = "Play Animation";
    private const string playAnimationActionDesc = "Description for the <b>Play Animation</b> action.";
    
    private const string stopAnimationActionName = "Stop Animation";
    private const string stopAnimationActionDesc = "Description for the <b>Stop Animation</b> action.";

    private const string resetAnimationActionName = "Reset Animation";
    private const string resetAnimationActionDesc = "Description for the <b>Reset Animation</b> action.";

    private const string playReverseActionName = "Play Reverse";
    private const string playReverseActionDesc = "Description for the <b>Play Reverse</b> action.";
    
	private const string jumpToFrameActionName = "Jump to Frame";
	private const string jumpToFrameActionDesc = "Description for the <b>Jump to Frame</b> action.";
	private const string jumpToFrameActionParam0 = "Frame Number (1..N)";

	private const string jumpToFrameAnimatedActionName = "Animate to Frame";
	private const string jumpToFrameAnimatedActionDesc = "Description for the <b>Animate to Frame</b> action.";
	private const string jumpToFrameAnimatedActionParam0 = "Frame Number (1..N)";
	
    /* Local Events */
    private const string animationFinishedEventName = "Animation Finished";
    private const string animationFinishedEventDesc = "Description for the <b>Animation Finished</b> event.";
    
    private const string changedFrameEventName = "Changed Frame";
    private const string changedFrameEventDesc = "Description for the <b>Changed Frame</b> event.";

	[SerializeField][HideInInspector]
	private bool _loop;
	[HideInInspector]
	[SerializeField]
	private bool _autoPlay;
	[HideInInspector]
	[SerializeField]
	private Renderer _ThreeSixtyLayerRenderer;
	[SerializeField][HideInInspector]
	private Vector2 _tiling360;
	[SerializeField][HideInInspector]
	private Vector2 _offset360;

	/// <summary>
	/// When true, UpdateSprite applies tiling360 and offset360 to every frame and ignores the
	/// computed per-frame tiling and offset, though the sheet texture still changes per frame.
	/// </summary>
	[HideInInspector]
	public bool useCustomTilingAndOffset;

	/// <summary>
	/// Handlers added through the public events below are kept here and passed to RaiseEvent when
	/// the animation finishes or changes frame.
	/// </summary>
	private EventHandler<EventArgs> animationFinishedInvoker;
	private EventHandler<EventArgs> changedFrameInvoker;

	public Image3D mainImage;

	public bool isPlaying;
	/// <summary>
	/// Zero-based index of the shown frame. activeFrame mirrors it as a 1-based number, and after a
	/// non-looping finish it can rest at -1 or spriteNumber.
	/// </summary>
	public int animationIndex;
	/// <summary>
	/// Seconds gathered toward the next step; Update subtracts frameTime for each step taken, so
	/// leftover time carries into the next frame.
	/// </summary>
	private float currentTime;
	[SerializeField]
	[HideInInspector]
	private float _viewSize = 1f;
	[HideInInspector]
	[SerializeField]
	private int _arraySize =1;
	[HideInInspector]
	[SerializeField]
	private int _spriteNumber =1;
	
	[SerializeField]
	[HideInInspector]
	private Texture[] _sheetArray = new Texture[1];
	[HideInInspector]
	[SerializeField]
	private Vector2[] _sheetSize = new Vector2[1];
	[HideInInspector]
	[SerializeField]
	private Vector2 _spriteSize = new Vector2(256,256);
	[SerializeField][HideInInspector]
	private float _duration = 5.0f;
	private int _activeFrame;
	/// <summary>
	/// Cells per sheet as (columns, rows), e.g. a 1024x512 sheet with 256x256 sprites gives (4, 2).
	/// UpdateQuantities rebuilds it, and GetTillingAndOffset needs one entry per sheet.
	/// </summary>
	public Vector2[] spritesPerSheet =  new Vector2[1];
	/// <summary>
	/// Step direction used by Update: +1 forward, -1 reverse.
	/// </summary>
	int inc = 1;
	
	/// <summary>
	/// Zero-based frame at which Update stops playback; -1 means no target.
	/// </summary>
	private int keyFrameIndex = -1;

    #region Events
    /// <summary>
    /// Each event is raised twice, once by this name string through RaiseEvent and once through the
    /// delegate of handlers added to the C# event.
    /// </summary>
    public static readonly string evAnimationFinished = "Animation Finished";
    [SuperTriggerEvent(animationFinishedEventName, animationFinishedEventDesc)]
    public event EventHandler<EventArgs> animationFinishedEvent
    {
        add { animationFinishedInvoker += value; }
        remove { animationFinishedInvoker -= value; }
    }

    public static readonly string evChangedFrame = "Changed Frame";
    [SuperTriggerEvent(changedFrameEventName, changedFrameEventDesc)]
    public event EventHandler<EventArgs> changedFrameEvent
    {
        add { changedFrameInvoker += value; }
        remove { changedFrameInvoker -= value; }
    }
	
	
	
	/// <summary>
	/// Raised at the end of UpdateQuantities, after spritesPerSheet has been rebuilt.
	/// </summary>
	public event EventHandler<EventArgs> SpriteSheetUpdatedEvent
    {
        add { SpriteSheetUpdatedInvoker += value; }
        remove { SpriteSheetUpdatedInvoker -= value; }
    }

	private EventHandler<EventArgs> SpriteSheetUpdatedInvoker;
    #endregion

    #region Properties
	[SuperTriggerProperty(ThreeSixtyLayerRendererPropertyName, ThreeSixtyLayerRendererPropertyDesc)]
	public Renderer ThreeSixtyLayerRenderer
	{
		get { return _ThreeSixtyLayerRenderer; }
		set { _ThreeSixtyLayerRenderer = value; }
	}
	

	[SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
	public float viewSize
	{
		get { return _viewSize; }
		set { 
			_viewSize = value;
			// The display size scales with the sprite's pixel size, e.g. 256x256 at a view size of
			// 0.5 gives 128x128. Setting this needs mainImage to be assigned.
			mainImage.currentSize = spriteSize*value;
		}
	}
	
	[SuperTriggerProperty(arraySizePropertyName, arraySizePropertyDesc)]
	public int arraySize
	{
		get { return _arraySize; }
		// Floors at 1. The clamps on arraySize and spriteNumber keep frameTime from dividing by
		// zero or going negative.
		set { _arraySize = Mathf.Max(value,1); }
	}
	
	[SuperTriggerProperty(spriteNumberPropertyName, spriteNumberPropertyDesc)]
	public int spriteNumber
	{
		get { return _spriteNumber; }
		set { _spriteNumber = Mathf.Max(value,1); }
	}

	[SuperTriggerProperty(sheetArrayPropertyName, sheetArrayPropertyDesc)]
	public Texture[] sheetArray
	{
		get { return _sheetArray; }
		set { _sheetArray = value; }
	}

	[SuperTriggerProperty(sheetSizePropertyName, sheetSizePropertyDesc)]
	public Vector2[] sheetSize
	{
		get { return _sheetSize; }
		set { _sheetSize = value;}
	}
	
	[SuperTriggerProperty(spriteSizePropertyName, spriteSizePropertyDesc)]
	public Vector2 spriteSize
	{
		get { return _spriteSize; }
		// Changing the sprite size changes how many cells fit on each sheet, so the counts are
		// recomputed at once. The sheetArray and sheetSize setters don't do this, so
		// UpdateQuantities must be called after changing them.
		set { _spriteSize = value; UpdateQuantities();}
	}
	
	[SuperTriggerProperty(tiling360PropertyName, tiling360PropertyDesc)]
	public Vector2 tiling360
	{
		get { return _tiling360; }
		set { _tiling360 = value; }
	}
	
	[SuperTriggerProperty(offset360PropertyName, offset360PropertyDesc)]
	public Vector2 offset360
	{
		get { return _offset360; }
		set { _offset360 = value; }
	}

	[SuperTriggerProperty(durationPropertyName, durationPropertyDesc)]
	public float duration
	{
		get { return _duration; }
		set { _duration = Mathf.Max(value, 0.0f); }
	}
	
	[SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]
	public bool loop
	{
		get { return _loop; }
		set { _loop = value; }
	}
	
	[SuperTriggerProperty(autoPlayPropertyName, autoPlayPropertyDesc)]
	public bool autoPlay
	{
		get { return _autoPlay; }
		set { _autoPlay = value; }
	}
	
	[SuperTriggerProperty(hasAlphaPropertyName, hasAlphaPropertyDesc)]
	public bool hasAlpha
	{
		get { return mainImage.effectType==Image3D.EfxType.ALPHA; }
		// A MASK effect is left unchanged, so on a masked image this setter does nothing and
		// hasAlpha reads false.
		set { if(mainImage.effectType!=Image3D.EfxType.MASK) mainImage.SetEffects((value)? Image3D.EfxType.ALPHA:Image3D.EfxType.NO); }
	}
	
	[SuperTriggerProperty(activeFramePropertyName, activeFramePropertyDesc)]
	public int activeFrame
	{
		get { return _activeFrame; }
		set { _activeFrame = value; }
	}
    #endregion

    #region Actions
    [SuperTriggerAction(playAnimationActionName, playAnimationActionDesc)]
    public void PlayAnimation()
    {
		// Direction is forced forward. currentTime is kept, so resuming after a stop continues
		// from the time already gathered.
		if (isPlaying == false) {
			TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
			inc = 1;
			isPlaying = true;
		}
    }
    
    [SuperTriggerAction(stopAnimationActionName, stopAnimationActionDesc)]
    public void StopAnimation()
    {
    	// Only a running animation reports completion, so stopping twice or stopping while idle
    	// raises no finished event.
    	if (isPlaying == true) {
			isPlaying = false;
            TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
			RaiseEvent(evAnimationFinished);
			RaiseEvent(animationFinishedInvoker);
		}
    }
	
	[SuperTriggerAction(resetAnimationActionName, resetAnimationActionDesc)]
	public void ResetAnimation()
	{
		// Playback state and direction are left as they are. Only the index, frame number and
		// gathered time return to the first frame, and the image is redrawn.
		animationIndex = 0;
		activeFrame = animationIndex + 1;
		currentTime = 0;
		UpdateSprite();
	}

    [SuperTriggerAction(playReverseActionName, playReverseActionDesc)]
    public void PlayReverse()
    {
		if (isPlaying == false) {
			inc = -1;
			// The index is set to the last frame without UpdateSprite or a Changed Frame event.
			// With 10 frames, index becomes 9, and the first step in Update draws index 8.
			animationIndex = spriteNumber-1;
			activeFrame = animationIndex + 1;
			isPlaying = true;
		}
    }

	[SuperTriggerAction(jumpToFrameActionName, jumpToFrameActionDesc, jumpToFrameActionParam0)]
	public void JumpToFrame(int frameNumber)
	{
		// Frame numbers are 1-based, e.g. 0 becomes 1 and 15 with 10 frames becomes 10. A dir of 0
		// moves there at once and stops playback.
		int edibleVal = Mathf.Clamp(frameNumber, 1, spriteNumber);
		GoToAbsoluteFrame(edibleVal, 0);
	}

	[SuperTriggerAction(jumpToFrameAnimatedActionName, jumpToFrameAnimatedActionDesc, jumpToFrameAnimatedActionParam0)]
	public void AnimateToFrame(int frameNumber)
	{
		int edibleVal = Mathf.Clamp(frameNumber, 1, spriteNumber);
		// Passes dir 1, so the animation always runs forward to the target. With 10 frames, going
		// from index 7 to frame 3 steps through 8, 9 and, only when looping, wraps to 0, 1, 2;
		// without looping it finishes at the end first.
		GoToAbsoluteFrame(edibleVal, 1);
	}
	
	#endregion

	#region MonoBehavior specific
	/// <summary>
	/// The duration is split evenly over the frames. Example: a duration of 5 over 10 frames gives
	/// 0.5 s per frame. A duration of 0 makes this 0, and Update then steps one frame per update.
	/// </summary>
	private float frameTime
	{
		get {
			return (duration/spriteNumber);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		// Precomputes each frame's sheet and UV placement so UpdateSprite in play mode reads a
		// table instead of walking the sheets. This relies on spritesPerSheet already holding
		// serialized counts.
		List<SpriteDatum> _SpriteDataArray = new List<SpriteDatum>();
		
		for (int i=0; i<spriteNumber; i++){
			int _sheetIndex;
			Vector2 _tiling;
			Vector2 _offset;
			GetTillingAndOffset(i, out _sheetIndex, out _tiling, out _offset);
			// A frame beyond the cells all sheets can hold ends the table early. Frames past its
			// length are then resolved on demand in UpdateSprite and skipped there.
			if(_sheetIndex<0) break;
			_SpriteDataArray.Add(new SpriteDatum(_sheetIndex, _tiling, _offset));
		}
		spriteDataArray = _SpriteDataArray.ToArray();
		inc = 1;
		// Auto play only sets the flag; no access event is sent as PlayAnimation would send.
		isPlaying = autoPlay;
	}

	protected override void Start()
	{
		base.Start();
		// animationIndex is serialized, so the starting frame number follows whatever index was
		// saved.
		activeFrame = animationIndex + 1;
	}
	
	void Update()
	{
		if (spriteDataArray == null)
		{
			return;
		}
		
		if (isPlaying)
		{
			// Time is only added while below one frame time. Steps happen on a later update, once
			// the total has reached frameTime, e.g. with frameTime 0.5 a total of 1.1 steps twice
			// and keeps 0.1.
			if (currentTime < frameTime)
			{
				currentTime += Time.deltaTime;
			}
			else
			{
				while (currentTime >= frameTime)
				{
					currentTime -= frameTime;
					FrameStep(inc);
					// Checked after every single step, so a target frame stops playback even when
					// several frames are due in one update.
					if (animationIndex == keyFrameIndex) {
						StopAnimation();
						keyFrameIndex = -1;
						currentTime = 0;
						break;
					}
					// A zero frame time takes nothing from currentTime, so one step ends the loop.
					if (frameTime <= 0) break;
				}
			}
		}
	}

	public void FrameStep(int inc)
	{
		GoToIndex(animationIndex + inc);
	}

	// this function is where most of the work gets done in animating the sprite and keeping it inside the bounds of its sheet
	private void GoToIndex(int newIndex)
	{
		// A move onto the current index redraws nothing and raises no Changed Frame event.
		if (newIndex == animationIndex)
		{
			return;
		}

		// Example with 10 frames and no loop: stepping from index 9 gives 10, which finishes once.
		// The next step gives 11, which is pulled back to 10 without raising anything again, so
		// playing forward stays at the end until the index is moved back.
		animationIndex = newIndex;
		bool keepCount = true;
		// reached the end of the animation
		if (animationIndex >= spriteNumber)
		{
			// Looping wraps past the end straight to the first frame, and that frame is drawn and
			// reported like any other.
			if (loop)
			{
				animationIndex = 0;
			}
			else if (animationIndex == spriteNumber)
			{
				// we are now at the end of the animation
				keepCount = false;
                // The completion access event is sent even when the animation isn't playing, e.g.
                // a manual FrameStep past the end; the finished events come only through
                // StopAnimation.
                TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				if (isPlaying == true)
				{
					StopAnimation(); // raises the animationCompleteEvent for whoever is listening
				}
			}
			else
			{
				// force animation index to fall outside of range of the animation so we don't hit this else if loop again
				animationIndex = spriteNumber;
				keepCount = false;
			}
		}
		// reached the beginning of the animation (reverse playback)
		else if (animationIndex <= -1)
		{
			// This mirrors the end branch for reverse playback: -1 is the resting index before the
			// first frame, and looping wraps to the last frame.
			if (loop)
			{
				animationIndex = spriteNumber-1;
			}
			else if (animationIndex == -1)
			{
				// we are now at the beginning of the animation
				keepCount = false;
                TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				if (isPlaying == true)
				{
					StopAnimation(); // raises the animationCompleteEvent for whoever is listening
				}
			}
			else
			{
				// force animation index to fall outside of range of the animation so we don't hit this else if loop again
				animationIndex = -1;
				keepCount = false;
			}
		}
		
		
		// Only a frame inside the range updates activeFrame and the image, so after finishing the
		// last shown frame stays on screen.
		if(keepCount)
		{
			activeFrame = animationIndex + 1;
			UpdateSprite(); // set the new image in the main image
			RaiseEvent(evChangedFrame); // send the changedFrameEvent to whoever is listening
			RaiseEvent(changedFrameInvoker);
		}
	}
	
	public void GoToAbsoluteFrame(int frame, int dir)
	{
		// The target is stored zero-based and clamped again here, because this method is public
		// and callers other than the two frame actions may pass any number.
		keyFrameIndex = Mathf.Clamp(frame - 1, 0, spriteNumber-1);
		
		if (dir != 0) {
			// When the target is already showing, nothing starts and the target is dropped, since
			// Update would otherwise never land on it again before wrapping or finishing.
			if (keyFrameIndex != animationIndex) {
				// Only the sign of dir matters, e.g. 3 runs forward and -2 runs backward.
				inc = (int) Mathf.Sign(dir);
				isPlaying = true;
			}
			else {
				keyFrameIndex = -1;
			}
		}
		else {
			// GoToIndex draws and reports the frame before playback is stopped; StopAnimation
			// raises the finished events only if the animation was running.
			GoToIndex(keyFrameIndex);
			StopAnimation();
			// Reached at once, the target no longer stops later playback.
			keyFrameIndex = -1;
		}
	}


	public void UpdateSprite()
	{
		// Resting indices -1 and spriteNumber have no frame to draw.
		if (animationIndex < 0 || animationIndex >= spriteNumber)
		{
			return;
		}

		
		if (sheetArray == null || sheetArray.Length == 0 || sheetArray[0] == null)
		{
			return;
		}
		
		int _sheetIndex;
		Vector2 _tiling;
		Vector2 _offset;
		// The cached table is used only in play mode. In the editor the placement is computed each
		// time, so changes to sizes show without rebuilding the cache.
		if(Application.isPlaying && spriteDataArray!=null && animationIndex<spriteDataArray.Length && spriteDataArray[animationIndex]!=null){
			_sheetIndex = spriteDataArray[animationIndex].sheetIndex;
			_tiling		= spriteDataArray[animationIndex].tiling;
			_offset		= spriteDataArray[animationIndex].offset;
		}else{
			 GetTillingAndOffset( animationIndex, out _sheetIndex, out _tiling, out _offset);
		}
		 
		
		// An index past all sheets' cells comes back as sheet -1 and leaves the current image in
		// place.
		if(_sheetIndex<0||_sheetIndex>=sheetArray.Length) return;
		
		mainImage.texture = sheetArray[_sheetIndex];
		if(useCustomTilingAndOffset){
			mainImage.tiling = tiling360;
			mainImage.offset = offset360;
		}else{
			mainImage.tiling = _tiling;
			mainImage.offset = _offset;
		}
		
		// The 360 layer renderer is given the main image's material, so it shows the same texture,
		// tiling and offset set just above.
		if(isThreeSixty&&_ThreeSixtyLayerRenderer!=null){
			_ThreeSixtyLayerRenderer.material = mainImage.material;
		}
	}

	public void UpdateQuantities()
	{
		spritesPerSheet = new Vector2[sheetArray.Length];
		for(int i=0; i<sheetArray.Length; i++){
			// Partial cells are dropped, e.g. a 1000-pixel-wide sheet with 256-pixel sprites holds
			// 3 columns. sheetSize needs an entry for every sheet.
			float x = Mathf.FloorToInt(sheetSize[i].x / spriteSize.x);
			float y = Mathf.FloorToInt(sheetSize[i].y / spriteSize.y);
			spritesPerSheet[i] = new Vector2(x, y);
		}

		if(SpriteSheetUpdatedInvoker != null){
			SpriteSheetUpdatedInvoker.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Maps a global frame index to its sheet and the UV tiling and offset of its cell, counting
	/// cells left to right and top to bottom. It returns sheet -1 when the index is past the last
	/// sheet's cells.
	/// </summary>
	public void GetTillingAndOffset(int index, out int sheetIndex, out Vector2 tiling, out Vector2 offset)
	{
		// default values
		sheetIndex = 0;
		tiling = Vector2.one;
		offset = Vector2.zero;

		// j is the running cell total through the current sheet. The walk stops at the first sheet
		// whose total passes the index, e.g. two sheets of 8 cells put index 10 on sheet 1.
		int j = 0;
		while(sheetIndex<sheetArray.Length){
			j += (int)(spritesPerSheet[sheetIndex].x * spritesPerSheet[sheetIndex].y);
			if(index < j) break;
			sheetIndex++;
		}
		if(sheetIndex==sheetArray.Length){
			sheetIndex = -1; //Out of range
			return;
		}
		// Stepping j back by this sheet's count leaves the number of frames on earlier sheets, so
		// index - j is the cell within the sheet: 10 - 8 = 2.
		j -= (int)(spritesPerSheet[sheetIndex].x * spritesPerSheet[sheetIndex].y);
		// figure out what the tiling should be based on the size of the sprite and the size of the sheet
		tiling.x = spriteSize.x / sheetSize[sheetIndex].x;
		tiling.y = spriteSize.y / sheetSize[sheetIndex].y;

		offset.x = tiling.x * ((index-j) % spritesPerSheet[sheetIndex].x);
		// UV y starts at the bottom, so row r from the top starts at 1 minus (r + 1) row heights.
		// Cell 2 in a 4-column sheet is row 0 and column 2, giving offset (0.5, 0.5) with the
		// tiling above.
		offset.y = 1.0f - (tiling.y * (Mathf.Floor((index-j) / spritesPerSheet[sheetIndex].x) + 1));
	}
	
	/// <summary>
	/// Filled in Awake; null before that, and Update does nothing while it is null.
	/// </summary>
	SpriteDatum[] spriteDataArray;
	#endregion

	#region BaseComponent
	public override void Reset()
	{
		base.Reset();

		// The cell counts must be rebuilt first, because UpdateSprite outside play mode computes
		// the placement from them.
		UpdateQuantities();
		UpdateSprite();
		if (mainImage != null)
		{
			mainImage.Reset();
		}
	}

	public override string name
	{
		get { return "Sprite Animation"; }
	}

	public override void OnInstantiate()
	{
		base.OnInstantiate();

		if (mainImage != null)
		{
			mainImage.Reset();
		}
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
	}
	
	public override void OnCluster()
	{
	}

	protected override void HideColliders_Child()
	{
	}

	protected override void HideMeshes()
	{
		// Shows or hides the image's renderer to match visibleInHierarchy; mainImage needs a
		// Renderer component or GetComponent returns null here.
		mainImage.GetComponent<Renderer>().enabled = this.visibleInHierarchy;
	}
	
	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// Built once from the base list and cached. Only the four parameterless actions fit
			// Action; the frame actions take an int and aren't listed. Dictionary.Add throws if
			// the base list already has one of these names.
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action> (base.actionsList);
				_actionsList.Add (playAnimationActionName, PlayAnimation);
				_actionsList.Add (stopAnimationActionName, StopAnimation);
				_actionsList.Add (resetAnimationActionName, ResetAnimation);
				_actionsList.Add (playReverseActionName, PlayReverse);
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
				_eventsList = new Dictionary<string, EventHandler<EventArgs>> (base.eventsList);
				// The names are listed with null handlers; the actual handlers live in the invoker
				// fields above.
				_eventsList.Add (evAnimationFinished, null);
				_eventsList.Add (evChangedFrame, null);
			}
			return _eventsList;
		}
	}	
	
	#endregion



	/// <summary>
	/// Cached placement of one frame: the sheet it comes from and the UV tiling and offset of its
	/// cell.
	/// </summary>
	public class SpriteDatum
	{
		public int sheetIndex;
		public Vector2 tiling;
		public Vector2 offset;

		public SpriteDatum(int sheetIndex, Vector2 tiling, Vector2 offset)
		{
			this.sheetIndex = sheetIndex;
			this.tiling = tiling;
			this.offset = offset;
		}
	}
}

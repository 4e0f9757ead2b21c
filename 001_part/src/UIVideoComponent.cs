/*
 * A Unity UI video player that drives a platform media player (a PIMediaPlayer created through
 * PlatformManagerFactory) and shows its frames on a RawImage, or on an optional Renderer.
 * Serialized properties hold the source, sizes, crop, mask and skin, and most setters end in
 * UpdatePlayer. UpdatePlayer rebuilds UV rects, textures, materials, button visibility and colors
 * from the current state. Playback is a small STOPPED/PLAYING/PAUSED state machine driven by the
 * Play, Pause, Stop, Load and Unload actions, and the media player's Ready, Stop and Error
 * callbacks feed back into it. While playing, Update advances the time label, the slider, the
 * range events and the completion event. In NATIVE mode outside the web player most methods return
 * at once, and PlayVideo hands the file to a fullscreen movie call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures.Simple;
using UnityEngine.EventSystems;

/// <summary>
/// The BaseComponent overrides near the end supply the name, main texture, collider, size,
/// visibility logic and the action and event dictionaries that the SuperTrigger attributes and
/// RaiseEvent calls rely on.
/// </summary>
public class UIVideoComponent : BaseComponent
{
	// PROPERTY NAMES AND DESCRIPTIONS

	private const string storageModePropertyName = "Storage Mode";
	private const string storageModePropertyDesc = "Description for the <b>Storage Mode</b> property.";

	private const string videoSourcePropertyName = "Video Source";
	private const string videoSourcePropertyDesc = "Description for the <b>Video Source</b> property.";

	private const string videoPathPropertyName = "Video Path";
	private const string videoPathPropertyDesc = "Description for the <b>Video Path</b> property.";

	private const string thumbnailPropertyName = "Thumbnail";
	private const string thumbnailPropertyDesc = "Description for the <b>Thumbnail</b> property.";

	private const string showThumbnailPropertyName = "Show Thumbnail";
	private const string showThumbnailPropertyDesc = "Description for the <b>Show Thumbnail</b> property.";

	private const string loopPropertyName = "Loop";
	private const string loopPropertyDesc = "Description for the <b>Loop</b> property.";

	private const string backgroundColorPropertyName = "Background Color";
	private const string backgroundColorPropertyDesc = "Description for the <b>Background Color</b> property.";

	private const string foregroundColorPropertyName = "Foreground Color";
	private const string foregroundColorPropertyDesc = "Description for the <b>Foreground Color</b> property.";

	private const string accentColorPropertyName = "Accent Color";
	private const string accentColorPropertyDesc = "Description for the <b>Accent Color</b> property.";

	private const string controlBarVisiblePropertyName = "Control Bar Visible";
	private const string controlBarVisiblePropertyDesc = "Description for the <b>Control Bar Visible</b> property.";

	private const string completeVideoPercentagePropertyName = "Completed Video Percentage";
	private const string completeVideoPercentagePropertyDesc = "Description for the <b>Completed Video Percentage</b> property.";

	private const string videoSizePropertyName = "Video Size";
	private const string videoSizePropertyDesc = "Description for the <b>Video Size</b> property.";

	private const string cropSizePropertyName = "Crop Size";
	private const string cropSizePropertyDesc = "Description for the <b>Crop Size</b> property.";

	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";

	private const string qualityPropertyName = "Quality";
	private const string qualityPropertyDesc = "Description for the <b>Quality</b> property.";

	private const string durationPropertyName = "Duration";
	private const string durationPropertyDesc = "Description for the <b>Duration</b> property.";

	private const string playTimePropertyName = "Play Time";
	private const string playTimePropertyDesc = "Description for the <b>Play Time</b> property.";

	private const string playPercentagePropertyName = "Play Percentage";
	private const string playPercentagePropertyDesc = "Description for the <b>Play Percentage</b> property.";

	private const string seekTimePropertyName = "Seek Time";
	private const string seekTimePropertyDesc = "Description for the <b>Seek Time</b> property.";

	private const string seekPercentagePropertyName = "Seek Percentage";
	private const string seekPercentagePropertyDesc = "Description for the <b>Seek Percentage</b> property.";

	private const string numRangesPropertyName = "Number of Ranges";
	private const string numRangesPropertyDesc = "Description for the <b>Number of Ranges</b> property.";

	private const string rangesPropertyName = "Ranges";
	private const string rangesPropertyDesc = "Description for the <b>Ranges</b> property.";

	private const string cropTypePropertyName = "Crop Type";
	private const string cropTypePropertyDesc = "Description for the <b>Crop Type</b> property.";

	private const string activeRangePropertyName = "Active Range";
	private const string activeRangePropertyDesc = "Description for the <b>Active Range</b> property.";

	private const string maskModePropertyName = "Mask Mode";
	private const string maskModePropertyDesc = "Description for the <b>Mask Mode</b> property.";

	private const string maskTexturePropertyName = "Mask Texture";
	private const string maskTexturePropertyDesc = "Description for the <b>Mask Texture</b> property.";

	/// <summary>
	/// The action name constants also serve as keys in actionsList, so renaming one changes which
	/// key a caller must look up.
	/// </summary>
	private const string playVideoActionName = "Play Video";
	private const string playVideoActionDesc = "Starts (or resumes) the execution of the video file.";

	private const string pauseVideoActionName = "Pause Video";
	private const string pauseVideoActionDesc = "Pauses the execution of the video file.";

	private const string stopVideoActionName = "Stop Video";
	private const string stopVideoActionDesc = "Stops the execution of the video file.";

	private const string seekVideoActionName = "Seek Video";
	private const string seekVideoActionDesc = "Changes the video seek header position, if possible (seconds).";
	private const string seekVideoActionArg0 = "Position";

	private const string unloadVideoActionName = "Unload Video";
	private const string unloadVideoActionDesc = "Unloads the video file from device memory.";

	private const string loadVideoActionName = "Load Video";
	private const string loadVideoActionDesc = "Loads the video file without playing it.";

	private const string enterFullscreenActionName = "Enter Fullscreen";
	private const string enterFullscreenActionDesc = "Scales up the video so it fits the entire screen.";

	private const string exitFullscreenActionName = "Exit Fullscreen";
	private const string exitFullscreenActionDesc = "Scales down the video back to its original size.";

	private const string togglePlayPauseActionName = "Toggle Play/Pause";
	private const string togglePlayPauseActionDesc = "Toggles between the Play and Pause states.";

	private const string toggleFullscreenActionName = "Toggle Fullscreen";
	private const string toggleFullscreenActionDesc = "Toggles between fullscreen and normal size.";

	private const string changeSeekEnabledActionName = "Change Seek Enabled";
	private const string changeSeekEnabledActionDesc = "Enables or disables the seek.";

	private const string changeControlBarVisibleActionName = "Change Control Bar Visible";
	private const string changeControlBarVisibleActionDesc = "Enables or disables the control bar.";

	/// <summary>
	/// The event name constants feed both the SuperTriggerEvent attributes and the evXxx static
	/// fields, which are the string keys passed to RaiseEvent and stored in eventsList.
	/// </summary>
	private const string videoStartedEventName = "Video Started";
	private const string videoStartedEventDesc = "Execution of the video file has started (or resumed).";

	private const string videoPausedEventName = "Video Paused";
	private const string videoPausedEventDesc = "Execution of the video file has paused.";

	private const string videoStoppedEventName = "Video Stopped";
	private const string videoStoppedEventDesc = "Execution of the video file has stopped.";

	private const string videoUnloadedEventName = "Video Unloaded";
	private const string videoUnloadedEventDesc = "The video file has been unloaded.";

	private const string videoLoadedEventName = "Video Loaded";
	private const string videoLoadedEventDesc = "The video file has been loaded.";

	private const string videoEndedEventName = "Video Ended";
	private const string videoEndedEventDesc = "Execution of the video file has reached its end (100%).";

	private const string videoRegisteredCompleteEventName = "Video Registered Complete";
	private const string videoRegisteredCompleteEventDesc = "Execution of the video file has reached the used-defined complete percentage.";

	private const string videoFullscreenEnteredEventName = "Video Entered Fullscreen";
	private const string videoFullscreenEnteredEventDesc = "The player entered fullscreen mode.";

	private const string videoFullscreenExitedEventName = "Video Exited Fullscreen";
	private const string videoFullscreenExitedEventDesc = "The player exited fullscreen mode.";

	private const string rangeEnteredEventName = "Range Entered";
	private const string rangeEnteredEventDesc = "Execution of the video file has entered a user-defined range.";

	private const string rangeExitedEventName = "Range Exited";
	private const string rangeExitedEventDesc = "Execution of the video file has exited a user-defined range.";

	/// <summary>
	/// These are resolved through TextManager.GetText once, during static initialization.
	/// DelayedErrorParserCoroutine copies one of them into errorMessage, and UpdatePlayer then
	/// shows it in messageText.
	/// </summary>
	public static readonly string errorMessageFileNotFound = TextManager.GetText ("Video file not found or unreachable.");
	public static readonly string errorMessageNoInternetConnection = TextManager.GetText ("No internet connection.");
	public static readonly string errorMessageTimeout = TextManager.GetText ("Connection timeout.");
	public static readonly string errorMessageUnsupported = TextManager.GetText ("Unsupported video format.");
	public static readonly string errorMessageGeneric = TextManager.GetText ("An error occurred.");

	public static readonly string evVideoStarted = videoStartedEventName;
	public static readonly string evVideoPaused = videoPausedEventName;
	public static readonly string evVideoStopped = videoStoppedEventName;
	public static readonly string evVideoUnloaded = videoUnloadedEventName;
	public static readonly string evVideoLoaded = videoLoadedEventName;
	public static readonly string evVideoEnded = videoEndedEventName;
	public static readonly string evVideoRegisteredComplete = videoRegisteredCompleteEventName;
	public static readonly string evVideoFullscreenEntered = videoFullscreenEnteredEventName;
	public static readonly string evVideoFullscreenExited = videoFullscreenExitedEventName;
	/// <summary>
	/// These two are separate strings from rangeEnteredEventName and rangeExitedEventName.
	/// GetRangeEnterEventName and GetRangeExitEventName add " #" and an index to them, giving
	/// per-range keys such as "Entered Range #0".
	/// </summary>
	public static readonly string evRangeEntered = "Entered Range";
	public static readonly string evRangeExited = "Exited Range";

	[SerializeField, HideInInspector]
	private VideoSource _videoSource = VideoSource.FILE;
	[SuperTriggerProperty(name = videoSourcePropertyName, description = videoSourcePropertyDesc)]
	public VideoSource videoSource {
		get { return _videoSource; }
		set {
			if (value != _videoSource) {
				videoPath = (value == VideoSource.STREAM) ? "http://" : string.Empty;
				loadOnStart = false;
				keepInMemory = false;
				storageMode = VideoInlineComponent.StorageMode.Streaming;
                executionMode = ExecutionMode.INLINE;
				_videoSource = value;
				UpdatePlayer ();
			}
		}
	}

	/// <summary>
	/// This is a URL for STREAM, and the raw path in the editor. Otherwise GetLoadPathFromStorage
	/// keeps only its file name and builds a storage-specific path from it.
	/// </summary>
	[SerializeField, HideInInspector]
	private string _videoPath = string.Empty;
	[SuperTriggerProperty(name = videoPathPropertyName, description = videoPathPropertyDesc)]
	public string videoPath {
		get { return _videoPath; }
		set { _videoPath = value; }
	}

	/// <summary>
	/// The getter does not return the stored value; it scales it by _maskFactor. With 800x300
	/// stored and VIDEO_RIGHT (0.5, 1), reads give 400x300. The setter stores the raw value, copies
	/// it into cropSize, resets viewSize to 1 and resizes, so any earlier crop or zoom is
	/// discarded.
	/// </summary>
	[SerializeField, HideInInspector]
	private Vector2 _videoSize = new Vector2 (400f, 300f);
	[SuperTriggerProperty(name = videoSizePropertyName, description = videoSizePropertyDesc)]
	public Vector2 videoSize {
		get { return Vector2.Scale (_videoSize, _maskFactor); }
		set {
			_videoSize = value;
            _cropSize = value;
			_viewSize = 1f;
			UpdateNormalSize ();
		}
	}

	/// <summary>
	/// cropSize sets the on-screen size whenever cropType is not NO. UpdatePlayer divides it by
	/// videoSize to get the centred UV window.
	/// </summary>
	[SerializeField, HideInInspector]
	private Vector2 _cropSize = new Vector2 (400f, 300f);
	[SuperTriggerProperty(name = cropSizePropertyName, description = cropSizePropertyDesc)]
	public Vector2 cropSize {
		get { return _cropSize; }
		set {
			_cropSize = value;
			UpdateNormalSize ();
		}
	}

	/// <summary>
	/// Only the maskMode setter writes this. It halves the axis that holds the mask half of the
	/// frame, so videoSize reports only the picture half.
	/// </summary>
	[SerializeField, HideInInspector]
	private Vector2 _maskFactor = Vector2.one;

	/// <summary>
	/// viewSize multiplies the normal, non-fullscreen size. For example, cropSize 400x300 with
	/// viewSize 0.5 gives a 200x150 rect in UpdateNormalSize and ExitFullscreen.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _viewSize = 1f;
	[SuperTriggerProperty(name = viewSizePropertyName, description = viewSizePropertyDesc)]
	public float viewSize {
		get { return _viewSize; }
		set {
			_viewSize = value;
			UpdateNormalSize ();
		}
	}

	[SerializeField, HideInInspector]
	private float _videoQuality = .5f;
	[SuperTriggerProperty(name = qualityPropertyName, description = qualityPropertyDesc)]
	public float videoQuality {
		get { return _videoQuality; }
		set { _videoQuality = value; }
	}

	/// <summary>
	/// The duration is in seconds. OnMediaPlayerReadyEvent fills it from the player's millisecond
	/// duration, and the setter refreshes the stopped-state time label through UpdatePlayer.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _videoDuration;
	[SuperTriggerProperty(name = durationPropertyName, description = durationPropertyDesc)]
	public float videoDuration {
		get { return _videoDuration; }
		set {
			_videoDuration = value;
			UpdatePlayer();
		}
	}

	[SerializeField, HideInInspector]
	private Texture _thumbnail;
	[SuperTriggerProperty(name = thumbnailPropertyName, description = thumbnailPropertyDesc)]
	public Texture thumbnail {
		get { return _thumbnail; }
		set {
			_thumbnail = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// When this is false, the stopped state shows the 1x1 transparent clearTexture instead of the
	/// thumbnail.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _showThumbnail = true;
	[SuperTriggerProperty(name = showThumbnailPropertyName, description = showThumbnailPropertyDesc)]
	public bool showThumbnail {
		get { return _showThumbnail; }
		set { _showThumbnail = value; }
	}

	/// <summary>
	/// Start passes this to mediaPlayer.SetLoop once. The setter itself does not forward later
	/// changes to the player.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _loop;
	[SuperTriggerProperty(name = loopPropertyName, description = loopPropertyDesc)]
	public bool loop {
		get { return _loop; }
		set { _loop = value; }
	}

	/// <summary>
	/// controlSkin selects the color set in UpdatePlayer. CUSTOM uses backgroundColor,
	/// foregroundColor and accentColor unchanged; DARK and LIGHT use the theme constants.
	/// </summary>
	[SerializeField, HideInInspector]
	private ControlSkin _controlSkin = ControlSkin.LIGHT;
	public ControlSkin controlSkin {
		get { return _controlSkin; }
		set {
			_controlSkin = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private Color _backgroundColor = Color.white;
	[SuperTriggerProperty(name = backgroundColorPropertyName, description = backgroundColorPropertyDesc)]
	public Color backgroundColor {
		get { return _backgroundColor; }
		set {
			_backgroundColor = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private Color _foregroundColor = Color.black;
	[SuperTriggerProperty(name = foregroundColorPropertyName, description = foregroundColorPropertyDesc)]
	public Color foregroundColor {
		get { return _foregroundColor; }
		set {
			_foregroundColor = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private Color _accentColor = Color.red;
	[SuperTriggerProperty(name = accentColorPropertyName, description = accentColorPropertyDesc)]
	public Color accentColor {
		get { return _accentColor; }
		set {
			_accentColor = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private bool _controlBarVisible = true;
	[SuperTriggerProperty(name = controlBarVisiblePropertyName, description = controlBarVisiblePropertyDesc)]
	public bool controlBarVisible {
		get { return _controlBarVisible; }
		set {
			_controlBarVisible = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// seekIfPossible gates OnSeekTouch and, in HideColliders_Child, whether seekMeshCollider is
	/// enabled.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _seekIfPossible = true;
	public bool seekIfPossible {
		get { return _seekIfPossible; }
		set {
			_seekIfPossible = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// UpdatePlayer hides each bar element whose show flag is false, except in NATIVE mode, where
	/// every one is forced visible.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _showBarStop = true;
	public bool showBarStop {
		get { return _showBarStop; }
		set {
			_showBarStop = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private bool _showBarPlay = true;
	public bool showBarPlay {
		get { return _showBarPlay; }
		set {
			_showBarPlay = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private bool _showBarFullscreen = true;
	public bool showBarFullscreen {
		get { return _showBarFullscreen; }
		set {
			_showBarFullscreen = value;
			UpdatePlayer ();
		}
	}

	[SerializeField, HideInInspector]
	private bool _showBarTime = true;
	public bool showBarTime {
		get { return _showBarTime; }
		set {
			_showBarTime = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// Update writes these four values each frame while playing. playTime comes from accumulated
	/// frame time; seekTime comes from the player's position in seconds.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _playTime;
	[SuperTriggerProperty(name = playTimePropertyName, description = playTimePropertyDesc)]
	public float playTime {
		get { return _playTime; }
		set { _playTime = value; }
	}

	[SerializeField, HideInInspector]
	private float _playPercentage;
	[SuperTriggerProperty(name = playPercentagePropertyName, description = playPercentagePropertyDesc)]
	public float playPercentage {
		get { return _playPercentage; }
		set { _playPercentage = value; }
	}

	[SerializeField, HideInInspector]
	private float _seekTime;
	[SuperTriggerProperty(name = seekTimePropertyName, description = seekTimePropertyDesc)]
	public float seekTime {
		get { return _seekTime; }
		set { _seekTime = value; }
	}

	[SerializeField, HideInInspector]
	private float _seekPercentage;
	[SuperTriggerProperty(name = seekPercentagePropertyName, description = seekPercentagePropertyDesc)]
	public float seekPercentage {
		get { return _seekPercentage; }
		set { _seekPercentage = value; }
	}

	/// <summary>
	/// completeVideoPercentage is a fraction of the duration, clamped to 0..1; assigning 1.3 stores
	/// 1. Update compares playPercentage against it to fire the registered-complete event.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _completeVideoPercentage = 1f;
	[SuperTriggerProperty(name = completeVideoPercentagePropertyName, description = completeVideoPercentagePropertyDesc)]
	public float completeVideoPercentage {
		get { return _completeVideoPercentage; }
		set { _completeVideoPercentage = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// In NATIVE mode PlayVideo launches a fullscreen movie off-engine, and most other members
	/// return early unless running in the web player.
	/// </summary>
	[SerializeField, HideInInspector]
	private ExecutionMode _executionMode = ExecutionMode.INLINE;
	public ExecutionMode executionMode {
		get { return _executionMode; }
		set {
			_executionMode = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// When this is true, Start calls LoadVideo so the video is ready before the first play.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _loadOnStart;
	public bool loadOnStart {
		get { return _loadOnStart; }
		set { _loadOnStart = value; }
	}

	/// <summary>
	/// When this is false, PlayVideo makes this instance the shared currentLoadedVideo and unloads
	/// any other instance holding that slot that also does not keep itself in memory.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _keepInMemory;
	public bool keepInMemory {
		get { return _keepInMemory; }
		set { _keepInMemory = value; }
	}

	/// <summary>
	/// This is passed as-is to IDEFileUtil.PlayFullScreenMovie in NATIVE mode.
	/// </summary>
	[SerializeField, HideInInspector]
	private int _handheldControlMode;
	public int handheldControlMode {
		get { return _handheldControlMode; }
		set {
			_handheldControlMode = value;
		}
	}

	/// <summary>
	/// UpdateFullscreenSizeAndOrientation reads 0, 1 and 2 as scaling factor choices; UpdatePlayer
	/// shows the matching scale button at full alpha.
	/// </summary>
	[SerializeField, HideInInspector]
	private int _handheldScalingMode = 1;
	public int handheldScalingMode {
		get { return _handheldScalingMode; }
		set {
			_handheldScalingMode = value;
		}
	}

	/// <summary>
	/// Awake rewrites this outside the editor: STREAM sources become Streaming, and FILE sources
	/// set to Streaming take the package build mode. GetLoadPathFromStorage then switches on it.
	/// </summary>
	[SerializeField,HideInInspector]
	private VideoInlineComponent.StorageMode _storageMode= VideoInlineComponent.StorageMode.BuiltIn;
	[SuperTriggerProperty( name = storageModePropertyName, description = storageModePropertyDesc )]
	public VideoInlineComponent.StorageMode storageMode 
	{
		set {
			_storageMode = value;
		}
		get {
			return _storageMode;
		}
	}

	[SerializeField, HideInInspector]
	private int _numRanges;
	[SuperTriggerProperty(name = numRangesPropertyName, description = numRangesPropertyDesc)]
	public int numRanges {
		get { return _numRanges; }
		set { _numRanges = value; }
	}

	/// <summary>
	/// Each entry holds a start time (x) and an end time (y) in seconds. Update compares both ends,
	/// inclusively, against the player position in milliseconds after multiplying by 1000.
	/// </summary>
	[SerializeField, HideInInspector]
	private Vector2[] _ranges;
	[SuperTriggerProperty(name = rangesPropertyName, description = rangesPropertyDesc)]
	public Vector2[] ranges {
		get { return _ranges; }
		set { _ranges = value; }
	}

	/// <summary>
	/// This array runs parallel to ranges and records whether playback is currently inside each
	/// range. It must have at least as many entries as ranges, since Update and StopVideo index it
	/// by the same i.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool[] _rangesCheck;
	public bool[] rangesCheck {
		get { return _rangesCheck; }
		set { _rangesCheck = value; }
	}

	/// <summary>
	/// NO shows the full frame. VIDEOFRAME crops only while playing or paused. FRAMEANDTHUMBNAIL
	/// applies the same crop to the stopped thumbnail as well.
	/// </summary>
	[SerializeField, HideInInspector]
	private CropType _cropType;
	[SuperTriggerProperty(name = cropTypePropertyName, description = cropTypePropertyDesc)]
	public CropType cropType {
		get { return _cropType; }
		set {
			_cropType = value;
			UpdatePlayer();
		}
	}

	/// <summary>
	/// activeRange holds the index of the range that most recently raised an enter or exit event,
	/// not necessarily one that playback is still inside.
	/// </summary>
	[SerializeField, HideInInspector]
	private int _activeRange;
	[SuperTriggerProperty(name = activeRangePropertyName, description = activeRangePropertyDesc)]
	public int activeRange {
		get { return _activeRange; }
		set { _activeRange = value; }
	}

	/// <summary>
	/// Besides storing the mode, the maskMode setter picks _maskFactor, which changes what
	/// videoSize returns. It then resizes and refreshes. The shader material used for VIDEO_RIGHT
	/// and VIDEO_BOTTOM is only built in Start.
	/// </summary>
	[SerializeField, HideInInspector]
	private MaskMode _maskMode;
	[SuperTriggerProperty(name = maskModePropertyName, description = maskModePropertyDesc)]
	public MaskMode maskMode {
		get { return _maskMode; }
		set {
			_maskMode = value;

			switch (value) {
			case MaskMode.VIDEO_RIGHT:
				_maskFactor = new Vector2 (.5f, 1f);
				break;
			case MaskMode.VIDEO_BOTTOM:
				_maskFactor = new Vector2 (1f, .5f);
				break;
			default:
				_maskFactor = Vector2.one;
				break;
			}

			UpdateNormalSize ();
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// For STATIC mode, UpdatePlayer assigns maskTexture to the RawImage on rawImageMask and
	/// enables that Mask.
	/// </summary>
	[SerializeField, HideInInspector]
	private Texture _maskTexture;
	[SuperTriggerProperty(name = maskTexturePropertyName, description = maskTexturePropertyDesc)]
	public Texture maskTexture {
		get { return _maskTexture; }
		set {
			_maskTexture = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// Update forces fullscreenBarVisible to true once the completion threshold is reached;
	/// StopVideo restores the value captured in Start.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _fullscreenBarVisible = true;
	public bool fullscreenBarVisible {
		get { return _fullscreenBarVisible; }
		set {
			_fullscreenBarVisible = value;
			UpdatePlayer ();
		}
	}

	/// <summary>
	/// When false, overlayButtonsVisible hides the play/pause overlay, spinner, circle, noise image
	/// and message panel in HideMeshes.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool _overlayButtonsVisible = true;
	public bool overlayButtonsVisible{
		get { return _overlayButtonsVisible; }

		set {
			_overlayButtonsVisible = value;
			UpdatePlayer ();
		}
	}

	// EVENTS

    [SuperTriggerEvent(name = videoStartedEventName, description = videoStartedEventDesc)]
    public event EventHandler<EventArgs> videoStartedEvent{ add{ videoStartedInvoker += value; } remove{ videoStartedInvoker -= value; } }
	/// <summary>
	/// Each public event forwards add and remove to a private delegate so the code can pass that
	/// delegate to RaiseEvent right after raising the event's string name.
	/// </summary>
	private EventHandler<EventArgs> videoStartedInvoker;

	[SuperTriggerEvent(name = videoPausedEventName, description = videoPausedEventDesc)]
	public event EventHandler<EventArgs> videoPausedEvent{ add{ videoPausedInvoker += value; } remove{ videoPausedInvoker -= value; } }
	private EventHandler<EventArgs> videoPausedInvoker;

	[SuperTriggerEvent(name = videoStoppedEventName, description = videoStoppedEventDesc)]
	public event EventHandler<EventArgs> videoStoppedEvent{ add{ videoStoppedInvoker += value; } remove{ videoStoppedInvoker -= value; } }
	private EventHandler<EventArgs> videoStoppedInvoker;

	[SuperTriggerEvent(name = videoUnloadedEventName, description = videoUnloadedEventDesc)]
	public event EventHandler<EventArgs> videoUnloadedEvent{ add{ videoUnloadedInvoker += value; } remove{ videoUnloadedInvoker -= value; } }
	private EventHandler<EventArgs> videoUnloadedInvoker;

	[SuperTriggerEvent(name = videoLoadedEventName, description = videoLoadedEventDesc)]
	public event EventHandler<EventArgs> videoLoadedEvent{ add{ videoLoadedInvoker += value; } remove{ videoLoadedInvoker -= value; } }
	private EventHandler<EventArgs> videoLoadedInvoker;

	[SuperTriggerEvent(name = videoFullscreenEnteredEventName, description = videoFullscreenEnteredEventDesc)]
	public event EventHandler<EventArgs> videoFullscreenEnteredEvent { add { videoFullscreenEnteredInvoker += value; } remove { videoFullscreenEnteredInvoker -= value; } }
	private EventHandler<EventArgs> videoFullscreenEnteredInvoker;

	[SuperTriggerEvent(name = videoFullscreenExitedEventName, description = videoFullscreenExitedEventDesc)]
	public event EventHandler<EventArgs> videoFullscreenExitedEvent { add { videoFullscreenExitedInvoker += value; } remove { videoFullscreenExitedInvoker -= value; } }
	private EventHandler<EventArgs> videoFullscreenExitedInvoker;

	[SuperTriggerEvent(name = videoEndedEventName, description = videoEndedEventDesc)]
	public event EventHandler<EventArgs> videoEndedEvent{ add{ videoEndedInvoker += value; } remove{ videoEndedInvoker -= value; } }
	private EventHandler<EventArgs> videoEndedInvoker;

	[SuperTriggerEvent(name = videoRegisteredCompleteEventName, description = videoRegisteredCompleteEventDesc)]
	public event EventHandler<EventArgs> videoRegisteredCompleteEvent{ add{ videoRegisteredCompleteInvoker += value; } remove{ videoRegisteredCompleteInvoker -= value; } }
	private EventHandler<EventArgs> videoRegisteredCompleteInvoker;

	[SuperTriggerEvent(name = rangeEnteredEventName, description = rangeEnteredEventDesc)]
	public event EventHandler<EventArgs> rangeEnteredEvent{ add{ rangeEnteredInvoker += value; } remove{ rangeEnteredInvoker -= value; } }
	private EventHandler<EventArgs> rangeEnteredInvoker;

	[SuperTriggerEvent(name = rangeExitedEventName, description = rangeExitedEventDesc)]
	public event EventHandler<EventArgs> rangeExitedEvent{ add{ rangeExitedInvoker += value; } remove{ rangeExitedInvoker -= value; } }
	private EventHandler<EventArgs> rangeExitedInvoker;

	/// <summary>
	/// FILE reads from storage through GetLoadPathFromStorage; STREAM uses videoPath directly.
	/// </summary>
	public enum VideoSource
	{
		FILE,
		STREAM
	}

	/// <summary>
	/// Only currentState and previousState hold these values; PlayVideo, PauseVideo and StopVideo
	/// are the only methods that change them.
	/// </summary>
	public enum VideoState
	{
		PLAYING,
		PAUSED,
		STOPPED
	}

	public enum ControlSkin
	{
		DARK,
		LIGHT,
		CUSTOM
	}

	/// <summary>
	/// INLINE renders through mediaPlayer; NATIVE hands playback to a fullscreen movie outside the
	/// scene unless running in the web player.
	/// </summary>
	public enum ExecutionMode {
		INLINE,
		NATIVE
	}

	/// <summary>
	/// cropType selects whether UpdatePlayer uses the centred crop UV window and whether sizes come
	/// from cropSize or videoSize.
	/// </summary>
	public enum CropType
	{
		NO,
		VIDEOFRAME,
		FRAMEANDTHUMBNAIL
	}

	/// <summary>
	/// STATIC uses a texture-based UI Mask. VIDEO_RIGHT and VIDEO_BOTTOM use a shader material and
	/// halve one axis through _maskFactor.
	/// </summary>
	public enum MaskMode
	{
		NO,
		STATIC,
		VIDEO_RIGHT,
		VIDEO_BOTTOM
	}

    /// <summary>
    /// The UI references below are dereferenced without null checks in UpdatePlayer, HideMeshes and
    /// the fade methods, so each must be assigned.
    /// </summary>
    public RawImage rawImage;
    public Mask rawImageMask;
    public RectTransform imageScalePanel;
    public CanvasGroup controlBar;
    public CanvasGroup messagePanel;
    public Text messageText;

    public Button stopButton;
    public Button playPauseButton;
    public Button fullscreenButton;
    public Button playPauseOverlayButton;
    public Button imageOverlayButton;
    public Text timeText;
    public Slider seekSlider;
    /// <summary>
    /// Seeking uses this mesh's raycast texture coordinate; Unity only reports a meaningful
    /// RaycastHit.textureCoord for MeshColliders.
    /// </summary>
    public MeshCollider seekMeshCollider;
    public Image seekSliderBackground;
    public Image seekSliderFill;
    public Image seekSliderHandle;

    public CanvasGroup overlayGroup;
    public Image overlayCircleImage;
    public Image spinnerImage;
    public Image noiseImage;

    public CanvasGroup fullscreenBar;
    public Button doneButton;
    public Button scaleNormalButton;
    public Button scaleFitButton;
    public Button scaleFillButton;

    public Sprite playSprite;
    public Sprite pauseSprite;
    public Sprite fullscreenEnterSprite;
    public Sprite fullscreenExitSprite;
    public Sprite playOverlaySprite;
    public Sprite pauseOverlaySprite;

    public Texture editorMaskRSample;
    public Texture editorMaskBSample;

	/// <summary>
	/// When renderObject is set, the media player renders onto it instead of rawImage, except in
	/// fullscreen, where EnterFullscreen targets rawImage.
	/// </summary>
	[SerializeField, Space, Header("Set this for rendering on another object (e.g., a sphere)")]
	private Renderer renderObject;

	private bool isPlaying {
		get { return currentState == VideoState.PLAYING; }
	}

	/// <summary>
	/// tweenTime is the duration in seconds of every fade, resize and rotate tween. The control bar
	/// auto-hides tweenTime + 2 seconds after being shown.
	/// </summary>
	private readonly float tweenTime = 0.3f;
    private readonly float totalLoadTimeout = 15f;

    /// <summary>
    /// The DARK and LIGHT skins use these colors, with themeColorAlpha as the bar alpha.
    /// </summary>
    private readonly Color themeColorLight = new Color(0.9f, 0.9f, 0.9f);
    private readonly Color themeColorDark = new Color(0.2f, 0.2f, 0.2f);
    private readonly Color themeColorBlue = new Color32(0x26, 0xAA, 0xE3, 0xFF);
    private readonly float themeColorAlpha = 0.5f;

    private readonly Color gizmoColor = new Color(0f, 0f, 0.5f, 0.5f);

	/// <summary>
	/// These cache the last orientations handled, so non-forced calls to
	/// UpdateFullscreenSizeAndOrientation can skip frames where nothing changed.
	/// </summary>
	private DeviceOrientation currentDeviceOrientation;
	private ScreenOrientation currentScreenOrientation;
	private bool isFullscreen;
	private bool isControlVisible;
	/// <summary>
	/// isReady means the player reported Ready. isLoading means a load is in flight. LoadVideo
	/// refuses to start while either is set.
	/// </summary>
	private bool isReady;
    private bool isLoading;
	/// <summary>
	/// PlayVideo sets playQueued when called before the video is ready. The Ready handler consumes
	/// it; StopVideo, OnDisable and UnloadVideo cancel it.
	/// </summary>
	private bool playQueued;
	/// <summary>
	/// An empty errorMessage means no error. A non-empty one shows the message panel and noise
	/// image and hides the overlay circle.
	/// </summary>
	private string errorMessage;
	/// <summary>
	/// Captured in Start so that StopVideo can undo the forced fullscreenBarVisible set after
	/// completion.
	/// </summary>
	private bool startFullscreenBarVisible;

	/// <summary>
	/// Both are captured in Start and restored by ExitFullscreen after fullscreen moved and
	/// re-layered the canvas.
	/// </summary>
	private int startCanvasLayer;
	private Vector3 startPosition;

	/// <summary>
	/// previousState lets PlayVideo tell a fresh start from a resume, so seek fields reset only
	/// when coming from STOPPED.
	/// </summary>
	private VideoState currentState = VideoState.STOPPED;
	private VideoState previousState = VideoState.STOPPED;

	/// <summary>
	/// Each access runs Shader.Find by name, so these return null if the named shader is not
	/// included in the build.
	/// </summary>
	private Shader shaderMask {
		get { return Shader.Find( "iMAX/Unlit/Pixel Chroma Mask" ); }
	}
	private Shader shaderUnlitTexture {
		get { return Shader.Find( "Unlit/Texture" ); }
	}
	private Shader shaderUnlitTransparent {
		get { return Shader.Find( "Unlit/Transparent" ); }
	}

	/// <summary>
	/// Both are created in Awake. They stay null in NATIVE mode outside the web player, because
	/// Awake returns before creating them.
	/// </summary>
	public PINetworkConnectivity networkConnectivity { get; private set; }
	public PIMediaPlayer mediaPlayer { get; private set; }

	/// <summary>
	/// This static slot is shared by every instance; it holds the last instance that started
	/// playing without keepInMemory.
	/// </summary>
	static private UIVideoComponent currentLoadedVideo = null;

    /// <summary>
    /// In NATIVE mode, nativePlayStartTime records Time.time at launch; OnApplicationPause later
    /// estimates playback from it.
    /// </summary>
    private float nativePlayStartTime;
	/// <summary>
	/// playTimeCount accumulates frame time only while PLAYING, survives pauses and seeks, and is
	/// reset only by StopVideo.
	/// </summary>
	private float playTimeCount;
	/// <summary>
	/// completedYet is set when the completion threshold first fires and is never cleared in this
	/// class. The registered-complete event therefore fires at most once per instance.
	/// </summary>
	private bool completedYet;
	/// <summary>
	/// runFirstFrame is set at the end of Start so the first Update runs UpdatePlayer once more
	/// after the whole scene has started.
	/// </summary>
	private bool runFirstFrame;

	/// <summary>
	/// blackTexture is a 1x1 black texture. UpdatePlayer swaps it in for the thumbnail during
	/// playback on iPhone or with video masks.
	/// </summary>
	private Texture2D blackTexture;
    private Material maskMaterial;

    private Material _normalMaterial;
    /// <summary>
    /// The getter lazily builds one Unlit/Texture material per instance. UpdatePlayer assigns it to
    /// renderObject whenever no video mask material applies.
    /// </summary>
    private Material normalMaterial
    {
        get
        {
            if (_normalMaterial == null)
            {
                _normalMaterial = new Material(shaderUnlitTexture);
                _normalMaterial.name = "VideoNormalMaterial";
            }
            return _normalMaterial;
        }
    }

    private Texture2D _clearTexture;
    /// <summary>
    /// The getter lazily builds a 1x1 fully transparent texture, shown when the thumbnail is
    /// hidden.
    /// </summary>
    private Texture2D clearTexture
    {
        get
        {
            if (_clearTexture == null)
            {
                _clearTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
                _clearTexture.SetPixel(0, 0, Color.clear);
                _clearTexture.Apply();
            }
            return _clearTexture;
        }
    }

	/// <summary>
	/// lastSeekTime limits touch seeks to one every 0.2 seconds, so a drag does not flood the
	/// player with SeekTo calls.
	/// </summary>
	private float lastSeekTime;
	/// <summary>
	/// A ray is cast from the touch point through the layer's camera against the seek mesh, and the
	/// hit's horizontal texture coordinate is taken as the fraction of the video. For example, a
	/// 120 s video touched at u = 0.25 calls SeekTo(30000). Each accepted seek also restarts the
	/// delayed control bar fade-out.
	/// </summary>
	public void OnSeekTouch(object sender, MetaGestureEventArgs args)
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		if (seekIfPossible && isPlaying && Time.time - lastSeekTime >= 0.2f)
		{
			Ray r = args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position);
			RaycastHit hitInfo;
			if (seekMeshCollider.Raycast(r, out hitInfo, float.MaxValue)) {
				mediaPlayer.SeekTo(Mathf.FloorToInt(videoDuration * 1000f * hitInfo.textureCoord.x));

				if (IsInvoking("FadeOutControlBar"))
				{
					CancelInvoke("FadeOutControlBar");
				}
				Invoke("FadeOutControlBar", tweenTime + 2f);
				lastSeekTime = Time.time;
			}
		}
	}

	/// <summary>
	/// Awake resolves the storage mode for device builds, then creates the media player and
	/// subscribes to its Ready, Stop and Error events. It also builds blackTexture and attaches a
	/// MetaGesture to the seek collider. All of this is skipped in NATIVE mode outside the web
	/// player.
	/// </summary>
	private void Awake()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		#region Storage Mode
		if (!Application.isEditor)
		{
			if (videoSource == VideoSource.STREAM)
			{
				storageMode = VideoInlineComponent.StorageMode.Streaming;
            }
            else if (videoSource == VideoSource.FILE
                && storageMode == VideoInlineComponent.StorageMode.Streaming)
            {
                // For a FILE source marked Streaming, the current package's build mode decides
                // between BuiltIn and Download. Any other build mode, or a missing package, only
                // logs an error and leaves Streaming in place.
                if(AppController.CurrentPackage != null)
                {
                    if(AppController.CurrentPackage.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.BuiltIn)
                    {
                        storageMode = VideoInlineComponent.StorageMode.BuiltIn;
                    }
                    else if(AppController.CurrentPackage.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.Download)
                    {
                        storageMode = VideoInlineComponent.StorageMode.Download;

                    }
                    else
                    {
                        UnifyDebugger.LogError("Could not define the storage mode for video.");
                    }
                }
                else
                {
                    UnifyDebugger.LogError("AppController.CurrentPackage is null.");
                }
                
            }
		}
		#endregion

		// LoadVideo uses networkConnectivity to check the connection before streaming.
		networkConnectivity = PlatformManagerFactory.GetNetworkConnectivity ();
		mediaPlayer = PlatformManagerFactory.AddMediaPlayer (gameObject);
		mediaPlayer.ReadyEvent += OnMediaPlayerReadyEvent;
		mediaPlayer.StopEvent += OnMediaPlayerStopEvent;
		mediaPlayer.ErrorEvent += OnMediaPlayerErrorEvent;

		blackTexture = new Texture2D (1, 1, TextureFormat.RGB24, false, false);
		blackTexture.SetPixel (0, 0, Color.black);
		blackTexture.Apply ();

		// Both TouchPointBegan and TouchPointMoved route to OnSeekTouch, so pressing and dragging
		// on the bar both scrub.
		MetaGesture gesture = seekMeshCollider.gameObject.AddComponent<MetaGesture>();
		gesture.TouchPointBegan += OnSeekTouch;
		gesture.TouchPointMoved += OnSeekTouch;
	}

	/// <summary>
	/// The Ready handler marks the player ready, converts the duration from milliseconds to
	/// seconds, clears any error and raises the loaded events. isReady must be true before the
	/// queued PlayVideo call, or PlayVideo would queue and load again.
	/// </summary>
	private void OnMediaPlayerReadyEvent(object sender, EventArgs e)
	{ 
		UnifyDebugger.Log("mediaPlayer.ReadyEvent");
		isReady = true;
		isLoading = false;
		videoDuration = (mediaPlayer.GetDuration() / 1000f);
		errorMessage = string.Empty;
		UpdatePlayer();

        RaiseEvent(evVideoLoaded);
        RaiseEvent(videoLoadedInvoker);

        if (playQueued) {
			playQueued = false;
			PlayVideo();
		}
	}

	/// <summary>
	/// The player's Stop callback is treated as the end of the video. It reports 100%, sends the
	/// COMPLETED access event and raises the ended events, then StopVideo resets playback and
	/// raises the stopped events afterwards.
	/// </summary>
	private void OnMediaPlayerStopEvent(object sender, EventArgs e)
	{
		UnifyDebugger.Log("mediaPlayer.StopEvent");
		playPercentage = 1f;

		TriggerAccessEvent( (int)ComponentAcessDescription.COMPLETED );

        RaiseEvent(evVideoEnded);
        RaiseEvent(videoEndedInvoker);

        StopVideo();
	}
	
	/// <summary>
	/// Parsing is deferred to a coroutine; the handler itself only logs the error type.
	/// </summary>
	private void OnMediaPlayerErrorEvent(object sender, MediaPlayerErrorArgs args)
	{
		UnifyDebugger.Log("mediaPlayer.ErrorEvent: " + args.errType);
		StartCoroutine(DelayedErrorParserCoroutine(args));
	}

	/// <summary>
	/// After a random 0.25–0.75 s wait, the coroutine stops playback (which also cancels a pending
	/// queued play), clears isLoading, and maps the error type to a localized message. Unknown
	/// types get the generic text. UpdatePlayer then shows the panel.
	/// </summary>
	private IEnumerator DelayedErrorParserCoroutine(MediaPlayerErrorArgs args){
		yield return new WaitForSeconds(UnityEngine.Random.Range(.25f, .75f));
        StopVideo();
        isLoading = false;

        switch ( args.errType ) {
		case PIMediaPlayer.ErrorType.NOT_FOUND:
			errorMessage = errorMessageFileNotFound;
			break;
		case PIMediaPlayer.ErrorType.NO_INTERNET_CONNECTION:
			errorMessage = errorMessageNoInternetConnection;
			break;
		case PIMediaPlayer.ErrorType.TIMEOUT:
			errorMessage = errorMessageTimeout;
			break;
		case PIMediaPlayer.ErrorType.UNSUPPORTED:
			errorMessage = errorMessageUnsupported;
			break;
		default:
			errorMessage = errorMessageGeneric;
			break;
		}

		UpdatePlayer ();
	}

	/// <summary>
	/// Start first makes sure an EventSystem exists, even in NATIVE mode, so the UI buttons receive
	/// input. It then binds the render target, applies loop, and records the canvas order, position
	/// and bar visibility that ExitFullscreen and StopVideo restore. Finally it hides the control
	/// bar, optionally loads the video, builds the mask material and stretches rawImage over its
	/// parent.
	/// </summary>
	private void Start()
	{
		if(GameObject.FindObjectOfType<EventSystem>() == null)
		{
			GameObject obj = new GameObject("EventSystem", typeof(EventSystem));
			obj.AddComponent<StandaloneInputModule>();
			obj.AddComponent<TouchInputModule>();
		}

		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		mediaPlayer.SetTargetMaterial (renderObject == null ? rawImage.gameObject : renderObject.gameObject);
		mediaPlayer.SetLoop (loop);

		startCanvasLayer = GetComponent<Canvas>().sortingOrder;
		startPosition = transform.localPosition;
		startFullscreenBarVisible = fullscreenBarVisible;

		controlBar.interactable = false;
		controlBar.alpha = 0f;

		if (loadOnStart) {
            LoadVideo();
        }

		// maskMaterial is created here only; later maskMode changes do not rebuild it. For STATIC
		// and NO it stays null, and UpdatePlayer uses no material for those modes.
		switch (maskMode) {
		case MaskMode.VIDEO_RIGHT:
			maskMaterial = new Material (shaderMask);
			maskMaterial.SetInt ("_MaskMode", 1);
			maskMaterial.name = "VideoMaskMaterial_Right";
			break;
		case MaskMode.VIDEO_BOTTOM:
			maskMaterial = new Material (shaderMask);
			// The bottom mask passes a different _MaskMode value on iPhone than elsewhere;
			// UpdatePlayer also flips the playback UV rect vertically on that platform.
			maskMaterial.SetInt ("_MaskMode", Application.platform == RuntimePlatform.IPhonePlayer ? 3 : 2);
			maskMaterial.name = "VideoMaskMaterial_Bottom";
			break;
		default:
			maskMaterial = null;
			break;
		}

		// Anchors 0..1 with a zero sizeDelta make rawImage fill its parent, so resizing the parent
		// resizes the picture.
		rawImage.rectTransform.anchorMin = Vector2.zero;
		rawImage.rectTransform.anchorMax = Vector2.one;
		rawImage.rectTransform.sizeDelta = Vector2.zero;

		runFirstFrame = true;
	}

	/// <summary>
	/// Update runs the deferred first refresh, handles Escape and orientation polling in
	/// fullscreen, and, only while PLAYING, updates timing, the label, the slider, ranges,
	/// completion and the seek collider.
	/// </summary>
	private void Update()
	{
		if (runFirstFrame) {
			UpdatePlayer();
			runFirstFrame = false;
		}

		if (isFullscreen) {
			if( Input.GetKey( KeyCode.Escape ) ) {
				ExitFullscreen();
			}
			if (!Application.isEditor) {
				// This is a non-forced call, so it recomputes only when the device or screen
				// orientation actually changed since the last run.
				UpdateFullscreenSizeAndOrientation(false, true);
			}
		}

		if (currentState == VideoState.PLAYING) {
			// playTime is playing time, not position: 10 s of play followed by a seek back to 0
			// leaves playTime at 10 and seekTime at 0. The completion check uses playPercentage,
			// so seeking forward does not reach the threshold sooner.
			playTimeCount += Time.deltaTime;
			playTime = playTimeCount;
			playPercentage = playTime / videoDuration;

			seekTime = (float)mediaPlayer.GetSeekPosition () / 1000f;
			seekPercentage = seekTime / videoDuration;

			// The label switches to hh:mm:ss only when the total reaches an hour. For example,
			// seek 75 s of 200 s gives " 01:15 / 03:20 ", while seek 3725 s of 7200 s gives "
			// 01:02:05 / 02:00:00 ".
			TimeSpan seekTimeSpan = TimeSpan.FromSeconds (seekTime);
			TimeSpan totalTimeSpan = TimeSpan.FromSeconds (videoDuration);
			int seekHours = Mathf.FloorToInt ((float)seekTimeSpan.TotalHours);
			int totalHours = Mathf.FloorToInt ((float)totalTimeSpan.TotalHours);
			if (totalHours > 0) {
				timeText.text = String.Format ( " {0:00}:{1:00}:{2:00} / {3:00}:{4:00}:{5:00} ", seekHours, seekTimeSpan.Minutes, seekTimeSpan.Seconds, totalHours, totalTimeSpan.Minutes, totalTimeSpan.Seconds );
			} else {
				timeText.text = String.Format ( " {0:00}:{1:00} / {2:00}:{3:00} ", seekTimeSpan.Minutes, seekTimeSpan.Seconds, totalTimeSpan.Minutes, totalTimeSpan.Seconds );
			}
			seekSlider.normalizedValue = seekPercentage;

			// Range events are edge-triggered through rangesCheck. Entering raises the per-range
			// name and then the shared delegate; leaving does the same for exit. Overlapping
			// ranges can all be inside at once, and activeRange ends up as the last index that
			// changed this frame.
			for (int i = 0; i < ranges.Length; i++) {
				if (mediaPlayer.GetSeekPosition () >= ranges [i].x * 1000f && mediaPlayer.GetSeekPosition () <= ranges [i].y * 1000f) {
					if (!rangesCheck [i]) {
						rangesCheck [i] = true;
						activeRange = i;
						RaiseEvent (GetRangeEnterEventName(i));
						RaiseEvent (rangeEnteredInvoker);
					}
				} else {
					if (rangesCheck [i]) {
						rangesCheck [i] = false;
						activeRange = i;
						RaiseEvent (GetRangeExitEventName(i));
						RaiseEvent (rangeExitedInvoker);
					}
				}
			}

			// Mathf.Approximately also accepts values within float rounding of the threshold. For
			// example, with a 100 s duration and a threshold of 0.9, the threshold fires after 90
			// s of counted play.
			if (playPercentage > completeVideoPercentage || Mathf.Approximately(playPercentage, completeVideoPercentage)) {
				if (!completedYet) {
					TriggerAccessEvent ((int)ComponentAcessDescription.COMPLETED);
					completedYet = true;

                    RaiseEvent(evVideoRegisteredComplete);
                    RaiseEvent(videoRegisteredCompleteInvoker);
                }

				// After completion, the fullscreen bar is forced visible once and the control bar
				// is shown with the usual auto fade-out.
				if (!fullscreenBarVisible) {
					fullscreenBarVisible = true;
					FadeInControlBar( true );
				}
			}

			// The seek collider is stretched to the slider's width with a fixed height of 40 and
			// is active only while the control bar is interactable.
			Vector2 sliderSize = seekSlider.GetComponent<RectTransform>().sizeDelta;
			seekMeshCollider.transform.localScale = new Vector3(sliderSize.x, 40f, 1f);
			seekMeshCollider.gameObject.SetActive( controlBar.interactable );
		}
	}

	/// <summary>
	/// On disable, a pending queued play is dropped and playback is paused, so the video resumes
	/// from the same spot when the user plays again.
	/// </summary>
	private void OnDisable()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		if (playQueued) {
			playQueued = false;
		}
		if (isPlaying) {
			PauseVideo();
		}
		UpdatePlayer();
	}

	/// <summary>
	/// On enable, the component only refreshes the UI; it does not resume playback.
	/// </summary>
	private void OnEnable()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		UpdatePlayer();
	}

	/// <summary>
	/// INLINE mode reuses the disable and enable paths. NATIVE mode, on resume, refreshes app
	/// orientation and estimates progress as wall time since launch. For example, started at 10 s
	/// and resumed at 70 s with a 120 s duration, playTime is 60 and playPercentage 0.5.
	/// </summary>
	private void OnApplicationPause(bool applicationPaused)
	{
		if (executionMode == ExecutionMode.INLINE) {
			if (applicationPaused) {
				OnDisable();
			} else {
				OnEnable();
			}
		} else {
            if (!applicationPaused) {
                if (AppController.instance != null) {
                    AppController.instance.RefreshOrientation();
                }
				playTime = Time.time - nativePlayStartTime;
				playPercentage = playTime / videoDuration;
				seekTime = playTime;
				seekPercentage = playPercentage;
			}
		}
	}

	/// <summary>
	/// The video is unloaded before unsubscribing. The null check covers NATIVE mode, where Awake
	/// never created mediaPlayer.
	/// </summary>
	private void OnDestroy()
	{
        UnloadVideo();
        if (mediaPlayer != null) {
            mediaPlayer.ReadyEvent -= OnMediaPlayerReadyEvent;
            mediaPlayer.StopEvent -= OnMediaPlayerStopEvent;
            mediaPlayer.ErrorEvent -= OnMediaPlayerErrorEvent;
        }
    }

	/// <summary>
	/// A tap while playing with the controls hidden only reveals them; any other tap toggles play
	/// and pause.
	/// </summary>
	public void OnImageTouch()
	{
		if (isControlVisible || currentState != VideoState.PLAYING) {
            TogglePlayPause();
		} else {
			FadeInControlBar();
		}
	}

	/// <summary>
	/// On desktop only, the controls appear on hover and stay until the pointer leaves.
	/// </summary>
	public void OnMouseEnter()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) return;
		FadeInControlBar( false );
	}

	/// <summary>
	/// Leaving the component restarts the fade-out timer, so the bar hides tweenTime + 2 seconds
	/// later.
	/// </summary>
	public void OnMouseExit()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) return;
		if( IsInvoking( "FadeOutControlBar" ) ) {
			CancelInvoke( "FadeOutControlBar" );
		}
		Invoke( "FadeOutControlBar", tweenTime + 2f );
	}

	#region Actions

	/// <summary>
	/// In NATIVE mode, the editor only warns, the web player enters fullscreen and continues below,
	/// and devices unlock all autorotation and launch the fullscreen movie. The inline path queues
	/// and loads when not ready, returns when already playing, then applies the
	/// single-loaded-instance rule. It sets the file path, plays, and raises the started events.
	/// </summary>
	[SuperTriggerAction(name = playVideoActionName, description = playVideoActionDesc)]
	public void PlayVideo()
	{
		if (executionMode == ExecutionMode.NATIVE) {
			if (Application.isEditor) {
				UnifyDebugger.LogWarning("Cannot play fullscreen movie on Editor");
				return;
			} else if (Application.isWebPlayer) {
				EnterFullscreen ();
			} else {
				nativePlayStartTime = Time.time;
                
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.orientation = ScreenOrientation.AutoRotation;

				string videoPathWithFileProtocol = GetLoadPathFromStorage();
                IDEFileUtil.PlayFullScreenMovie(videoPathWithFileProtocol, handheldControlMode, handheldScalingMode);
                return;
			}
		}

		// Before Ready, the play request is remembered and a load is started once;
		// OnMediaPlayerReadyEvent calls PlayVideo again when loading finishes.
		if (!isReady) {
			playQueued = true;
			if (!isLoading) {
				LoadVideo ();
			}
			UpdatePlayer ();
			return;
		}

		if (currentState == VideoState.PLAYING) {
			return;
		}

		if (!keepInMemory) {
			// The other instance is unloaded only if it also does not keep itself in memory.
			// Instances with keepInMemory never occupy or evict the shared slot.
			if (currentLoadedVideo != null && currentLoadedVideo != this && !currentLoadedVideo.keepInMemory) {
				currentLoadedVideo.UnloadVideo ();
			}
			currentLoadedVideo = this;
		}

		previousState = currentState;
		currentState = VideoState.PLAYING;

        // Seek fields reset only on a fresh start, so a resume from PAUSED keeps the last reported
        // position.
        if (previousState == VideoState.STOPPED) {
            seekTime = 0f;
            seekPercentage = 0f;
        }
        // The path is set again on every play because StopVideo and UnloadVideo clear it.
        mediaPlayer.SetFilePath(GetLoadPathFromStorage());
		mediaPlayer.Play ();
        errorMessage = string.Empty;

        UpdatePlayer();
		FadeInControlBar();
		// The INCOMPLETE access event is sent on every start or resume; COMPLETED comes later from
		// Update or the Stop callback.
		TriggerAccessEvent( (int)ComponentAcessDescription.INCOMPLETE );

        RaiseEvent(evVideoStarted);
        RaiseEvent(videoStartedInvoker);
    }

	/// <summary>
	/// PauseVideo only acts from PLAYING. It keeps the control bar shown, with the usual auto
	/// fade-out, and raises the paused events.
	/// </summary>
	[SuperTriggerAction(name = pauseVideoActionName, description = pauseVideoActionDesc)]
	public void PauseVideo()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (currentState != VideoState.PLAYING) {
			return;
		}

		previousState = currentState;
		currentState = VideoState.PAUSED;
		mediaPlayer.Pause ();
		
		FadeInControlBar();

        RaiseEvent(evVideoPaused);
        RaiseEvent(videoPausedInvoker);
    }

	/// <summary>
	/// StopVideo resets playback to the start and restores fullscreenBarVisible, then raises the
	/// stopped events and exit events for every range still marked inside. When called while a
	/// queued play is still loading, it only cancels the queue.
	/// </summary>
	[SuperTriggerAction(name = stopVideoActionName, description = stopVideoActionDesc)]
	public void StopVideo()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (!isReady && playQueued) {
			playQueued = false;
			UpdatePlayer();
			return;
		}

		if (currentState == VideoState.STOPPED) {
			return;
		}

		previousState = currentState;
		currentState = VideoState.STOPPED;
        // The path is cleared before stopping, so the next PlayVideo must set it again.
        mediaPlayer.SetFilePath(string.Empty);
        mediaPlayer.Stop ();
		mediaPlayer.SeekTo (0);
		playTimeCount = 0f;
		seekSlider.normalizedValue = 0f;

		fullscreenBarVisible = startFullscreenBarVisible;
		UpdatePlayer();
		FadeInControlBar();

        RaiseEvent(evVideoStopped);
        RaiseEvent(videoStoppedInvoker);

		// ExitFullscreen calls StopVideo again in this mode; that call returns at the STOPPED
		// check because the state has already changed.
		if (executionMode == ExecutionMode.NATIVE && Application.isWebPlayer) {
			ExitFullscreen();
		}

		for (int i = 0; i < ranges.Length; i++) {
			if (rangesCheck [i]) {
				rangesCheck [i] = false;
				activeRange = i;
				RaiseEvent (GetRangeExitEventName(i));
				RaiseEvent (rangeExitedInvoker);
            }
		}
    }

    /// <summary>
    /// TogglePlayPause calls PlayVideo from both PAUSED and STOPPED, so it resumes or starts fresh
    /// depending on the state.
    /// </summary>
    [SuperTriggerAction(name = togglePlayPauseActionName, description = togglePlayPauseActionDesc)]
	public void TogglePlayPause()
	{
		if (currentState == VideoState.PLAYING) {
			PauseVideo();
		} else {
			PlayVideo();
		}
	}

	/// <summary>
	/// EnterFullscreen does nothing when already fullscreen or hidden in the hierarchy. It pins the
	/// screen to its current orientation, forces rendering onto rawImage, lifts the canvas above
	/// others, and lays out to the camera with animation.
	/// </summary>
	[SuperTriggerAction(name = enterFullscreenActionName, description = enterFullscreenActionDesc)]
	public void EnterFullscreen()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (isFullscreen || !visibleInHierarchy) {
			return;
		}
		
		isFullscreen = true;
		AppController.lockLocationUp = true;
        // Only the autorotation flag matching the current orientation stays true, which freezes
        // rotation while UpdateFullscreenSizeAndOrientation rotates the content instead.
        AppController.ForceDeviceOrientation(Screen.orientation);
		Screen.autorotateToPortrait = (Screen.orientation == ScreenOrientation.Portrait);
		Screen.autorotateToPortraitUpsideDown = (Screen.orientation == ScreenOrientation.PortraitUpsideDown);
		Screen.autorotateToLandscapeLeft = (Screen.orientation == ScreenOrientation.LandscapeLeft);
		Screen.autorotateToLandscapeRight = (Screen.orientation == ScreenOrientation.LandscapeRight);
		mediaPlayer.SetTargetMaterial( rawImage.gameObject );

		// Higher canvas sorting orders draw above lower ones; ExitFullscreen restores
		// startCanvasLayer.
		GetComponent<Canvas>().sortingOrder = 32667;

		UpdateFullscreenSizeAndOrientation( true, true );
		UpdatePlayer();

		RaiseEvent( evVideoFullscreenEntered );
		RaiseEvent( videoFullscreenEnteredInvoker );
	}

	/// <summary>
	/// ExitFullscreen releases the orientation lock, returns rendering to renderObject if one is
	/// set, and restores the canvas order, position and rotation. It resizes every layer to the
	/// normal size with the same formula as UpdateNormalSize.
	/// </summary>
	[SuperTriggerAction(name = exitFullscreenActionName, description = exitFullscreenActionDesc)]
	public void ExitFullscreen()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		if (!isFullscreen) {
			return;
		}

		isFullscreen = false;

		AppController.lockLocationUp = false;
		if(AppController.instance != null)
			AppController.instance.RefreshOrientation();
		mediaPlayer.SetTargetMaterial ((renderObject == null) ? rawImage.gameObject : renderObject.gameObject);

		RectTransform rt = GetComponent<RectTransform>();

		GetComponent<Canvas>().sortingOrder = startCanvasLayer;
		imageScalePanel.localEulerAngles = new Vector3(0, 0, rt.localEulerAngles.z);
		rt.localPosition = startPosition;
		rt.localEulerAngles = Vector3.zero;
		// UpdateNormalSize would have returned early while fullscreen, so the normal size is
		// applied here directly once isFullscreen is false.
		rt.sizeDelta = ((cropType == CropType.NO) ? videoSize : cropSize) * viewSize;
		imageScalePanel.localPosition = Vector3.zero;
		imageScalePanel.localEulerAngles = Vector3.zero;
		imageScalePanel.sizeDelta = rt.sizeDelta;
		rawImageMask.rectTransform.sizeDelta = imageScalePanel.sizeDelta;

		// Resetting the cached device orientation makes the next non-forced orientation check
		// treat the device as changed.
		currentDeviceOrientation = DeviceOrientation.Unknown;

		UpdatePlayer();

		RaiseEvent( evVideoFullscreenExited );
		RaiseEvent( videoFullscreenExitedInvoker );
		if (executionMode == ExecutionMode.NATIVE && Application.isWebPlayer) {
			StopVideo();
		}
	}

	[SuperTriggerAction(name = toggleFullscreenActionName, description = toggleFullscreenActionDesc)]
	public void ToggleFullscreen()
	{
		if (isFullscreen) {
			ExitFullscreen();
		} else {
			EnterFullscreen();
		}
	}

	/// <summary>
	/// The position is clamped to 0..videoDuration seconds and rounded to milliseconds. For
	/// example, 12.3456 becomes 12346, and -5 becomes 0.
	/// </summary>
	[SuperTriggerAction(name = seekVideoActionName, description = seekVideoActionDesc)]
	public void SeekVideo( [SuperTriggerActionArgument(name = seekVideoActionArg0)] float seconds )
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;
		int ms = Mathf.RoundToInt( (Mathf.Clamp( seconds, 0f, videoDuration )) * 1000f );
		mediaPlayer.SeekTo( ms );
	}
	
	/// <summary>
	/// UnloadVideo stops playback, leaves fullscreen and releases the player, then clears the
	/// ready, loading and queued flags so the next play or load starts a new load.
	/// </summary>
	[SuperTriggerAction(name = unloadVideoActionName, description = unloadVideoActionDesc)]
	public void UnloadVideo()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		StopVideo();
		ExitFullscreen ();
		mediaPlayer.UnLoad ();
        mediaPlayer.SetFilePath(string.Empty);
        isReady = false;
        isLoading = false;
        playQueued = false;
		UpdatePlayer ();

        RaiseEvent(evVideoUnloaded);
        RaiseEvent(videoUnloadedInvoker);
    }

	/// <summary>
	/// LoadVideo starts at most one load at a time. A stream with no connection goes through the
	/// same delayed error path as a player error, instead of calling Load. Success arrives later
	/// through OnMediaPlayerReadyEvent.
	/// </summary>
	[SuperTriggerAction(name = loadVideoActionName, description = loadVideoActionDesc)]
	public void LoadVideo()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		if (isLoading || isReady) {
			return;
		}
		
		isLoading = true;
		errorMessage = string.Empty;

		if (videoSource == VideoSource.STREAM) {
			// The connectivity check uses the platform networkConnectivity when an AppController
			// instance exists, and Unity's internetReachability otherwise.
			if ((AppController.instance != null && !networkConnectivity.IsConnected ()) || (AppController.instance == null && Application.internetReachability == NetworkReachability.NotReachable)) {
				OnMediaPlayerErrorEvent(this, new MediaPlayerErrorArgs(PIMediaPlayer.ErrorType.NO_INTERNET_CONNECTION));
				return;
			}
		}

        mediaPlayer.Load ( GetLoadPathFromStorage() );
        UpdatePlayer();
	}

    /// <summary>
    /// SetScale stores the scaling mode and, if fullscreen, re-lays out with animation; the layout
    /// call returns early when not fullscreen. It then refreshes button alphas and shows the
    /// controls.
    /// </summary>
    public void SetScale(int scalingMode) {
        handheldScalingMode = scalingMode;

        UpdateFullscreenSizeAndOrientation(true, true);
        UpdatePlayer();
        FadeInControlBar();
    }

    /// <summary>
    /// ChangeSeekEnabled takes an argument, so it is not in actionsList; the setter refreshes the
    /// collider state.
    /// </summary>
    [SuperTriggerAction(name = changeSeekEnabledActionName, description = changeSeekEnabledActionDesc)]
    public void ChangeSeekEnabled(bool isEnabled) {
        seekIfPossible = isEnabled;
    }

    [SuperTriggerAction(name = changeControlBarVisibleActionName, description = changeControlBarVisibleActionDesc)]
    public void ChangeControlBarVisible(bool isVisible) {
        controlBarVisible = isVisible;
    }
	#endregion

	#region Sizes & Backgrounds

	/// <summary>
	/// UpdatePlayer rebuilds every visual from the current fields and state: UV windows and
	/// textures, material choice, the time label, the error text, masks, button visibility, the
	/// skin colors, and finally the collider and visibility passes. Because almost every setter
	/// calls it, its work must stay cheap and free of side effects on playback.
	/// </summary>
	private void UpdatePlayer()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		#region Sizes

		Vector2 uvSize = Vector2.one;
		Vector2 uvOffset = Vector2.zero;
		// The crop window is centred. For example, video 400x300 with crop 200x300 gives size
		// (0.5, 1) and offset (0.25, 0), which shows the middle half horizontally. videoSize here
		// already includes the mask factor.
		uvSize.x = cropSize.x / videoSize.x;
		uvSize.y = cropSize.y / videoSize.y;
		uvOffset.x = (1f - uvSize.x) / 2;
		uvOffset.y = (1f - uvSize.y) / 2;

		#endregion

		#region Rects and Textures
		Rect uvRectNormal = new Rect (Vector2.zero, Vector2.one);
		Rect uvRectScaled = new Rect (uvOffset, uvSize);
		// When stopped, no material is used and the thumbnail (or the clear texture) is shown. The
		// full UV rect is used unless FRAMEANDTHUMBNAIL crops it too, and a renderObject gets the
		// same texture and UVs through normalMaterial.
		if (currentState == VideoState.STOPPED) {
			if (cropType == CropType.FRAMEANDTHUMBNAIL) {
				uvRectNormal = uvRectScaled;
			}
			rawImage.material = null;
			rawImage.texture = !showThumbnail ? clearTexture : thumbnail;
			rawImage.uvRect = uvRectNormal;
            if (renderObject != null) {
                renderObject.sharedMaterial = normalMaterial;
				if (renderObject.sharedMaterial != null) {
	                renderObject.sharedMaterial.mainTexture = !showThumbnail ? clearTexture : thumbnail;
					renderObject.sharedMaterial.mainTextureScale = uvRectNormal.size;
					renderObject.sharedMaterial.mainTextureOffset = uvRectNormal.position;
				}
                if (maskMaterial != null)
                {
                    maskMaterial.mainTexture = !showThumbnail ? clearTexture : thumbnail;
                }
            }
		} else {
			// While playing or paused, any crop type other than NO applies the crop window to the
			// video.
			if (cropType != CropType.NO) {
				uvRectNormal = uvRectScaled;
			}

			// On iPhone the rect is flipped vertically. For example, (0.25, 0, 0.5, 1) becomes
			// (0.25, 1, 0.5, -1).
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				uvRectNormal = new Rect( uvRectNormal.x, 1f - uvRectNormal.y, uvRectNormal.width, -uvRectNormal.height );
			}

			rawImage.uvRect = uvRectNormal;
			// Only the two video mask modes use the shader material; STATIC and NO render plainly.
			if (maskMode == MaskMode.VIDEO_BOTTOM || maskMode == MaskMode.VIDEO_RIGHT) {
				rawImage.material = maskMaterial;
			} else {
				rawImage.material = null;
			}
			if (renderObject != null) {
				if (maskMode == MaskMode.VIDEO_BOTTOM || maskMode == MaskMode.VIDEO_RIGHT) {
					renderObject.sharedMaterial = maskMaterial;
				} else {
					renderObject.sharedMaterial = normalMaterial;	
				}
				if (renderObject.sharedMaterial != null) {
					renderObject.sharedMaterial.mainTextureScale = uvRectNormal.size;
					renderObject.sharedMaterial.mainTextureOffset = uvRectNormal.position;
				}
			}

			// If the texture on screen is still the thumbnail, the 1x1 black texture replaces it.
			// This keeps the thumbnail from being drawn with the playback UVs and mask material.
			if (Application.platform == RuntimePlatform.IPhonePlayer || _maskMode == MaskMode.VIDEO_RIGHT || _maskMode == MaskMode.VIDEO_BOTTOM ) {
				Texture tex = (renderObject == null) ? rawImage.texture : renderObject.sharedMaterial.mainTexture;
				if (showThumbnail && tex == thumbnail) {
					rawImage.texture = blackTexture;
					
					if (renderObject != null && renderObject.sharedMaterial != null) {
						renderObject.sharedMaterial.mainTexture = rawImage.texture;
					}
				}
			}
		}

		#endregion

		// The overlay group is forced opaque while not stopped; OnControlBarFadeUpdate later fades
		// it together with the bar.
		if (currentState != VideoState.STOPPED) {
			overlayGroup.alpha = 1f;
		}

		#region Time Strings

		// When stopped, the label shows zero against the total, in the same format rule Update
		// uses.
		if (currentState == VideoState.STOPPED) {
			TimeSpan seekTimeSpan = TimeSpan.FromSeconds (0f);
			TimeSpan totalTimeSpan = TimeSpan.FromSeconds (videoDuration);
			int seekHours = Mathf.FloorToInt ((float)seekTimeSpan.TotalHours);
			int totalHours = Mathf.FloorToInt ((float)totalTimeSpan.TotalHours);

			if (totalHours > 0) {
				timeText.text = String.Format ( " {0:00}:{1:00}:{2:00} / {3:00}:{4:00}:{5:00} ", seekHours, seekTimeSpan.Minutes, seekTimeSpan.Seconds, totalHours, totalTimeSpan.Minutes, totalTimeSpan.Seconds );
			} else {
				timeText.text = String.Format ( " {0:00}:{1:00} / {2:00}:{3:00} ", seekTimeSpan.Minutes, seekTimeSpan.Seconds, totalTimeSpan.Minutes, totalTimeSpan.Seconds );
			}
		}

		#endregion

		messageText.text = errorMessage;

		#region Other UI Settings

		// The STATIC mask uses a Unity Mask with its graphic hidden, so only its shape clips the
		// picture. The mask is disabled in fullscreen.
		rawImageMask.GetComponent<RawImage>().texture = maskTexture;
		rawImageMask.enabled = (maskMode == MaskMode.STATIC) && !isFullscreen;
		rawImageMask.showMaskGraphic = false;

		// NATIVE mode ignores the show flags and displays every bar element.
		stopButton.gameObject.SetActive(showBarStop || executionMode == ExecutionMode.NATIVE);
		playPauseButton.gameObject.SetActive(showBarPlay || executionMode == ExecutionMode.NATIVE);
		fullscreenButton.gameObject.SetActive(showBarFullscreen || isFullscreen || executionMode == ExecutionMode.NATIVE);
		timeText.gameObject.SetActive( showBarTime || executionMode == ExecutionMode.NATIVE );
		// The button sprites follow the current state, so this must run after every state change.
		playPauseButton.image.sprite = isPlaying ? pauseSprite : playSprite;
		fullscreenButton.image.sprite = isFullscreen ? fullscreenExitSprite : fullscreenEnterSprite;
		playPauseOverlayButton.image.sprite = isPlaying ? pauseOverlaySprite : playOverlaySprite;

		#endregion

		#region Control bar and Fullscreen bar Skins

		Color barColor;
        Color iconColor;
        Color highlightColor;

        // DARK and LIGHT swap the two theme greys between bar and icons, with a half-transparent
        // bar, opaque icons and a blue highlight. CUSTOM takes the three user colors, alpha
        // included.
        switch (controlSkin)
        {
            case ControlSkin.DARK:
                barColor = themeColorDark;
                barColor.a = themeColorAlpha;
                iconColor = themeColorLight;
                iconColor.a = 1f;
                highlightColor = themeColorBlue;
                highlightColor.a = 1f;
                break;
            case ControlSkin.CUSTOM:
                barColor = backgroundColor;
                iconColor = foregroundColor;
                highlightColor = accentColor;
                break;
            case ControlSkin.LIGHT:
            default:
                barColor = themeColorLight;
                barColor.a = themeColorAlpha;
                iconColor = themeColorDark;
                iconColor.a = 1f;
                highlightColor = themeColorBlue;
                highlightColor.a = 1f;
                break;
        }

        stopButton.image.color = iconColor;
        playPauseButton.image.color = iconColor;
        fullscreenButton.image.color = iconColor;
        timeText.color = iconColor;
        seekSliderBackground.color = iconColor;
        messageText.color = iconColor;
        doneButton.GetComponent<Text>().color = iconColor;
        // The button for the active scaling mode is drawn at full alpha and the other two at 0.4.
        scaleNormalButton.image.color = new Color(iconColor.r, iconColor.g, iconColor.b, (handheldScalingMode == 0 ? 1f : .4f));
        scaleFitButton.image.color = new Color(iconColor.r, iconColor.g, iconColor.b, (handheldScalingMode == 1 ? 1f : .4f));
        scaleFillButton.image.color = new Color(iconColor.r, iconColor.g, iconColor.b, (handheldScalingMode == 2 ? 1f : .4f));

        controlBar.GetComponent<Image>().color = barColor;
        fullscreenBar.GetComponent<Image>().color = barColor;
        messagePanel.GetComponent<Image>().color = barColor;

        overlayCircleImage.color = highlightColor;
        // The slider fill and handle take the highlight hue with the icon alpha, so a CUSTOM
        // foreground alpha also applies to them.
        seekSliderFill.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, iconColor.a);
        seekSliderHandle.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, iconColor.a);

		#endregion

		// The box collider is resized to the RectTransform before the visibility and touchability
		// passes run.
		UpdateCollider();
		HideMeshes();
		HideColliders();
	}

	/// <summary>
	/// UpdateNormalSize returns while fullscreen, because the fullscreen layout sizes from the
	/// camera; ExitFullscreen reapplies the normal size.
	/// </summary>
	private void UpdateNormalSize()
	{
		if( isFullscreen ) {
			return;
		}

		Vector2 size = ((cropType == CropType.NO) ? videoSize : cropSize) * viewSize;
		GetComponent<RectTransform>().sizeDelta = size;
		imageScalePanel.sizeDelta = size;
		rawImageMask.rectTransform.sizeDelta = size;
	}
	
	/// <summary>
	/// UpdateFullscreenSizeAndOrientation works out the rotation and visible area for the current
	/// screen and device orientations, places the component in front of the main camera, and scales
	/// the picture by handheldScalingMode. It does nothing outside fullscreen.
	/// </summary>
	private void UpdateFullscreenSizeAndOrientation( bool force, bool animated )
	{
		if( !isFullscreen ) {
			return;
		}

		// A non-forced call is skipped when nothing changed, or when the device lies flat or
		// reports Unknown, so the layout stays unchanged in those poses.
		if (!force) {
			if (Input.deviceOrientation == currentDeviceOrientation && Screen.orientation == currentScreenOrientation) {
				return;
			}
			if (Input.deviceOrientation == DeviceOrientation.FaceDown || Input.deviceOrientation == DeviceOrientation.FaceUp || Input.deviceOrientation == DeviceOrientation.Unknown) {
				return;
			}
		}
		
		currentDeviceOrientation = Input.deviceOrientation;
		currentScreenOrientation = Screen.orientation;

		if (AppController.mainCameraInUse == null) {
			UnifyDebugger.LogError("Camera main is null");
			return;
		}

		float rot = 0f;
		// The visible area is computed from the orthographic camera. For example, orthographicSize
		// 5 with aspect 0.5625 gives 5.625 x 10 units.
		Vector2 cameraSize = new Vector2 (AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2f, AppController.mainCameraInUse.orthographicSize * 2f);

		UnifyDebugger.Log("--SCREEN orientation = " + currentScreenOrientation);
		UnifyDebugger.Log("--DEVICE orientation = " + currentDeviceOrientation);

		#region Calculating the correct rotation and canvas size
		// When the device's physical orientation differs by a quarter turn from the locked screen
		// orientation, content is rotated ±90 and the area's width and height are swapped. When
		// they match but autorotation to that orientation is off, the content turns 180 degrees
		// instead.
		switch (currentScreenOrientation) {
		case ScreenOrientation.Portrait:
		case ScreenOrientation.PortraitUpsideDown:
			switch (currentDeviceOrientation) {
			case DeviceOrientation.Portrait:
				rot = (!Screen.autorotateToPortrait ? 180f : 0f);
				break;
			case DeviceOrientation.PortraitUpsideDown:
				rot = (!Screen.autorotateToPortraitUpsideDown ? 180f : 0f);
				break;
			case DeviceOrientation.LandscapeLeft:
				rot = ((currentScreenOrientation == ScreenOrientation.Portrait) ? -90f : 90f);
				cameraSize = new Vector2( cameraSize.y, cameraSize.x );
				break;
			case DeviceOrientation.LandscapeRight:
				rot = ((currentScreenOrientation == ScreenOrientation.Portrait) ? 90f : -90f);
				cameraSize = new Vector2( cameraSize.y, cameraSize.x );
				break;
			}
			break;
		case ScreenOrientation.LandscapeLeft:
		case ScreenOrientation.LandscapeRight:
			switch (currentDeviceOrientation) {
			case DeviceOrientation.Portrait:
				rot = ((currentScreenOrientation == ScreenOrientation.LandscapeLeft) ? 90f : -90f);
				cameraSize = new Vector2( cameraSize.y, cameraSize.x );
				break;
			case DeviceOrientation.PortraitUpsideDown:
				rot = ((currentScreenOrientation == ScreenOrientation.LandscapeLeft) ? -90f : 90f);
				cameraSize = new Vector2( cameraSize.y, cameraSize.x );
				break;
			case DeviceOrientation.LandscapeLeft:
				rot = (!Screen.autorotateToLandscapeLeft ? 180f : 0f);
				break;
			case DeviceOrientation.LandscapeRight:
				rot = (!Screen.autorotateToLandscapeRight ? 180f : 0f);
				break;
			}
			break;
		}

		#endregion

		RectTransform rt = GetComponent<RectTransform>();
		imageScalePanel.localPosition = Vector3.zero;
		// The panel's angle is taken from the component's previous z before the new rotation is
		// applied. The picture therefore starts at its old on-screen angle and the tween below
		// rotates it to 0.
		imageScalePanel.localEulerAngles = new Vector3(0, 0, rt.localEulerAngles.z - rot);
		imageScalePanel.sizeDelta = cameraSize;
		// The component is moved to the canvas origin, 50 units beyond the camera's z.
		rt.localPosition = new Vector3(0f, 0f, AppController.mainCameraInUse.transform.position.z + 50f);
		rt.localEulerAngles = new Vector3(0f, 0, rot);
		rt.sizeDelta = cameraSize;
		
		Vector2 aspectSize = ((cropType == CropType.NO) ? videoSize : cropSize);
		float factor = 1f;
		// Mode 1 fits the whole picture inside the area and mode 2 fills the area. For example,
		// picture 400x300 (1.33) on a 10x5.625 area (1.78): fit gives factor 5.625/300, so
		// 7.5x5.625; fill gives 10/400, so 10x7.5. Mode 0 and any other value keep factor 1.
		switch (handheldScalingMode) {
		case 0:
			factor = 1f;
			break;
		case 1:
			if( (aspectSize.x / aspectSize.y) >= (cameraSize.x / cameraSize.y) ) {
				factor = cameraSize.x / aspectSize.x;
			} else {
				factor = cameraSize.y / aspectSize.y;
			}
			break;
		case 2:
			if( (aspectSize.x / aspectSize.y) <= (cameraSize.x / cameraSize.y) ) {
				factor = cameraSize.x / aspectSize.x;
			} else {
				factor = cameraSize.y / aspectSize.y;
			}
			break;
		}
		
		Vector2 newScale = aspectSize * factor;
		// When animated, the mask size is tweened through OnCanvasSizeUpdate and the panel rotates
		// to 0; otherwise both are set at once.
		if (animated) {
			iTween.ValueTo (rawImageMask.gameObject, iTween.Hash(
				"from", rawImageMask.rectTransform.sizeDelta,
				"to", newScale,
				"time", tweenTime,
				"islocal", true,
				"onupdate", "OnCanvasSizeUpdate",
				"onupdatetarget", gameObject
				));
			iTween.RotateTo (imageScalePanel.gameObject, iTween.Hash("z", 0f, "time", tweenTime, "islocal", true));
		} else {
			rawImageMask.rectTransform.sizeDelta = newScale;
			imageScalePanel.localEulerAngles = Vector3.zero;
		}
		
		UpdateCollider();
	}
	
	/// <summary>
	/// iTween calls OnCanvasSizeUpdate by its string name as the onupdate callback, so renaming it
	/// breaks the tween.
	/// </summary>
	private void OnCanvasSizeUpdate(Vector2 newValue)
	{
		rawImageMask.rectTransform.sizeDelta = newValue;
	}

	#endregion

	#region Control Bar Visibility

	/// <summary>
	/// FadeInControlBar cancels any pending hide, makes both bars interactive, enables the seek
	/// collider and fades to opaque. With autoFadeOut it schedules a hide after tweenTime + 2
	/// seconds, 2.3 s in total.
	/// </summary>
	private void FadeInControlBar(bool autoFadeOut = true)
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		if (IsInvoking("FadeOutControlBar")) {
			CancelInvoke("FadeOutControlBar");
		}

        controlBar.interactable = true;
		fullscreenBar.interactable = true;
		isControlVisible = true;
		seekMeshCollider.gameObject.SetActive( controlBar.interactable );
		FadeControlBar( false );

		if (autoFadeOut) {
			Invoke("FadeOutControlBar", tweenTime + 2f);
		}
	}

	/// <summary>
	/// FadeOutControlBar is called by name through Invoke. In fullscreen it keeps the bar up unless
	/// the video is stopped.
	/// </summary>
	private void FadeOutControlBar()
	{
		if (executionMode == ExecutionMode.NATIVE && !Application.isWebPlayer) return;

		if (IsInvoking("FadeOutControlBar")) {
			CancelInvoke("FadeOutControlBar");
		}
	
		if( isFullscreen && currentState != VideoState.STOPPED ) {
			return;
		}

		controlBar.interactable = false;
		fullscreenBar.interactable = false;
		isControlVisible = false;
		seekMeshCollider.gameObject.SetActive( controlBar.interactable );
		FadeControlBar( true );
	}

	/// <summary>
	/// iTween needs an active GameObject, so an inactive one gets the alpha set directly. That
	/// branch sets only controlBar.alpha, not the fullscreen bar or the overlay.
	/// </summary>
	private void FadeControlBar( bool toZero )
	{
		if (gameObject.activeInHierarchy) {
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", controlBar.alpha,
				"to", !toZero ? 1f : 0f,
				"time", tweenTime,
				"islocal", true,
				"onupdate", "OnControlBarFadeUpdate",
				"onupdatetarget", gameObject
				));
		} else {
			controlBar.alpha = (!toZero ? 1f : 0f);
		}
	}

	/// <summary>
	/// The overlay follows the fade only while playing; otherwise it stays fully visible so the
	/// play button can always be seen.
	/// </summary>
	private void OnControlBarFadeUpdate(float newValue)
	{
		controlBar.alpha = newValue;
		fullscreenBar.alpha = newValue;
		overlayGroup.alpha = isPlaying ? newValue : 1f;
	}

	#endregion

	private string GetLoadPathFromStorage()
	{
		if (videoSource == VideoSource.STREAM) {
			UnifyDebugger.Message("Video: Streaming, url: \"" + videoPath + "\"");
			return videoPath;
		}

		if (Application.isEditor) {
			UnifyDebugger.Message("Video: Editor, path: \"" + videoPath + "\"");
			return videoPath;
		}

		string processedFileName = System.IO.Path.GetFileName (videoPath);
		string ret = string.Empty;
		switch( storageMode ) {
		case VideoInlineComponent.StorageMode.BuiltIn:
			ret = "video/" + ComponentUtils.FormatString (System.IO.Path.GetFileNameWithoutExtension (processedFileName)) + System.IO.Path.GetExtension (processedFileName);
			break;
		case VideoInlineComponent.StorageMode.Download:
			ret = "file://" + Application.persistentDataPath + "/" + AppController.CurrentPackage.data.prefix + "/video/" + ComponentUtils.FormatString(System.IO.Path.GetFileNameWithoutExtension(processedFileName)) + System.IO.Path.GetExtension(processedFileName);
			break;
		case VideoInlineComponent.StorageMode.OnDemand:
			ret = MasterData.m_sRemoteUrl + "/" + AppController.CurrentPackage.data.prefix + "/video/" + ComponentUtils.FormatString (System.IO.Path.GetFileNameWithoutExtension (processedFileName)) + System.IO.Path.GetExtension (processedFileName);
			break;
		}
		UnifyDebugger.Message("Video: " + storageMode.ToString() + ", path: \"" + ret + "\"");
		return ret;
	}

	/// <summary>
	/// When the thumbnail is hidden, the gizmo draws a translucent box of the display size so the
	/// component stays visible in the scene view.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (!showThumbnail && visibleInHierarchy) {
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = gizmoColor;
			Vector3 size = ((cropType == CropType.NO) ? videoSize : cropSize) * viewSize;
			size.z = 1f;
			Gizmos.DrawCube(Vector3.zero, size);
		}
	}

	/// <summary>
	/// After the base reset, the visuals are rebuilt from the restored values.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		UpdatePlayer ();
	}

	#region BaseComponentOverride

	/// <summary>
	/// This override returns the fixed label "UI Video".
	/// </summary>
	public override string name {
        get {
            return "UI Video";
        }
    }

    public override void OnInstantiate(){
        base.OnInstantiate();
    }

	/// <summary>
	/// GetMainTexture returns whatever rawImage shows at the moment: the thumbnail, the clear or
	/// black texture, or the current video texture.
	/// </summary>
	public override Texture GetMainTexture () {
		return rawImage.texture;
	}

	public override BoxCollider GetMainCollider () {
		return GetComponent<BoxCollider> ();
	}

	/// <summary>
	/// The BoxCollider takes the RectTransform's width and height with a depth of 1, so touches
	/// match the current layout, including fullscreen.
	/// </summary>
	public override void UpdateCollider () {
		Vector2 size = GetComponent<RectTransform> ().sizeDelta;
		GetComponent<BoxCollider> ().size = new Vector3 (size.x, size.y, 1f);
	}

	/// <summary>
	/// GetMainSize scales the rect size component-wise by the base component's scale.
	/// </summary>
	public override Vector2 GetMainSize () {
		return Vector2.Scale (GetComponent<RectTransform> ().sizeDelta, scale);
	}

	public override void OnRevert(){
	}

	public override void OnCluster(){
	}

	/// <summary>
	/// In fullscreen the main collider and the fullscreen bar stay usable even when the component
	/// is not touchable in the hierarchy.
	/// </summary>
	protected override void HideColliders_Child ()
	{
		GetComponent<Collider> ().enabled = touchableInHierarchy || isFullscreen;

		imageScalePanel.GetComponent<CanvasGroup>().interactable = touchableInHierarchy;
		imageScalePanel.GetComponent<CanvasGroup>().blocksRaycasts = touchableInHierarchy;
        
        controlBar.interactable = touchableInHierarchy;
        controlBar.blocksRaycasts = touchableInHierarchy;

        fullscreenBar.interactable = touchableInHierarchy || isFullscreen;
        fullscreenBar.blocksRaycasts = touchableInHierarchy || isFullscreen;

        // The UI slider never takes input; touch seeking goes only through seekMeshCollider.
        seekSlider.interactable = false;

        // Seeking by touch requires the component to be touchable, seeking to be allowed, and the
        // video to be playing.
        seekMeshCollider.enabled = touchableInHierarchy && seekIfPossible && isPlaying;
	}

	/// <summary>
	/// Each element's visibility is recomputed from the hierarchy visibility, state and flags. The
	/// spinner replaces the overlay button while a play is queued, and the error visuals appear
	/// only with a non-empty errorMessage. The component's own Image shows only in fullscreen.
	/// </summary>
	protected override void HideMeshes ()
	{
        rawImage.enabled = visibleInHierarchy;
        rawImageMask.GetComponent<RawImage>().enabled = visibleInHierarchy && maskMode == MaskMode.STATIC;
        playPauseOverlayButton.image.enabled = visibleInHierarchy && !(playQueued) && overlayButtonsVisible;
		GetComponent<Image>().enabled = visibleInHierarchy && isFullscreen;
		overlayCircleImage.enabled = overlayButtonsVisible && string.IsNullOrEmpty (errorMessage);
		spinnerImage.gameObject.SetActive (visibleInHierarchy && playQueued && overlayButtonsVisible);
		controlBar.gameObject.SetActive (visibleInHierarchy && executionMode == ExecutionMode.INLINE && controlBarVisible);
		fullscreenBar.gameObject.SetActive (visibleInHierarchy && isFullscreen && (fullscreenBarVisible || controlBarVisible));
		noiseImage.gameObject.SetActive (visibleInHierarchy && overlayButtonsVisible && !string.IsNullOrEmpty (errorMessage));
		messagePanel.gameObject.SetActive (visibleInHierarchy && overlayButtonsVisible && !string.IsNullOrEmpty (errorMessage));
	}

    /// <summary>
    /// The action dictionary is built once from a copy of the base list plus nine parameterless
    /// actions. Dictionary.Add throws if the base list already holds one of these names.
    /// </summary>
    public override Dictionary<string, Action> actionsList {
        get {
            if (_actionsList == null) {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(playVideoActionName, PlayVideo);
                _actionsList.Add(pauseVideoActionName, PauseVideo);
                _actionsList.Add(stopVideoActionName, StopVideo);
                _actionsList.Add(unloadVideoActionName, UnloadVideo);
                _actionsList.Add(loadVideoActionName, LoadVideo);
                _actionsList.Add(enterFullscreenActionName, EnterFullscreen);
                _actionsList.Add(exitFullscreenActionName, ExitFullscreen);
                _actionsList.Add(togglePlayPauseActionName, TogglePlayPause);
                _actionsList.Add(toggleFullscreenActionName, ToggleFullscreen);
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// The event dictionary is built once. The per-range names come from ranges.Length at first
    /// access, so ranges must be non-null by then, and ranges added later get no entries.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                _eventsList.Add(evVideoStarted, null);
                _eventsList.Add(evVideoPaused, null);
                _eventsList.Add(evVideoStopped, null);
                _eventsList.Add(evVideoUnloaded, null);
                _eventsList.Add(evVideoLoaded, null);
                _eventsList.Add(evVideoFullscreenEntered, null);
                _eventsList.Add(evVideoFullscreenExited, null);
                _eventsList.Add(evVideoEnded, null);
                _eventsList.Add(evVideoRegisteredComplete, null);
                // Both names are added for each range index, matching what Update and StopVideo
                // raise.
                for (int i = 0; i < ranges.Length; i++) {
                    _eventsList.Add(GetRangeEnterEventName(i), null);
                    _eventsList.Add(GetRangeExitEventName(i), null);
                }
            }
            return _eventsList;
        }
    }

    /// <summary>
    /// Index 2 gives "Entered Range #2"; the exit variant below follows the same pattern.
    /// </summary>
    private string GetRangeEnterEventName(int i)
    {
        return evRangeEntered + " #" + i;
    }

    private string GetRangeExitEventName(int i)
    {
        return evRangeExited + " #" + i;
    }

	#endregion

	/// <summary>
	/// Passing null returns rendering to rawImage. Before Awake creates mediaPlayer, the renderer
	/// is only stored, and Start binds it as the target.
	/// </summary>
	public void SetRenderObject( Renderer renderer )
	{
		renderObject = renderer;
		if (mediaPlayer != null) {
			mediaPlayer.SetTargetMaterial (renderObject == null ? rawImage.gameObject : renderObject.gameObject);
		}
        UpdatePlayer ();
	}
}

/*
 * Shows a video on a textured quad with a control bar made of play/pause and stop buttons, a seek
 * bar with a cursor, and an optional play icon over the image. Awake picks the storage mode from
 * the current package and attaches a platform media player. Start resolves the load path, checks
 * whether a downloaded file is present and wires the touch handlers, and any PlayVideo call made
 * before that is held back and replayed when the player raises its ready event. While playing,
 * Update derives play time, percentage and seek time each frame and raises range, time, completion
 * and end events. A state field holding STOP, PLAY or PAUSE gates every action, and the layout
 * setters funnel into UpdateVideoSize and UpdateVideoMaterial, which place the controls and icon
 * and set the texture tiling used for cropping.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using TouchScript.Gestures.Simple;



public class VideoInlineComponent : BaseComponent
{
	// Properties Names and Description
	private const string storageModePropertyName = "Storage Mode";
	/// <summary>
	/// Each name and description pair is passed to the SuperTriggerProperty attribute of the
	/// matching property further down, so editing a name constant changes the label that attribute
	/// carries.
	/// </summary>
	private const string storageModePropertyDesc = "Description for the <b>Storage Mode</b> property.";
	private const string downloadTimePropertyName = "Download Time";
	private const string downloadTimePropertyDesc = "Description for the <b>Download Time</b> property.";
	private const string videoPathPropertyName = "Video Path";
	private const string videoPathPropertyDesc = "Description for the <b>Video Path</b> property.";
	private const string thumbnailPropertyName = "Thumbnail";
	private const string thumbnailPropertyDesc = "Description for the <b>Thumbnail</b> property.";
	private const string iconPlayOverlayPropertyName = "Icon Play Overlay";
	private const string iconPlayOverlayPropertyDesc = "Description for the <b>Icon Play Overlay</b> property.";
	private const string loopPropertyName = "Loop";
	private const string loopPropertyDesc = "Description for the <b>Loop</b> property.";
	private const string autoPlayPropertyName = "Auto Play";
	private const string autoPlayPropertyDesc = "Description for the <b>Auto Play</b> property.";
	private const string hideControlsPropertyName = "Hide Controls";
	private const string hideControlsPropertyDesc = "Description for the <b>Hide Controls</b> property.";
	private const string useIconPropertyName = "Use Icon";
	private const string useIconPropertyDesc = "Description for the <b>Use Icon</b> property.";
	private const string showLoadingTexturePropertyName = "Show Loading Texture";
	private const string showLoadingTexturePropertyDesc = "Description for the <b>Show Loading Texture</b> property.";
	private const string completeVideoPercentagePropertyName = "Completed Video Percentage";
	private const string completeVideoPercentagePropertyDesc = "Description for the <b>Completed Video Percentage</b> property.";
	private const string iconAnchorPropertyName = "Icon Anchor";
	private const string iconAnchorPropertyDesc = "Description for the <b>Icon Anchor</b> property.";
	private const string videoSizePropertyName = "Video Size";
	private const string videoSizePropertyDesc = "Description for the <b>Video Size</b> property.";
	private const string cropSizePropertyName = "Crop Size";
	private const string cropSizePropertyDesc = "Description for the <b>Crop Size</b> property.";
	private const string iconSizePropertyName = "Icon Size";
	private const string iconSizePropertyDesc = "Description for the <b>Icon Size</b> property.";
	private const string iconBorderPropertyName = "Icon Border";
	private const string iconBorderPropertyDesc = "Description for the <b>Icon Border</b> property.";
	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";
	private const string qualityPropertyName = "Quality";
	private const string qualityPropertyDesc = "Description for the <b>Quality</b> property.";
	private const string durationPropertyName = "Duration";
	private const string durationPropertyDesc = "Description for the <b>Duration</b> property.";
	private const string durationTextPropertyName = "Duration Text";
	private const string durationTextPropertyDesc = "Description for the <b>Duration Text</b> property.";
	private const string playTimePropertyName = "Play Time";
	private const string playTimePropertyDesc = "Description for the <b>Play Time</b> property.";
	private const string playPercentagePropertyName = "Play Percentage";
	private const string playPercentagePropertyDesc = "Description for the <b>Play Percentage</b> property.";
	private const string numRangesPropertyName = "Number of Ranges";
	private const string numRangesPropertyDesc = "Description for the <b>Number of Ranges</b> property.";
	private const string rangesPropertyName = "Ranges";
	private const string rangesPropertyDesc = "Description for the <b>Ranges</b> property.";
	private const string cropTypePropertyName = "Crop Type";
	private const string cropTypePropertyDesc = "Description for the <b>Crop Type</b> property.";
	private const string seekTimePropertyName = "Seek Time";
	private const string seekTimePropertyDesc = "Description for the <b>Seek Time</b> property.";
	private const string seekTimeTextPropertyName = "Seek Time Text";
	private const string seekTimeTextPropertyDesc = "Description for the <b>Seek Time Text</b> property.";


	// Actions Name and Description
	private const string PlayVideoActionName = "Play Video";
	/// <summary>
	/// The action names are also the keys added to actionsList, so they must not clash with keys
	/// already in the base dictionary, or Dictionary.Add throws on first access.
	/// </summary>
	private const string PlayVideoActionDesc = "Description for the <b>Play Video</b> action.";
	private const string PauseVideoActionName = "Pause Video";
	private const string PauseVideoActionDesc = "Description for the <b>Pause Video</b> action.";
	private const string ResumeVideoActionName = "Resume Video";
	private const string ResumeVideoActionDesc = "Description for the <b>Resume Video</b> action.";
	private const string ResetVideoActionName = "Reset Video";
	private const string ResetVideoActionDesc = "Description for the <b>Reset Video</b> action.";

	// Events Name and Description
	private const string videoStartedEventName = "Video Started";
	/// <summary>
	/// The event names are reused as the evXxx strings given to RaiseEvent and as keys in
	/// eventsList, so they must stay distinct from one another and from the base event keys.
	/// </summary>
	private const string videoStartedEventDesc = "Description for the <b>Video Started</b> event.";
	private const string videoPausedEventName = "Video Paused";
	private const string videoPausedEventDesc = "Description for the <b>Video Paused</b> event.";
	private const string videoResetedEventName = "Video Reseted";
	private const string videoResetedEventDesc = "Description for the <b>Video Reseted</b> event.";
	private const string videoEndedEventName = "Video Ended";
	private const string videoEndedEventDesc = "Description for the <b>Video Ended</b> event.";
	private const string videoResumedEventName = "Video Resumed";
	private const string videoResumedEventDesc = "Description for the <b>Video Resumed</b> event.";
	private const string videoRegisteredCompleteEventName = "Video Registered Complete";
	private const string videoRegisteredCompleteEventDesc = "Description for the <b>Video Registered Complete</b> event.";
	private const string timeUpdatedEventName = "Time Updated";
	private const string timeUpdatedEventDesc = "Description for the <b>Time Updated</b> event.";

	//Stored variables
	public static readonly string evVideoStarted = videoStartedEventName;
	public static readonly string evVideoPaused = videoPausedEventName;
	public static readonly string evVideoReseted = videoResetedEventName;
	public static readonly string evVideoEnded = videoEndedEventName;
	public static readonly string evVideoResumed = videoResumedEventName;
	public static readonly string evVideoRegisteredComplete = videoRegisteredCompleteEventName;
	public static readonly string evTimeUpdated = timeUpdatedEventName;
	public static readonly string evRangeEnter = "Entered Range";
	public static readonly string evRangeExited = "Exited Range";

	/// <summary>
	/// Serialized backing fields are hidden from the inspector and reached through the properties
	/// below. An empty _videoPath makes Start log a message and makes UpdateVideoFile hand the
	/// player an empty file path.
	/// </summary>
	[SerializeField, HideInInspector] private string _videoPath = string.Empty;
	[SerializeField, HideInInspector] private Texture _thumbnail;
	[SerializeField, HideInInspector] private bool _loop;
	[SerializeField, HideInInspector] private bool _autoPlay;
	[SerializeField, HideInInspector] private bool _hideControls;
	[SerializeField, HideInInspector] private bool _useIcon;
	[SerializeField, HideInInspector] private bool _showLoadingTexture = true;
	/// <summary>
	/// The property setter clamps this to 0..1. The default of 1 means the registered-complete
	/// event waits for play time equal to the whole duration.
	/// </summary>
	[SerializeField, HideInInspector] private float _completeVideoPercentage = 1f;
	[SerializeField, HideInInspector] private Texture _iconPlayOverlay;
	[SerializeField, HideInInspector] private TextAnchor _iconAnchor = TextAnchor.MiddleCenter;
	/// <summary>
	/// Video and crop sizes share a default, so UpdateVideoMaterial computes tiling 440/440 = 1 and
	/// offset 0, which means no cropping until cropSize is changed.
	/// </summary>
	[SerializeField, HideInInspector] private Vector2 _videoSize = new Vector2(440f, 330f);
	[SerializeField, HideInInspector] private Vector2 _cropSize = new Vector2(440f, 330f);
	[SerializeField, HideInInspector] private Vector2 _iconSize = new Vector2(74f, 74f);
	[SerializeField, HideInInspector] private float _iconBorder = 37f;
	[SerializeField, HideInInspector] private float _viewSize = 1f;
	[SerializeField, HideInInspector] private float _quality = 0.5f;
	/// <summary>
	/// Seconds, read by durationText and seekTimeString. The -1 default is never overwritten by the
	/// playback code in this class.
	/// </summary>
	[SerializeField, HideInInspector] private float _duration = -1f;
	[SerializeField, HideInInspector] private float _playTime;
	[SerializeField, HideInInspector] private float _playPercentage;
	/// <summary>
	/// Each _ranges entry holds a start in x and an end in y, in seconds; Update multiplies both by
	/// 1000 to compare them with the player's millisecond position. _rangesCheck is indexed in
	/// parallel, so it must be at least as long as _ranges.
	/// </summary>
	[SerializeField, HideInInspector] private int _numRanges;
	[SerializeField, HideInInspector] private Vector2[] _ranges;
	[SerializeField, HideInInspector] private bool[] _rangesCheck;
	[SerializeField, HideInInspector] private CropType _cropType;
	[SerializeField, HideInInspector] private StorageMode _storageMode = StorageMode.Download;
	[SerializeField, HideInInspector] private DownloadTime _downloadTime = DownloadTime.InheritFromPackage;

	/// <summary>
	/// Only refreshed when storageMode is Download, by Start and CheckVideoAvailbility.
	/// </summary>
	public bool videoAvailable;
	/// <summary>
	/// Set in Start from a child named LoadingQuad; PlayVideo shows it while a Download video is
	/// missing and hides it once the file exists.
	/// </summary>
	private GameObject loadingObj;
	/// <summary>
	/// Seconds, derived each playing frame in Update and zeroed by ResetVideo; exposed read-only as
	/// seekTime.
	/// </summary>
	private float _seekTime;

	public Transform controlBar;
	public Image3D mainImage;
	public Image3D imagePlay;
	public Image3D imageStop;
	public Image3D imageBar;
	public Image3D imageSeek;
	public Image3D imageCursor;
	public Image3D imagePlayOverlay;
	public Texture playButtonTexture;
	public Texture pauseButtonTexture;
	public Texture loadingTexture;

	private bool forceRefresh2;
	private float videoTotalTime;
	/// <summary>
	/// Seconds spent in PLAY while the player position stays at 0; reaching totalLoadTimeout ends
	/// playback.
	/// </summary>
	private float fallbackTimeCount;
	/// <summary>
	/// Sum of frame times while the position advances. The completion and end checks in Update use
	/// this sum instead of the player's position.
	/// </summary>
	private float playTimeCount;
	/// <summary>
	/// One-shot guard for the registered-complete event. Nothing in this class sets it back to
	/// false, so that event fires at most once per component instance.
	/// </summary>
	private bool completedYet;
	/// <summary>
	/// startFinished becomes true at the end of Start; until then PlayVideo only sets playQueued,
	/// which the player's ready event consumes.
	/// </summary>
	private bool startFinished;
	private bool playQueued;

	/// <summary>
	/// NO shows the whole frame. VIDEOFRAME crops only while playing or paused. FRAMEANDTHUMBNAIL
	/// also crops the thumbnail shown when stopped, as UpdateVideoMaterial shows.
	/// </summary>
	public enum CropType
	{
		NO, VIDEOFRAME, FRAMEANDTHUMBNAIL
	}

	public enum DownloadTime
	{
		WithPackage, OnPlay, InheritFromPackage
	}

	/// <summary>
	/// STOP is the initial state and the state ResetVideo returns to; PLAY and PAUSE toggle through
	/// PauseVideo and ResumeVideo.
	/// </summary>
	public enum State
	{
		PLAY, PAUSE, STOP
	}

	/// <summary>
	/// Outside the editor, Awake turns InheritFromPackage into BuiltIn or Download.
	/// GetLoadPathFromStorage builds paths only for BuiltIn, Download and OnDemand and returns an
	/// empty string for any other mode.
	/// </summary>
	public enum StorageMode
	{
		InheritFromPackage, BuiltIn, Download, OnDemand, Streaming
	}

	/// <summary>
	/// Seconds the player position may stay at 0 during PLAY before Update gives up, raises the end
	/// events and resets.
	/// </summary>
	private readonly float totalLoadTimeout = 15f;

	public VideoInlineComponent()
		: base()
	{
	}

	/// <summary>
	/// Each public event forwards add and remove to a private invoker field, and that field is what
	/// gets passed to RaiseEvent. The attribute pairs the event with its exposed name.
	/// </summary>
	[SuperTriggerEvent(videoStartedEventName, videoStartedEventDesc)]
	public event EventHandler<EventArgs> videoStartedEvent 
	{
		add
		{
			videoStartedInvoker += value;
		}
		remove
		{
			videoStartedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoStartedInvoker;

	[SuperTriggerEvent(videoPausedEventName, videoPausedEventDesc)]
	public event EventHandler<EventArgs> videoPausedEvent 
	{
		add
		{
			videoPausedInvoker += value;
		}
		remove
		{
			videoPausedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoPausedInvoker;

	[SuperTriggerEvent(videoResetedEventName, videoResetedEventDesc)]
	public event EventHandler<EventArgs> videoResetedEvent 
	{
		add
		{
			videoResetedInvoker += value;
		}
		remove
		{
			videoResetedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoResetedInvoker;

	[SuperTriggerEvent(videoEndedEventName, videoEndedEventDesc)]
	public event EventHandler<EventArgs> videoEndedEvent 
	{
		add
		{
			videoEndedInvoker += value;
		}
		remove
		{
			videoEndedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoEndedInvoker;

	[SuperTriggerEvent(videoResumedEventName, videoResumedEventDesc)]
	public event EventHandler<EventArgs> videoResumedEvent 
	{
		add
		{
			videoResumedInvoker += value;
		}
		remove
		{
			videoResumedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoResumedInvoker;

	[SuperTriggerEvent(videoRegisteredCompleteEventName, videoRegisteredCompleteEventDesc)]
	public event EventHandler<EventArgs> videoRegisteredCompleteEvent 
	{
		add
		{
			videoRegisteredCompleteInvoker += value;
		}
		remove
		{
			videoRegisteredCompleteInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> videoRegisteredCompleteInvoker;

	[SuperTriggerEvent(timeUpdatedEventName, timeUpdatedEventDesc)]
	public event EventHandler<EventArgs> timeUpdatedEvent 
	{
		add 
		{ 
			timeUpdatedInvoker += value;
		}
		remove
		{
			timeUpdatedInvoker -= value;
		}
	}
	private event EventHandler<EventArgs> timeUpdatedInvoker;

	[SuperTriggerProperty(storageModePropertyName, storageModePropertyDesc)]  public StorageMode storageMode { get { return _storageMode; } set { _storageMode = value; } }
	[SuperTriggerProperty(downloadTimePropertyName, downloadTimePropertyDesc)]  public DownloadTime downloadTime{ get { return _downloadTime; } set { _downloadTime = value; } }
	[SuperTriggerProperty(videoPathPropertyName, videoPathPropertyDesc)]
	public string videoPath { 
		get { return _videoPath; } 
		set { 
			_videoPath = value;
		} 
	}
	[SuperTriggerProperty(thumbnailPropertyName, thumbnailPropertyDesc)]
	public Texture thumbnail 
	{
		get
		{
			return _thumbnail;
		} 
		set
		{
			// Writes to mainImage before storing the value, so mainImage must be assigned before
			// this setter is used.
			mainImage.texture = value;
			_thumbnail = value;
		} 
	}
	[SuperTriggerProperty(iconPlayOverlayPropertyName, iconPlayOverlayPropertyDesc)]
	public Texture iconPlayOverlay 
	{
		get
		{
			return _iconPlayOverlay;
		} 
		set
		{
			imagePlayOverlay.texture = value;
			_iconPlayOverlay = value;
		} 
	}
	[SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]  public bool loop { get { return _loop; } set { _loop = value; } }
	[SuperTriggerProperty(autoPlayPropertyName, autoPlayPropertyDesc)]  public bool autoPlay { get { return _autoPlay; } set { _autoPlay = value; } }
	[SuperTriggerProperty(hideControlsPropertyName, hideControlsPropertyDesc)]
	public bool hideControls 
	{ 
		get 
		{ 
			return _hideControls; 
		} 
		set 
		{ 
			_hideControls = value; 
			// Renderers are refreshed at once, but colliders keep their old enabled state until
			// HideColliders runs, which happens after each play, pause, resume or reset.
			HideMeshes(); 
		} 
	}
	[SuperTriggerProperty(useIconPropertyName, useIconPropertyDesc)]
	public bool useIcon 
	{ 
		get 
		{ 
			return _useIcon; 
		} 
		set 
		{ 
			_useIcon = value; HideMeshes(); 
		} 
	}
	[SuperTriggerProperty(showLoadingTexturePropertyName, showLoadingTexturePropertyDesc)]  public bool showLoadingTexture{ get { return _showLoadingTexture; } set { _showLoadingTexture = value; } }
	[SuperTriggerProperty(completeVideoPercentagePropertyName, completeVideoPercentagePropertyDesc)]
	public float completeVideoPercentage 
	{
		get { return _completeVideoPercentage; } 
		// For example, 1.5 is stored as 1 and -0.2 is stored as 0.
		set { _completeVideoPercentage = Mathf.Clamp01(value); } 
	}
	[SuperTriggerProperty(iconAnchorPropertyName, iconAnchorPropertyDesc)]
	public TextAnchor iconAnchor 
	{
		get { return _iconAnchor; } 
		set 
		{ 
			_iconAnchor = value;
			UpdateVideoSize(); 
		} 
	}
	[SuperTriggerProperty(videoSizePropertyName, videoSizePropertyDesc)]
	public Vector2 videoSize 
	{
		get 
		{
			return _videoSize;
		}
		set 
		{
			// Sets cropSize to the same value, which removes any crop, and then viewSize to 1.
			// Each of those setters calls UpdateVideoSize, so layout runs twice, and the second
			// pass sees both new values.
			mainImage.originalSize = value;
			_videoSize = value;
			cropSize = value; 
			viewSize = 1f;
		} 
	}
	[SuperTriggerProperty(cropSizePropertyName, cropSizePropertyDesc)]
	public Vector2 cropSize 
	{
		get 
		{
			return _cropSize;
		}
		set 
		{
			_cropSize = value;
			UpdateVideoSize();
		} 
	}
	[SuperTriggerProperty(iconSizePropertyName, iconSizePropertyDesc)]
	public Vector2 iconSize 
	{
		get 
		{
			return _iconSize;
		}
		set 
		{
			// The overlay keeps its original size in step, and UpdateVideoSize then moves it so
			// the anchor and border still apply.
			imagePlayOverlay.originalSize = value;
			_iconSize = value;
			UpdateVideoSize();
		} 
	}
	[SuperTriggerProperty(iconBorderPropertyName, iconBorderPropertyDesc)]
	public float iconBorder 
	{
		get 
		{
			return _iconBorder;
		} 
		set 
		{
			_iconBorder = value;
			UpdateVideoSize();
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
			// Multiplier on the displayed size: UpdateVideoSize sets mainImage.currentSize to the
			// video or crop size times this value, and the control bar follows.
			_viewSize = value;
			UpdateVideoSize();
		}
	}
	[SuperTriggerProperty(qualityPropertyName, qualityPropertyDesc)]
	public float quality 
	{
		get 
		{
			return _quality;
		}
		set 
		{
			_quality = value;
		}
	}
		
	[SuperTriggerProperty(durationPropertyName, durationPropertyDesc)]
	public float duration 
	{
		get 
		{
			return _duration;
		}
		set 
		{
			_duration = value;
		}
	}
	[SuperTriggerProperty(durationTextPropertyName, durationTextPropertyDesc)]
	public string durationText 
	{
		get 
		{
			// TotalHours is floored, so the hour field appears only from one hour up. 3725 s gives
			// 01:02:05, while 125 s gives minutes 02 and seconds 05 with no hour field.
			TimeSpan ti = TimeSpan.FromSeconds(duration);
			var hours = Mathf.FloorToInt((float)ti.TotalHours);
			string durationString = string.Empty;
			if (hours > 0)
			{
				durationString = string.Format("{0:00}:{1:00}:{2:00}", hours, ti.Minutes, ti.Seconds);  
			}
			else
			{
				durationString = string.Format("{0:00}:{1:00} ", ti.Minutes, ti.Seconds);  
			}
			return durationString;
		} 
	}
	[SuperTriggerProperty(playTimePropertyName, playTimePropertyDesc)]
	public float playTime 
	{
		get 
		{
			return _playTime;
		}
		set 
		{
			_playTime = value;
		} 
	}
	[SuperTriggerProperty(playPercentagePropertyName, playPercentagePropertyDesc)]
	public float playPercentage 
	{
		get 
		{
			return _playPercentage;
		}
		set 
		{
			_playPercentage = value;
		} 
	}

	[SuperTriggerProperty(numRangesPropertyName, numRangesPropertyDesc)]
	public int numRanges 
	{
		get 
		{
			return _numRanges;
		}
		set 
		{
			_numRanges = value;
		} 
	}

	[SuperTriggerProperty(rangesPropertyName, rangesPropertyDesc)]
	public Vector2[] ranges
	{
		get 
		{
			return _ranges;
		}
		set 
		{
			_ranges = value;
		} 
	}

	public bool[] rangesCheck
	{
		get 
		{
			return _rangesCheck;
		}
		set 
		{
			_rangesCheck = value;
		} 
	}

	[SuperTriggerProperty(cropTypePropertyName, cropTypePropertyDesc)] 
	public CropType cropType
	{
		get 
		{
			return _cropType;
		}
		set 
		{
			_cropType = value;
		}
	}

	[SuperTriggerProperty(seekTimePropertyName, seekTimePropertyDesc)] 
	public float seekTime
	{
		get
		{
			return _seekTime;
		}
	}

	[SuperTriggerProperty(seekTimeTextPropertyName, seekTimeTextPropertyDesc)] 
	public string seekTimeString
	{
		get
		{
			// The hour form depends on the duration, not the seek time, so both strings share one
			// layout. With a duration of 3725 s and a seek of 65 s, the result is 00:01:05.
			TimeSpan ti = TimeSpan.FromSeconds(seekTime);
			TimeSpan durationTi = TimeSpan.FromSeconds(duration);
			var hours = Mathf.FloorToInt((float)ti.TotalHours);
			var durationHours = Mathf.FloorToInt((float)durationTi.TotalHours);
			string durationString = string.Empty;
			if (durationHours > 0)
			{
				durationString = string.Format("{0:00}:{1:00}:{2:00}", hours, ti.Minutes, ti.Seconds);  
			}
			else
			{
				durationString = string.Format("{0:00}:{1:00}", ti.Minutes, ti.Seconds);  
			}
			return durationString;
		}
	}
		
	#region Actions
	[SuperTriggerAction(PlayVideoActionName, PlayVideoActionDesc)]
	public void PlayVideo()
	{
		// Calls made before Start has wired everything are remembered and replayed by the
		// ReadyEvent handler set up in Awake.
		if (!startFinished)
		{
			playQueued = true;
			return;
		}
		// Availability is refreshed first, and a second call while already playing does nothing.
		CheckVideoAvailbility();
		if (state == State.PLAY)
			return;	

		UnifyDebugger.Message("PlayVideo with path: " + GetLoadPathFromStorage());
		if (storageMode == StorageMode.Download) 
		{
			UnifyDebugger.Message("Trying to play a 'Download' video");
			// A missing file returns with state still STOP after showing the loading object. The
			// item name is the chapter's first URI, a colon and the file name, for example
			// ch1:Intro.mp4 when a non-editor path ends in Intro.mp4.
			if (!videoAvailable) {
				UnifyDebugger.Message("Video file is not available, will download");
				loadingObj.SetActive(true);
				var path = AppController.CurrentChapter.uri.First();
				var video = GetLoadPathFromStorage();
				var fileName = path + ":" + Path.GetFileName(GetLoadPathFromStorage());

				var item = new DownloadItem(DownloadItem.ItemType.Video, fileName);

				item.videoHash = String.Empty;

				return;
			}
			UnifyDebugger.Message("Video file is available, continuing");
			loadingObj.SetActive(false);
		}

		// State must be PLAY before UpdateVideoMaterial so it takes the loading-texture and
		// playing-crop branch. The file path is set before SetTargetMaterial and Play.
		state = State.PLAY;
		imagePlay.texture = pauseButtonTexture;
		UpdateVideoMaterial();
		UpdateVideoFile();
		mediaPlayer.SetTargetMaterial(mainImage.gameObject);
		mediaPlayer.Play();

		// Each start reports INCOMPLETE access, then raises the name-based and C# events.
		// HideMeshes hides the play icon because the state is no longer STOP.
		TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
		RaiseEvent(evVideoStarted);
		RaiseEvent(videoStartedInvoker);
		HideMeshes();
		HideColliders();
	}

	[SuperTriggerAction(PauseVideoActionName, PauseVideoActionDesc)]
	public void PauseVideo()
	{
		// Only a playing video can be paused; the button goes back to the play texture.
		if (state != State.PLAY)
			return;				

		state = State.PAUSE;
		imagePlay.texture = playButtonTexture;
		mediaPlayer.Pause();

		RaiseEvent(evVideoPaused);
		RaiseEvent(videoPausedInvoker);
		HideMeshes();
		HideColliders();
	}

	[SuperTriggerAction(ResumeVideoActionName, ResumeVideoActionDesc)]
	public void ResumeVideo()
	{
		// Only a paused video resumes. The file path is not set again, so playback continues from
		// where the player stopped.
		if (state != State.PAUSE)
			return;		

		state = State.PLAY;
		imagePlay.texture = pauseButtonTexture;
		UpdateVideoMaterial();
		mediaPlayer.Resume();

		RaiseEvent(evVideoResumed);
		RaiseEvent(videoResumedInvoker);
		HideMeshes();
		HideColliders();
	}

	[SuperTriggerAction(ResetVideoActionName, ResetVideoActionDesc)]
	public void ResetVideo()
	{
		// Works from PLAY or PAUSE. Stopping clears both time counters and the seek time, and
		// reloading the path lets the next PlayVideo start from the beginning.
		if (state == State.STOP)
			return;						

		state = State.STOP;
		imagePlay.texture = playButtonTexture;
		mediaPlayer.Stop ();
		fallbackTimeCount = 0f;
		playTimeCount = 0f;
		this._seekTime = 0f;

		mediaPlayer.Load(GetLoadPathFromStorage());
		
		UpdateCursorPosition(0f);
		// With state now STOP, this shows the thumbnail with the crop rules for the stopped state.
		UpdateVideoMaterial();

		// Any range still marked as entered gets its exit event, so listeners see enter and exit
		// in pairs even when playback is cut short.
		for (var i = 0; i < ranges.Length; i++)
		{
			if (rangesCheck[i])
			{
				rangesCheck[i] = false;
				RaiseEvent(GetExitEventName(i));
			}
		}
		RaiseEvent(evVideoReseted);
		RaiseEvent(videoResetedInvoker);
		HideMeshes();
		HideColliders();
		forceRefresh2 = true;
	}

	/// <summary>
	/// Same file check as in Start; for storage modes other than Download, videoAvailable keeps its
	/// last value.
	/// </summary>
	void CheckVideoAvailbility(){
		// CHECKING IF IS AVAILABLE
		if (storageMode == StorageMode.Download) {
			var path = GetLoadPathFromStorage();

			if (IDEFileUtil.FileExists(path))
			{
				UnifyDebugger.Log("Video file exists");
				videoAvailable = true;
			}
			else
			{
				UnifyDebugger.Log("Video does not exist");
				videoAvailable = false;
			}
		}
	}
	#endregion

	#region properties
	/// <summary>
	/// Created in Awake and used by every action and by Update, so none of them may run before
	/// Awake.
	/// </summary>
	public PIMediaPlayer mediaPlayer { get; private set; }

	/// <summary>
	/// In the editor the raw videoPath is returned unchanged. Elsewhere the name is forced to .mp4
	/// and its base is passed through ComponentUtils.FormatString, so clips/Intro.mov becomes
	/// Intro.mp4 before the storage prefix is added.
	/// </summary>
	private string GetLoadPathFromStorage()
	{
		// Editor mode always uses the original location
		if (UnityEngine.Application.isEditor)
		{
			UnifyDebugger.Message("Editor: loading video from original path at " + videoPath);
			return videoPath;
		}

		var videoName = Path.GetFileName(videoPath);
		if (Path.GetExtension(videoPath) != ".mp4")
		{
			videoName = Path.GetFileNameWithoutExtension(videoPath) + ".mp4";
		}

		switch (storageMode)
		{
		case StorageMode.BuiltIn:
			UnifyDebugger.Message("(BuiltIn) Will call MediaPlayerCtrl.Load with path: " + "video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(videoName)) + Path.GetExtension(videoName));
			return "video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(videoName)) + Path.GetExtension(videoName);
		// Resolves under the app's persistent data folder and the package prefix, written as a
		// file URI, with a video subfolder.
		case StorageMode.Download:
			string downloadPath = "file://" + Application.persistentDataPath + "/" + AppController.CurrentPackage.data.prefix + "/video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(videoName)) + Path.GetExtension(videoName);
			UnifyDebugger.Message("(Download) Will call MediaPlayerCtrl.Load with path: " + downloadPath);
			return downloadPath;
		// Builds the URL from the remote base URL, the package prefix and the video folder.
		case StorageMode.OnDemand:
			UnifyDebugger.Message("(OnDemand) Will call MediaPlayerCtrl.Load with path: " + MasterData.m_sRemoteUrl + "/" + AppController.CurrentPackage.data.prefix + "/video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(videoName)) + Path.GetExtension(videoName));
			return MasterData.m_sRemoteUrl + "/" + AppController.CurrentPackage.data.prefix + "/video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(videoName)) + Path.GetExtension(videoName); 
		default:
			UnifyDebugger.Message("Failed to determine a path: returning empty");
			return string.Empty;
		}
	}

	/// <summary>
	/// Each access looks the button component up again with GetComponent; none of these lookups are
	/// cached.
	/// </summary>
	private SolnonexButtonBase buttonBackground { get { return mainImage.GetComponent<SolnonexButtonBase>(); } }
	private SolnonexButtonBase buttonPlayPause { get { return imagePlay.GetComponent<SolnonexButtonBase>(); } }
	private SolnonexButtonBase buttonStop { get { return imageStop.GetComponent<SolnonexButtonBase>(); } }
	private SolnonexButtonBase buttonPlayOverlay { get { return imagePlayOverlay.GetComponent<SolnonexButtonBase>(); } }

	/// <summary>
	/// Starts as STOP, and Start sets it to STOP again before any input is wired.
	/// </summary>
	private State state = State.STOP;
	#endregion

	#region Engine Callbacks
	protected override void Awake()
	{
		base.Awake();

		// Mode resolution happens only in builds. Package build modes other than BuiltIn and
		// Download are logged, and the video stays on InheritFromPackage, which later gives an
		// empty path.
		if (storageMode == StorageMode.InheritFromPackage && !UnityEngine.Application.isEditor)
		{
			if (AppController.CurrentPackage != null)
			{
				if (AppController.CurrentPackage.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.BuiltIn)
				{
					storageMode = StorageMode.BuiltIn;
				}
				else if (AppController.CurrentPackage.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.Download)
				{
					storageMode = StorageMode.Download;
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

		// The player is attached to the main image object, which PlayVideo also makes its target
		// material.
		mediaPlayer = PlatformManagerFactory.AddMediaPlayer(mainImage.gameObject);
		this.mediaPlayer.ReadyEvent += (object sender, System.EventArgs e) =>
		{
			if (playQueued)
			{
				playQueued = false;
				PlayVideo();
			}
		};
		
		// The player's own stop is handled as a finished video: the percentage is forced to 1,
		// COMPLETED is reported, the end events fire and the video resets.
		this.mediaPlayer.StopEvent += (object sender, System.EventArgs e) =>
		{
			_playPercentage = 1f;
			
			TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
			RaiseEvent(evVideoEnded);
			RaiseEvent(videoEndedInvoker);
			ResetVideo();
		};
	}

	protected override void Start()
	{
		base.Start();

		if (string.IsNullOrEmpty(this.videoPath))
		{
			UnifyDebugger.Message("Video path is null or empty.");
		}

		string path = GetLoadPathFromStorage();
		if (storageMode == StorageMode.Download) 
		{
			UnifyDebugger.Log("Start() on a 'Download' video");
			if (IDEFileUtil.FileExists(path))
			{
				UnifyDebugger.Log("Video file exists");
				videoAvailable = true;
			}
			else
			{
				UnifyDebugger.Log("Video does not exist");
				videoAvailable = false;
			}
		}
		
		// A missing LoadingQuad child leaves loadingObj unset.
		Transform lodingTransform = this.transform.FindChild("LoadingQuad");
		if (lodingTransform != null) {
			loadingObj = lodingTransform.gameObject;
		}
		UpdateVideoFile();
		mediaPlayer.SetLoop(loop);
		mediaPlayer.SetAutoPlay(autoPlay);
		this.state = State.STOP;
		// The seek bar gets a gesture for both touch start and touch movement, so dragging scrubs
		// continuously. The background, play button and overlay icon share the play toggle logic.
		var seekGesture = imageSeek.gameObject.AddComponent<MetaGesture>();
		seekGesture.TouchPointBegan += this.OnSeekTouch;
		seekGesture.TouchPointMoved += this.OnSeekTouch;
		this.buttonBackground.Activate += this.OnImageTouch;
		this.buttonPlayPause.Activate += this.OnPlayTouch;
		this.buttonPlayOverlay.Activate += this.OnPlayTouch;
		this.buttonStop.Activate += this.OnStopTouch;
		HideMeshes();

		// Set last, so a PlayVideo call made during any earlier step is still queued instead of
		// running half set up.
		startFinished = true;
	}

	// Update is called once per frame.
	void Update()
	{
		// A position of exactly 0 counts as still loading. For example, 15 s of zero position at
		// 60 frames per second ends playback, except in the web player, and the early return skips
		// all timing for that frame.
		if (state == State.PLAY)
		{
			if (mediaPlayer.GetSeekPosition() == 0)
			{
				fallbackTimeCount += Time.deltaTime;
				
				if (!Application.isWebPlayer && fallbackTimeCount >= totalLoadTimeout)
				{
					RaiseEvent(evVideoEnded);
					RaiseEvent(videoEndedInvoker);
					ResetVideo();
				}
				return;
			}

			// Both player values are in milliseconds. A position of 30000 in a 120000 ms video
			// gives 0.25, and a seek time of 0.25 × 120 = 30 s.
			fallbackTimeCount = 0f;
			playTimeCount += Time.deltaTime;
			_playTime = (playTimeCount);
			_playPercentage = (float)mediaPlayer.GetSeekPosition() / (float)mediaPlayer.GetDuration();
			this._seekTime = _playPercentage * (mediaPlayer.GetDuration() / 1000f);
			
			RaiseEvent(evTimeUpdated);
			RaiseEvent(timeUpdatedInvoker);
			UpdateCursorPosition(_playPercentage);

			// A range of (10, 20) matches positions from 10000 to 20000 ms inclusive. Enter and
			// exit each fire once per crossing because _rangesCheck remembers which side the
			// playhead was on.
			for (var i = 0; i < ranges.Length; i++)
			{
				if (mediaPlayer.GetSeekPosition() >= ranges[i].x * 1000f && mediaPlayer.GetSeekPosition() <= ranges[i].y * 1000f)
				{
					if (!rangesCheck[i])
					{
						rangesCheck[i] = true;
						RaiseEvent(GetEnterEventName(i));
					}
				}
				else
				{
					if (rangesCheck[i])
					{
						rangesCheck[i] = false;
						RaiseEvent(GetExitEventName(i));
					}
				}
			}

			// This fires once when the elapsed play time reaches the completion share of the
			// duration. For example, with 120000 ms and 0.9, it fires at 108 s of playing.
			// Approximately is checked as well, because the default share of 1 would otherwise be
			// missed when floating error leaves the summed play time slightly below the duration.
			if (!completedYet && ((playTimeCount * 1000) >= mediaPlayer.GetDuration() * completeVideoPercentage || Mathf.Approximately(playTimeCount * 1000, mediaPlayer.GetDuration() * completeVideoPercentage)))
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				completedYet = true;
				RaiseEvent(evVideoRegisteredComplete);
				RaiseEvent(videoRegisteredCompleteInvoker);
			}

			// The end is detected from summed frame time, not from the player's position. With
			// loop on, only the counter restarts, and the end events fire again on every pass;
			// without loop, the video resets.
			if ((playTimeCount * 1000) >= mediaPlayer.GetDuration())
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				_playPercentage = 1f;
				RaiseEvent(evVideoEnded);
				RaiseEvent(videoEndedInvoker);
				
				if (loop)
				{
					playTimeCount = 0;
				}
				else
				{
					ResetVideo();
				}
			}
		}
	} // Update ()

	/// <summary>
	/// Disabling the object pauses a playing video; in any other state PauseVideo returns at once.
	/// </summary>
	void OnDisable()
	{
		PauseVideo();
	}

	void OnApplicationPause(bool applicationPaused)
	{
		// Only the pause notification is handled, so the video stays paused when the application
		// comes back.
		if (applicationPaused)
		{
			PauseVideo();
		}
	}

	void OnDestroy()
	{
		// Releases the player's media when the component is destroyed.
		this.mediaPlayer.UnLoad();
	}
	#endregion

	#region Events Callbacks
	/// <summary>
	/// With useIcon on, tapping the background does not start a stopped video, leaving that to the
	/// overlay icon or the play button, but it still pauses and resumes.
	/// </summary>
	private void OnImageTouch(object sender, EventArgs e)
	{		
		switch (state)
		{
		case State.STOP:
			if (!useIcon)
			{
				PlayVideo();
			}
			break;
		case State.PLAY:
			PauseVideo();
			break;
		case State.PAUSE:
			ResumeVideo();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Shared by the play button and the overlay icon to cycle STOP to PLAY, PLAY to PAUSE and
	/// PAUSE to PLAY.
	/// </summary>
	private void OnPlayTouch(object sender, EventArgs e)
	{		
		switch (state)
		{
		case State.STOP:
			PlayVideo();
			break;
		case State.PLAY:
			PauseVideo();
			break;
		case State.PAUSE:
			ResumeVideo();
			break;
		default:
			break;
		}
	}

	private void OnStopTouch(object sender, EventArgs e)
	{		
		ResetVideo();
	}

	/// <summary>
	/// The touch is cast as a ray from the camera of the layer that owns the touch point. The hit's
	/// horizontal texture coordinate, from 0 at the left edge to 1 at the right, becomes the seek
	/// fraction.
	/// </summary>
	private void OnSeekTouch(object sender, MetaGestureEventArgs args)
	{
		var ray = args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position);
		RaycastHit hit;
		if(this.imageSeek.GetComponent<Collider>().Raycast(ray, out hit, float.MaxValue))
		{
			UpdateSeekPosition(hit.textureCoord.x);
		}
	}
	#endregion

	/// <summary>
	/// For example, index 0 gives Entered Range #0; eventsList and Update must build these names
	/// the same way.
	/// </summary>
	private string GetEnterEventName(int i)
	{
		return evRangeEnter + " #" + i;
	}

	private string GetExitEventName(int i)
	{
		return evRangeExited + " #" + i;
	}
	
	private void GoToCheckpoint(int n)
	{

	}
	

	private void UpdateVideoFile()
	{
		// An empty videoPath is passed as an empty string instead of a storage path, which in
		// builds would end in a folder name only.
		if (string.IsNullOrEmpty(this.videoPath))
		{
			mediaPlayer.SetFilePath(string.Empty);
		}
		else
		{
			mediaPlayer.SetFilePath(GetLoadPathFromStorage());
		}
	}
	
	private void UpdateVideoSize()
	{
		// Without cropping, the full video size is displayed; otherwise only the crop area, both
		// scaled by viewSize.
		var size = cropType == CropType.NO ? videoSize : cropSize;
		mainImage.currentSize = size * viewSize;
		
		// The bar sits right under the image: with an image 330 high and a bar 30 high, its centre
		// is 180 below the image centre.
		controlBar.localPosition = new Vector3(0f, - (mainImage.currentSize.y + imageBar.currentSize.y) / 2f + mainImage.transform.localPosition.y, controlBar.localPosition.z);
		imageBar.currentSize = new Vector2(mainImage.currentSize.x, imageBar.currentSize.y);
		// The seek bar takes the width left after the stop and play buttons minus 20. Stop sits at
		// the left edge, play just after it, and seek after play with a gap of 10, which leaves 10
		// at the right end.
		imageSeek.currentSize = new Vector2(mainImage.currentSize.x - imagePlay.currentSize.x - imageStop.currentSize.x - 20f, imageSeek.currentSize.y);

		imageStop.transform.localPosition = new Vector3(- (mainImage.currentSize.x - imageStop.currentSize.x) / 2f, 0f, imageStop.transform.localPosition.z);
		imagePlay.transform.localPosition = new Vector3(- (mainImage.currentSize.x - imagePlay.currentSize.x) / 2f + imageStop.currentSize.x, 0f, imagePlay.transform.localPosition.z);
		imageSeek.transform.localPosition = new Vector3(- (mainImage.currentSize.x - imageSeek.currentSize.x) / 2f + imageStop.currentSize.x + imagePlay.currentSize.x + 10f, 0f, imageSeek.transform.localPosition.z);
		UpdateCursorPosition(0f);
		
		// With the default 440×330 image, a border of 37 and UpperLeft, the icon centre goes to
		// (-183, 128) from the image centre. That puts a 74-wide icon flush with the left edge.
		var imageBorder = new Vector2(((mainImage.currentSize.x / 2f) - iconBorder), (mainImage.currentSize.y / 2f) - iconBorder);
		var imageOffset = Vector2.zero;
		switch (iconAnchor)
		{
		case TextAnchor.UpperLeft: 		imageOffset = new Vector2(- imageBorder.x, imageBorder.y); break;
		case TextAnchor.MiddleLeft: 	imageOffset = new Vector2(- imageBorder.x, 0f); break;
		case TextAnchor.LowerLeft: 		imageOffset = new Vector2(- imageBorder.x, -imageBorder.y); break;
		case TextAnchor.UpperCenter: 	imageOffset = new Vector2(0f, imageBorder.y); break;
		case TextAnchor.MiddleCenter: 	imageOffset = new Vector2(0f, 0f); break;
		case TextAnchor.LowerCenter: 	imageOffset = new Vector2(0f, -imageBorder.y); break;
		case TextAnchor.UpperRight: 	imageOffset = new Vector2(imageBorder.x, imageBorder.y); break;
		case TextAnchor.MiddleRight: 	imageOffset = new Vector2(imageBorder.x, 0f); break;
		case TextAnchor.LowerRight: 	imageOffset = new Vector2(imageBorder.x, -imageBorder.y); break;
		default: 						imageOffset = Vector2.zero;  break;
		}

		// The -10 on z keeps the icon in front of the video quad.
		imagePlayOverlay.transform.localPosition = this.mainImage.transform.localPosition + new Vector3(imageOffset.x, imageOffset.y, -10f);

		UpdateVideoMaterial();
	}
	
	private void UpdateVideoMaterial()
	{
		var tiling = new Vector2(1f, 1f);
		var offset = new Vector2(0f, 0f);		
		// Tiling is the crop share of the video and the offset centres it. A 220×330 crop of a
		// 440×330 video gives tiling (0.5, 1) and offset (0.25, 0), showing the middle half.
		tiling.x = cropSize.x / videoSize.x;
		tiling.y = cropSize.y / videoSize.y;
		offset.x = (1f - tiling.x) / 2f;
		offset.y = (1f - tiling.y) / 2f;

		if (state == State.STOP)
		{
			mainImage.texture = thumbnail;
			if (cropType == CropType.FRAMEANDTHUMBNAIL)
			{
				mainImage.tiling = tiling;
				mainImage.offset = offset;
			}
			else
			{
				mainImage.tiling = new Vector2(1f, 1f);
				mainImage.offset = new Vector2(0f, 0f);
			}
		}
		else
		{
			// While playing or paused, the loading texture is put on the image when enabled, and
			// the player draws into mainImage's material from PlayVideo on.
			if (showLoadingTexture)
			{
				mainImage.texture = loadingTexture;
			}
			
			if (cropType != CropType.NO)
			{
				mainImage.tiling = tiling;
				mainImage.offset = offset;
			}
			else
			{
				mainImage.tiling = new Vector2(1f, 1f);
				mainImage.offset = new Vector2(0f, 0f);
			}
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Workaround for a strange bug on IOS where the video is flipped in Y
			var tempSize = cropType == CropType.NO ? videoSize : cropSize;
			// A negative height flips the quad only while playing, and any other state restores
			// the positive height. Because UpdateVideoSize runs UpdateVideoMaterial last, it keeps
			// this flip.
			if (state == State.PLAY)
			{
				mainImage.currentSize = new Vector2(mainImage.currentSize.x, -(tempSize.y * viewSize));
			}
			else
			{
				mainImage.currentSize = new Vector2(mainImage.currentSize.x, tempSize.y * viewSize);
			}
		}
	}
	
	private void UpdateCursorPosition(float percentage)
	{
		// The cursor moves from the seek bar's left edge by its width times the percentage. A bar
		// centred at 50 and 300 wide puts the cursor at 50 for 0.5 and at -100 for 0.
		imageCursor.transform.localPosition = new Vector3(imageSeek.transform.localPosition.x - imageSeek.currentSize.x / 2f + imageSeek.currentSize.x * percentage, 0f, imageCursor.transform.localPosition.z);
	}
	
	private void UpdateSeekPosition(float percentage)
	{
		// Seeking is ignored unless playing. A fraction of 0.4 on a 120000 ms video seeks to 48000
		// ms.
		if (state == State.PLAY)
		{
			mediaPlayer.SeekTo(Mathf.FloorToInt(mediaPlayer.GetDuration() * percentage));
		}
	}
	
	#region BaseComponent Callbacks
	public override void Reset()
	{
		// Every image is reset before layout runs again, so UpdateVideoSize places the controls
		// from their reset sizes.
		base.Reset();
		this.mainImage.Reset();
		this.imagePlay.Reset();
		this.imageStop.Reset();
		this.imageBar.Reset();
		this.imageSeek.Reset();
		this.imageCursor.Reset();
		this.imagePlayOverlay.Reset();
		UpdateVideoSize();
	}

	public override string name { get { return "Video Inline"; } }

	public override void OnInstantiate()
	{
		// Resets the images like Reset does, but leaves layout alone.
		base.OnInstantiate();
		this.mainImage.Reset();
		this.imagePlay.Reset();
		this.imageStop.Reset();
		this.imageBar.Reset();
		this.imageSeek.Reset();
		this.imageCursor.Reset();
		this.imagePlayOverlay.Reset();
	}

	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}

	public override BoxCollider GetMainCollider()
	{
		// The as cast gives null when the main image's collider is not a BoxCollider, and
		// UpdateCollider would then fail.
		return mainImage.GetComponent<Collider>() as BoxCollider;
	}

	public override void UpdateCollider()
	{
		GetMainCollider().size = colliderScale;
	}

	public override Vector2 GetMainSize()
	{
		// The displayed size of the main image, scaled per axis by the base component's scale.
		return Vector2.Scale(mainImage.currentSize, scale);
	}

	public override void OnRevert()
	{
	}
	
	public override void OnCluster()
	{
	}

	protected override void HideColliders_Child()
	{
		// The background collider follows touchability alone. The control colliders also need
		// controls shown, and the icon collider needs useIcon and the STOP state.
		mainImage.GetComponent<Collider>().enabled = this.touchableInHierarchy;
		imageSeek.GetComponent<Collider>().enabled = this.touchableInHierarchy && !hideControls;
		imagePlay.GetComponent<Collider>().enabled = this.touchableInHierarchy && !hideControls;
		imageStop.GetComponent<Collider>().enabled = this.touchableInHierarchy && !hideControls;
		imagePlayOverlay.GetComponent<Collider>().enabled = this.touchableInHierarchy && this.useIcon && this.state == State.STOP;
	}
	
	protected override void HideMeshes()
	{
		// Uses the same rules as HideColliders_Child, but with visibility in place of
		// touchability.
		mainImage.GetComponent<Renderer>().enabled = this.visibleInHierarchy;
		imageBar.GetComponent<Renderer>().enabled = this.visibleInHierarchy && !hideControls;
		imagePlay.GetComponent<Renderer>().enabled = this.visibleInHierarchy && !hideControls;
		imageStop.GetComponent<Renderer>().enabled = this.visibleInHierarchy && !hideControls;
		imageSeek.GetComponent<Renderer>().enabled = this.visibleInHierarchy && !hideControls;
		imageCursor.GetComponent<Renderer>().enabled = this.visibleInHierarchy && !hideControls;
		imagePlayOverlay.GetComponent<Renderer>().enabled = this.visibleInHierarchy && this.useIcon && this.state == State.STOP;
	}

	public override Dictionary<string,  System.Action> actionsList
	{
		get
		{
			// Built once on first access by copying the base actions and adding the four playback
			// actions, and the same dictionary is returned after that.
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, System.Action>(base.actionsList);
				_actionsList.Add(PlayVideoActionName, this.PlayVideo);
				_actionsList.Add(ResumeVideoActionName, this.ResumeVideo);
				_actionsList.Add(PauseVideoActionName, this.PauseVideo);
				_actionsList.Add(ResetVideoActionName, this.ResetVideo);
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
				// Built once on first access. Range events are added for the ranges present at
				// that moment, so ranges added later get no entries.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				_eventsList.Add(evVideoStarted, null);
				_eventsList.Add(evVideoPaused, null);
				_eventsList.Add(evVideoReseted, null);
				_eventsList.Add(evVideoResumed, null);
				_eventsList.Add(evVideoEnded, null);
				_eventsList.Add(evVideoRegisteredComplete, null);
				_eventsList.Add(evTimeUpdated, null);
				
				for (var i = 0; i < this.ranges.Length; i++)
				{
					_eventsList.Add(GetEnterEventName(i), null);
					_eventsList.Add(GetExitEventName(i), null);
				}
			}
			return _eventsList;
		}
	}
	#endregion
}

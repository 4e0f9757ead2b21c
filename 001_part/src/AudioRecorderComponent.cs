/*
 * Records microphone audio into WAV files kept in a per-component folder and plays them back, or a
 * default clip, through a hidden child AudioComponent. Actions such as StartRecording,
 * StopRecording and PlayAudio move currentState between STOPPED, RECORDING, PLAYING, PAUSED and
 * LOADING, while the child component's events set the playback states. Recording and playback
 * transitions refresh the shown texture and raise the matching event, both by name and through its
 * invoker. StopRecording trims the microphone clip to the elapsed time, caches it and saves it.
 * PlayAudio reuses the active clip or loads the mode's file in a coroutine, queuing play until
 * loading ends, and in OVERWRITEBYPAGE mode a page change swaps in that page's cached clip.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO;

/// <summary>
/// Audio recorder component.
/// CAUTION: unused AudioClip files remain stored in the component's persistent folder as record_{X}.wav.
/// </summary>
public class AudioRecorderComponent : BaseComponent
{
	const string sizePropertyName = "Size";
	const string sizePropertyDesc = "Description for the <b>Size</b> property.";
	const string defaultAudioPropertyName = "Default Audio";
	const string defaultAudioPropertyDesc = "Description for the <b>Default Audio</b> property.";
	const string stoppedTexturePropertyName = "Stopped Texture";
	const string stoppedTexturePropertyDesc = "Description for the <b>Stopped Texture</b> property.";
	const string recordingTexturePropertyName = "Recording Texture";
	const string recordingTexturePropertyDesc = "Description for the <b>Recording Texture</b> property.";
	const string playingTexturePropertyName = "Playing Texture";
	const string playingTexturePropertyDesc = "Description for the <b>Playing Texture</b> property.";
	const string pausedTexturePropertyName = "Paused Texture";
	const string pausedTexturePropertyDesc = "Description for the <b>Paused Texture</b> property.";
	const string maxRecordTimePropertyName = "Max Record Time";
	const string maxRecordTimePropertyDesc = "Description for the <b>Max Record Time</b> property.";
	const string recorderModePropertyName = "Recorder Mode";
	const string recorderModePropertyDesc = "Description for the <b>Recorder Mode</b> property.";

	const string startRecordingActionName = "Start Recording";
	const string startRecordingActionDesc = "Description for the <b>Start Recording</b> action.";
	const string stopRecordingActionName = "Stop Recording";
	const string stopRecordingActionDesc = "Description for the <b>Stop Recording</b> action.";
	const string playAudioActionName = "Play Audio";
	const string playAudioActionDesc = "Description for the <b>Play Audio</b> action.";
	const string pauseAudioActionName = "Pause Audio";
	const string pauseAudioActionDesc = "Description for the <b>Pause Audio</b> action.";
	const string resumeAudioActionName = "Resume Audio";
	const string resumeAudioActionDesc = "Description for the <b>Resume Audio</b> action.";
	const string stopAudioActionName = "Stop Audio";
	const string stopAudioActionDesc = "Description for the <b>Stop Audio</b> action.";
	const string togglePlayStopActionName = "Toggle Play/Stop";
	const string togglePlayStopActionDesc = "Description for the <b>Toggle Play/Stop</b> action.";
	const string togglePlayPauseActionName = "Toggle Play/Pause";
	const string togglePlayPauseActionDesc = "Description for the <b>Toggle Play/Pause</b> action.";
	const string toggleAudioSourceActionName = "Toggle Audio Source";
	const string toggleAudioSourceActionDesc = "Description for the <b>Toggle Audio Source</b> action.";
	const string setDefaultAudioActionName = "Load Default Audio";
	const string setDefaultAudioActionDesc = "Description for the <b>Load Default Audio</b> action.";
	const string setRecordedAudioActionName = "Load Recorded Audio";
	const string setRecordedAudioActionDesc = "Description for the <b>Load Recorded Audio</b> action.";
	const string deleteActiveRecordActionName = "Delete Active Record";
	const string deleteActiveRecordActionDesc = "Description for the <b>Delete Active Record</b> action.";

	const string startedRecordingEventName = "Started Recording";
	const string startedRecordingEventDesc = "Description for the <b>Started Recording</b> event.";
	const string stoppedRecordingEventName = "Stopped Recording";
	const string stoppedRecordingEventDesc = "Description for the <b>Stopped Recording</b> event.";
	const string startedPlaybackEventName = "Started Playback";
	const string startedPlaybackEventDesc = "Description for the <b>Started Playback</b> event.";
	const string stoppedPlaybackEventName = "Stopped Playback";
	const string stoppedPlaybackEventDesc = "Description for the <b>Stopped Playback</b> event.";
	const string finishedPlaybackEventName = "Finished Playback";
	const string finishedPlaybackEventDesc = "Description for the <b>Finished Playback</b> event.";
	const string pausedPlaybackEventName = "Paused Playback";
	const string pausedPlaybackEventDesc = "Description for the <b>Paused Playback</b> event.";
	const string resumedPlaybackEventName = "Resumed Playback";
	const string resumedPlaybackEventDesc = "Description for the <b>Resumed Playback</b> event.";
	const string loadedDefaultEventName = "Loaded Default Audio";
	const string loadedDefaultEventDesc = "Description for the <b>Loaded Default Audio</b> event.";
	const string loadedRecordingEventName = "Loaded Recording Audio";
	const string loadedRecordingEventDesc = "Description for the <b>Loaded Recording Audio</b> event.";

	/// <summary>
	/// Serialized backing fields for the properties below, hidden from the inspector so they are
	/// edited through the SuperTrigger property attributes instead.
	/// </summary>
	[HideInInspector][SerializeField] Vector2 _size = new Vector2(128, 128);
	[HideInInspector][SerializeField] Texture _stoppedTexture;
	[SerializeField][HideInInspector] Texture _recordingTexture;
	[HideInInspector][SerializeField] Texture _playingTexture;
	[SerializeField][HideInInspector] Texture _pausedTexture;

	[HideInInspector][SerializeField] AudioClip _defaultAudio;

	/// <summary>
	/// Also the length in seconds of the clip that Microphone.Start allocates, and the limit Update
	/// enforces, so a recording can never hold more than this many seconds.
	/// </summary>
	[HideInInspector][SerializeField] int _maxRecordTime = 30; // in sec
	/// <summary>
	/// Chooses how StopRecording, PlayAudio and DeleteActiveRecord build the file name, and whether
	/// Awake subscribes to page changes; the subscription is decided once in Awake, so changing the
	/// mode later does not add or remove it.
	/// </summary>
	[SerializeField][HideInInspector] RecorderMode _recorderMode;

	[SuperTriggerProperty(sizePropertyName, sizePropertyDesc)]
	public Vector2 size {
		get { return _size; }
		// Pushes the new size to the image before storing it, so the displayed image and the saved
		// value stay in step.
		set { Vector2 val = value; mainImage.currentSize = val; _size = val; }
	}

	[SuperTriggerProperty(defaultAudioPropertyName, defaultAudioPropertyDesc)]
	public AudioClip defaultAudio {
		get { return _defaultAudio; } 
		set { _defaultAudio = value; }
	}

	[SuperTriggerProperty(stoppedTexturePropertyName, stoppedTexturePropertyDesc)]
	public Texture stoppedTexture {
		get { return _stoppedTexture; }
		// Only the stopped texture is applied at once; the other state textures are stored and
		// shown later by UpdateTexture when the state changes.
		set { _stoppedTexture = value; mainImage.texture = value; }
	}

	[SuperTriggerProperty(recordingTexturePropertyName, recordingTexturePropertyDesc)]
	public Texture recordingTexture {
		get { return _recordingTexture; }
		set { _recordingTexture = value; }
	}

	[SuperTriggerProperty(playingTexturePropertyName, playingTexturePropertyDesc)]
	public Texture playingTexture {
		get { return _playingTexture; }
		set { _playingTexture = value; }
	}

	[SuperTriggerProperty(pausedTexturePropertyName, pausedTexturePropertyDesc)]
	public Texture pausedTexture {
		get { return _pausedTexture; }
		set { _pausedTexture = value; }
	}

	[SuperTriggerProperty(maxRecordTimePropertyName, maxRecordTimePropertyDesc)]
	public int maxRecordTime
	{
		get { return _maxRecordTime; }
		set { _maxRecordTime = value; }
	}

	[SuperTriggerProperty(recorderModePropertyName, recorderModePropertyDesc)]
	public RecorderMode recorderMode
	{
		get { return _recorderMode; }
		set { _recorderMode = value; }
	}

	public enum RecorderMode
	{
		OVERWRITE = 0, // 1 file per audio component
		MULTIPLE, // infinite files per audio component
		OVERWRITEBYPAGE, // 1 file per page
	};
	/// <summary>
	/// Internal state machine; LOADING is set only while LoadWavCoroutine fetches a file, and
	/// PlayAudio, StartRecording and OnLocationOpen all check it before acting.
	/// </summary>
	enum RecorderStates
	{
		RECORDING = 0,
		PLAYING,
		PAUSED,
		STOPPED,
		LOADING
	};

#region Events & Invokers
	/// <summary>
	/// Each event below has a public static name and a private invoker delegate; the code always
	/// raises both together, first RaiseEvent with the name, then RaiseEvent with the invoker.
	/// </summary>
	public static readonly string evStartedRecording = startedRecordingEventName;
	[SuperTriggerEvent(startedRecordingEventName, startedRecordingEventDesc)]
	public event EventHandler<EventArgs> startedRecordingEvent {
		add { startedRecordingInvoker += value; }
		remove { startedRecordingInvoker -= value; }
	}
	EventHandler<EventArgs> startedRecordingInvoker;

	public static readonly string evStoppedRecording = stoppedRecordingEventName;
	[SuperTriggerEvent(stoppedRecordingEventName, stoppedRecordingEventDesc)]
	public event EventHandler<EventArgs> stoppedRecordingEvent {
		add { stoppedRecordingInvoker += value; }
		remove { stoppedRecordingInvoker -= value; }
	}
	EventHandler<EventArgs> stoppedRecordingInvoker;

	public static readonly string evStartedPlayback = startedPlaybackEventName;
	[SuperTriggerEvent(startedPlaybackEventName, startedPlaybackEventDesc)]
	public event EventHandler<EventArgs> startedPlaybackEvent {
		add { startedPlaybackInvoker += value; }
		remove { startedPlaybackInvoker -= value; }
	}
	EventHandler<EventArgs> startedPlaybackInvoker;

	public static readonly string evStoppedPlayback = stoppedPlaybackEventName;
	[SuperTriggerEvent(stoppedPlaybackEventName, stoppedPlaybackEventDesc)]
	public event EventHandler<EventArgs> stoppedPlaybackEvent {
		add { stoppedPlaybackInvoker += value; }
		remove { stoppedPlaybackInvoker -= value; }
	}
	EventHandler<EventArgs> stoppedPlaybackInvoker;

	public static readonly string evFinishedPlayback = finishedPlaybackEventName;
	[SuperTriggerEvent(finishedPlaybackEventName, finishedPlaybackEventDesc)]
	public event EventHandler<EventArgs> finishedPlaybackEvent {
		add { finishedPlaybackInvoker += value; }
		remove { finishedPlaybackInvoker -= value; }
	}
	EventHandler<EventArgs> finishedPlaybackInvoker;

	public static readonly string evPausedPlayback = pausedPlaybackEventName;
	[SuperTriggerEvent(pausedPlaybackEventName, pausedPlaybackEventDesc)]
	public event EventHandler<EventArgs> pausedPlaybackEvent {
		add { pausedPlaybackInvoker += value; }
		remove { pausedPlaybackInvoker -= value; }
	}
	EventHandler<EventArgs> pausedPlaybackInvoker;

	public static readonly string evResumedPlayback = resumedPlaybackEventName;
	[SuperTriggerEvent(resumedPlaybackEventName, resumedPlaybackEventDesc)]
	public event EventHandler<EventArgs> resumedPlaybackEvent {
		add { resumedPlaybackInvoker += value; }
		remove { resumedPlaybackInvoker -= value; }
	}
	EventHandler<EventArgs> resumedPlaybackInvoker;

	public static readonly string evLoadedDefault = loadedDefaultEventName;
	[SuperTriggerEvent(loadedDefaultEventName, loadedDefaultEventDesc)]
	public event EventHandler<EventArgs> loadedDefaultEvent {
		add { loadedDefaultInvoker += value; }
		remove { loadedDefaultInvoker -= value; }
	}
	EventHandler<EventArgs> loadedDefaultInvoker;

	public static readonly string evLoadedRecording = loadedRecordingEventName;
	[SuperTriggerEvent(loadedRecordingEventName, loadedRecordingEventDesc)]
	public event EventHandler<EventArgs> loadedRecordingEvent {
		add { loadedRecordingInvoker += value; }
		remove { loadedRecordingInvoker -= value; }
	}
	EventHandler<EventArgs> loadedRecordingInvoker;
#endregion

	/// <summary>
	/// Falls back to "Editor" when no package is open, so recordings made outside a package land in
	/// their own folder.
	/// </summary>
	string notebookPrefix { get { return (AppController.CurrentPackage == null)? "Editor" : AppController.CurrentPackage.data.prefix; } }
	/// <summary>
	/// Builds persistentDataPath/UserData/&lt;prefix&gt;/Toolbox/AudioRecorder/&lt;guid&gt;/,
	/// ending in a slash so callers can append a file name directly.
	/// </summary>
	string componentPersistentFolder
	{	
		get {
			return Application.persistentDataPath + "/UserData/" + notebookPrefix + "/Toolbox/AudioRecorder/" + guid + "/"; 
   		}
	}

	public Image3D mainImage = null;

	/// AUDIO COMPONENT is used for playback only
	public AudioComponent audioComponentPrefab;

	/// <summary>
	/// Child created in Start; every playback action forwards to it, so those actions must not run
	/// before Start.
	/// </summary>
	AudioComponent audioComponent;

	/// <summary>
	/// timeRecordStart is compared against Time.time in Update and StopRecording to measure the
	/// elapsed recording.
	/// </summary>
	float timeRecordStart = 0.0f;
	float timePlayStart = 0.0f;
	float clipTime = 0.0f;

	/// <summary>
	/// Clip that PlayAudio plays; null means the recorded file must be loaded from disk first.
	/// </summary>
	AudioClip currentActiveClip;
	bool togglePlay = false;
	bool togglePause = false;

	/// <summary>
	/// True only when SetDefaultAudio found a non-null default clip; ToggleAudioSource switches on
	/// it.
	/// </summary>
	bool playingDefault = false;

	/// <summary>
	/// Flags set while a load is in progress and consumed at the end of LoadWavCoroutine, unload
	/// first, so a page change during loading cancels a queued play.
	/// </summary>
	bool playQueued = false;
	bool unloadQueued = false;
	RecorderStates currentState;

	/// <summary>
	/// File names in the component folder; it starts with every file found there in Awake and grows
	/// by one per StopRecording, so in MULTIPLE mode its count drives the next index.
	/// </summary>
	List<String> filesRecordedList;

	/// <summary>
	/// Clips keyed by clip name, filled by StopRecording and LoadWavCoroutine, and read by
	/// OnLocationOpen to swap back to a page's clip without reloading it.
	/// </summary>
	Dictionary<string, AudioClip> masterPageLoadedClips; 

	#region init
	protected override void Awake()
	{
		base.Awake();

		this.filesRecordedList = new List<string>();
		// CreateDirectory does nothing if the folder exists, so GetFiles below never fails on a
		// first run.
		Directory.CreateDirectory(this.componentPersistentFolder);

		var foundFiles = Directory.GetFiles(this.componentPersistentFolder);
		foreach (var file in foundFiles)
			this.filesRecordedList.Add(Path.GetFileName(file));

		this.masterPageLoadedClips = new Dictionary<string, AudioClip>();

		// Page-change tracking only matters in OVERWRITEBYPAGE mode; OnDestroy removes the handler
		// under the same test.
		if (recorderMode == RecorderMode.OVERWRITEBYPAGE && AppController.instance != null)
			AppController.instance.LocationOpen += OnLocationOpen;
	}

	protected override void Start()
	{
		base.Start();

		togglePlay = true;
		togglePause = true;

		// The child is parented here and kept invisible and untouchable, so the recorder's own
		// image is the only thing the user sees and taps.
		this.audioComponent = GameObject.Instantiate(audioComponentPrefab) as AudioComponent;
		this.audioComponent.transform.parent = this.transform;
		this.audioComponent.transform.localPosition = Vector3.zero;
		this.audioComponent.OnInstantiate();
		this.audioComponent.identifier = this.identifier + "_AudioComponent";
		
		this.audioComponent.visibleSelf = false;
		this.audioComponent.touchableSelf = false;
		this.audioComponent.isRestrict = true;
		
		// Single throws unless exactly one audio group from the XML has the MFX default name, so
		// Start fails if that group is missing or duplicated.
		this.audioComponent.audioGroup = (from @group in AudioManagerFileUtil.ReadXML()
		                                        where @group.name == AudioManager.defaultGroupNameMFX
		                                        select @group).Single();

		// These handlers are the only place PAUSED is set and the only place the stopped and
		// finished playback events are raised; the Pause, Resume and Stop actions just forward to
		// the child and rely on them.
		audioComponent.audioStartedEvent += new EventHandler<EventArgs>((sender, args) =>
		{
			this.currentState = RecorderStates.PLAYING;
			this.UpdateTexture();
			this.RaiseEvent(AudioRecorderComponent.evStartedPlayback);
			this.RaiseEvent(startedPlaybackInvoker);
		});

		audioComponent.audioPausedEvent += new EventHandler<EventArgs>((sender, args) =>
		{
			this.currentState = RecorderStates.PAUSED;
			this.UpdateTexture();
			this.RaiseEvent(AudioRecorderComponent.evPausedPlayback);
			this.RaiseEvent(pausedPlaybackInvoker);
		});

		audioComponent.audioResumedEvent += new EventHandler<EventArgs>((sender, args) =>
		{
			this.currentState = RecorderStates.PLAYING;
			this.UpdateTexture();
			this.RaiseEvent(AudioRecorderComponent.evResumedPlayback);
			this.RaiseEvent(resumedPlaybackInvoker);
		});

		audioComponent.audioResetedEvent += new EventHandler<EventArgs>((sender, args) =>
		{
			this.currentState = RecorderStates.STOPPED;
			this.UpdateTexture();
			this.RaiseEvent(AudioRecorderComponent.evStoppedPlayback);
			this.RaiseEvent(stoppedPlaybackInvoker);
		});

		audioComponent.audioEndedEvent += new EventHandler<EventArgs>((sender, args) =>
		{
			this.currentState = RecorderStates.STOPPED;
			this.UpdateTexture();
			this.RaiseEvent(AudioRecorderComponent.evFinishedPlayback);
			this.RaiseEvent(finishedPlaybackInvoker);
		});

		// The recorder starts in STOPPED, the one state from which PlayAudio and StartRecording
		// can proceed.
		currentState = RecorderStates.STOPPED;
	}
	#endregion

	void Update()
	{
		// Stops once elapsed time reaches maxRecordTime; e.g. with 30 s, a recording started at
		// Time.time 10.0 stops on the first frame at or after 40.0, matching the end of the
		// microphone buffer.
		if (this.currentState == RecorderStates.RECORDING && Time.time - this.timeRecordStart >= maxRecordTime)
		{
			this.StopRecording();
		}
	}

	void OnDestroy()
	{
		if (recorderMode == RecorderMode.OVERWRITEBYPAGE && AppController.instance != null)
			AppController.instance.LocationOpen -= OnLocationOpen;
	}

	/// <summary>
	/// On a page open, active playback or recording is ended first; during LOADING the whole
	/// handling is deferred and LoadWavCoroutine calls this handler again when the load finishes.
	/// </summary>
	void OnLocationOpen(object sender, LocationOpenEventArgs args)
	{
		if (args.State == LocationOpenEventArgs.LocationOpenState.OPENED)
		{
			if (currentState == RecorderStates.PLAYING || currentState == RecorderStates.PAUSED)
				StopAudio();
			else if (currentState == RecorderStates.RECORDING)
				StopRecording();
			else if (currentState == RecorderStates.LOADING)
			{
				unloadQueued = true;
				return;
			}

			// Only a loaded clip is swapped: it becomes the new page's cached clip, e.g. location
			// "a/b" looks up "record_a_b.wav", or null so PlayAudio loads the file.
			if (currentActiveClip != null) // got some memory to save!
			{
				string filename = "record_" + AppController.CurrentLocation.Replace("/", "_") + ".wav";
				if (this.masterPageLoadedClips.ContainsKey(filename))
				{
					currentActiveClip = this.masterPageLoadedClips[filename];
				}
				else
				{
					currentActiveClip = null;
				}
			}
		}
	}

	IEnumerator GetMicrophonePermission()
	{
		// The coroutine resumes after the user answers the system prompt; StartRecording is
		// retried only when access was granted.
		yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
		if (Application.HasUserAuthorization(UserAuthorization.Microphone))
			this.StartRecording();
	}

	[SuperTriggerAction(startRecordingActionName, startRecordingActionDesc)]
	public void StartRecording()
	{
		// Without permission the request is shown first and the coroutine calls StartRecording
		// again only if permission was granted, so a refusal does not start another request.
		if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
		{
			StartCoroutine(GetMicrophonePermission());
			return;
		}
		
		// Recording may start from STOPPED or PAUSED; RECORDING, PLAYING and LOADING ignore the
		// call.
		if (this.currentState != RecorderStates.STOPPED && this.currentState != RecorderStates.PAUSED)
			return;

		// Records from the default device (null), without looping, into a clip of maxRecordTime
		// seconds at 8000 Hz.
		this.currentActiveClip = Microphone.Start(null, false, maxRecordTime, 8000);
		this.timeRecordStart = Time.time;
		this.currentState = RecorderStates.RECORDING;
		this.RaiseEvent(AudioRecorderComponent.evStartedRecording);
		this.RaiseEvent(startedRecordingInvoker);
		this.UpdateTexture();
	}

	[SuperTriggerAction(stopRecordingActionName, stopRecordingActionDesc)]
	public void StopRecording()
	{
		if (this.currentState != RecorderStates.RECORDING)
			return;

		// Ends the microphone only when it is still running; when Update stops at the time limit,
		// the buffer has already been filled.
		if (Microphone.IsRecording(null) && currentActiveClip != null)
			Microphone.End(null);

		if (currentActiveClip != null)
		{
			string filename = String.Empty;

			switch(this.recorderMode)
			{
			case RecorderMode.OVERWRITE:
				filename = "record_0.wav"; break;
			case RecorderMode.MULTIPLE:
				filename = "record_" + this.filesRecordedList.Count + ".wav"; break;
			case RecorderMode.OVERWRITEBYPAGE:
				// Without an AppController the page number stands in for the location, e.g. page 3
				// gives "record_page_3.wav".
				filename = "record_" + (AppController.instance != null ? AppController.CurrentLocation.Replace("/", "_") : "page_" + this.pageNum) + ".wav"; break;
			}
			
			float stoppedRecordTime = Time.time - this.timeRecordStart;
			// Samples per second of the microphone clip; e.g. a 30 s clip at 8000 Hz holds 240000
			// samples, giving 8000.
			float samplesFrequency = (float)this.currentActiveClip.samples / this.currentActiveClip.length;
			
			// Keeps only what was recorded; stopping after 2.5 s at 8000 samples per second copies
			// 20000 samples from the start of the buffer.
			float[] savedSamples = new float[(int)(stoppedRecordTime * samplesFrequency)];
			currentActiveClip.GetData(savedSamples, 0);
			
			// The trimmed copy is mono at 8000 Hz and named after the file, which is the key
			// OnLocationOpen later looks up in masterPageLoadedClips.
			this.currentActiveClip = AudioClip.Create(filename, (int)(stoppedRecordTime * samplesFrequency), 1, 8000, false, false);
			this.currentActiveClip.SetData(savedSamples, 0);

			// A later recording under the same page name replaces the cached clip.
			this.masterPageLoadedClips[this.currentActiveClip.name] = this.currentActiveClip;

			this.SaveWav(filename, this.currentActiveClip);
			// The name is appended even when the file already exists, as in OVERWRITE mode, so
			// repeated recordings add repeated entries and raise the MULTIPLE index.
			this.filesRecordedList.Add(filename);
		}
		else
		{
			UnifyDebugger.LogError("AudioRecorder: Stopped recording but AudioClip is null", this.gameObject);
		}

		this.currentState = RecorderStates.STOPPED;
		this.RaiseEvent(AudioRecorderComponent.evStoppedRecording);
		this.RaiseEvent(stoppedRecordingInvoker);
		this.UpdateTexture();
	}

	[SuperTriggerAction(playAudioActionName, playAudioActionDesc)]
	public void PlayAudio()
	{
		// A call during loading only marks the play as queued; the state test below then returns,
		// and LoadWavCoroutine replays the call when done.
		if (currentState == RecorderStates.LOADING)
			playQueued = true;
		
		if (currentState != RecorderStates.STOPPED)
			return;

		if (this.currentActiveClip == null)
		{
			string filename = String.Empty;
			
			switch(this.recorderMode)
			{
			case RecorderMode.OVERWRITE:
				filename = "record_0.wav"; break;
			case RecorderMode.MULTIPLE:
				// Plays the newest index, count minus one; e.g. with three listed files it picks
				// record_2.wav, and with none it still asks for record_0.wav.
				filename = "record_" + (this.filesRecordedList.Count > 0? this.filesRecordedList.Count - 1 : 0) + ".wav"; break;
			case RecorderMode.OVERWRITEBYPAGE:
				filename = "record_" + (AppController.instance != null ? AppController.CurrentLocation.Replace("/", "_") : "page_" + this.pageNum) + ".wav"; break;
			}
			
			// Playback is deferred: loading sets LOADING, and the queued flag makes
			// LoadWavCoroutine call PlayAudio again, this time with a clip in hand.
			if (this.filesRecordedList.Contains(filename))
			{
				playQueued = true;
				this.LoadWav(filename);
			}
			else
			{
				UnifyDebugger.LogError("AudioRecorder: could not find file at path \"" + this.componentPersistentFolder + filename + "\"", this.gameObject);
			}
		}
		else
		{
			if (this.currentActiveClip == null)
				currentActiveClip = defaultAudio;

			// PLAYING is set here as well as in the child's started handler, so the state is
			// already correct before that event arrives.
			this.audioComponent.audioClip = currentActiveClip;
			this.audioComponent.PlayAudio();
			this.currentState = RecorderStates.PLAYING;
			this.UpdateTexture();
		}	
	}

	[SuperTriggerAction(pauseAudioActionName, pauseAudioActionDesc)]
	public void PauseAudio()
	{
		this.audioComponent.PauseAudio();
	}

	[SuperTriggerAction(resumeAudioActionName, resumeAudioActionDesc)]
	public void ResumeAudio()
	{
		this.audioComponent.ResumeAudio();
	}

	[SuperTriggerAction(stopAudioActionName, stopAudioActionDesc)]
	public void StopAudio()
	{
		this.audioComponent.ResetAudio();
	}

	[SuperTriggerAction(togglePlayStopActionName, togglePlayStopActionDesc)]
	public void TogglePlayStop()
	{
		// Only STOPPED and PLAYING respond; in PAUSED, RECORDING or LOADING the toggle does
		// nothing.
		if (this.currentState == RecorderStates.STOPPED)
			this.PlayAudio();
		else if (this.currentState == RecorderStates.PLAYING)
			this.StopAudio();
	}

	[SuperTriggerAction(togglePlayPauseActionName, togglePlayPauseActionDesc)]
	public void TogglePlayPause()
	{
		// Only PLAYING and PAUSED respond, and the state changes later through the child's paused
		// and resumed handlers.
		if (this.currentState == RecorderStates.PLAYING)
			this.PauseAudio();
		else if (this.currentState == RecorderStates.PAUSED)
			this.ResumeAudio();
	}

	[SuperTriggerAction(toggleAudioSourceActionName, toggleAudioSourceActionDesc)]
	public void ToggleAudioSource()
	{
		// Alternates between the default clip and the recorded file, based on which one was loaded
		// last.
		if (this.playingDefault)
			this.SetRecordedAudio();
		else
			this.SetDefaultAudio();
	}

	[SuperTriggerAction(setDefaultAudioActionName, setDefaultAudioActionDesc)]
	public void SetDefaultAudio()
	{
		// Playback is stopped before the clip is swapped, so the child never keeps playing the old
		// clip.
		this.StopAudio();
		this.currentActiveClip = this.defaultAudio;	
		this.playingDefault = (this.currentActiveClip != null);

		// If no default clip is set, the active clip becomes null and the recorded-audio event is
		// raised, since PlayAudio will then load the file.
		this.RaiseEvent(this.playingDefault ? AudioRecorderComponent.evLoadedDefault : AudioRecorderComponent.evLoadedRecording);
		this.RaiseEvent(this.playingDefault ? loadedDefaultInvoker : loadedRecordingInvoker);
	}

	[SuperTriggerAction(setRecordedAudioActionName, setRecordedAudioActionDesc)]
	public void SetRecordedAudio()
	{
		this.StopAudio();
		// Clearing the clip makes the next PlayAudio load the mode's file from disk instead of
		// reusing memory.
		this.currentActiveClip = null;
		this.playingDefault = false;
	
		this.RaiseEvent(AudioRecorderComponent.evLoadedRecording);
		this.RaiseEvent(loadedRecordingInvoker);
	}

	[SuperTriggerAction(deleteActiveRecordActionName, deleteActiveRecordActionDesc)]
	public void DeleteActiveRecord()
	{
		// Nothing is deleted unless a clip is active; the file name is chosen exactly as PlayAudio
		// chooses it.
		if (this.currentActiveClip == null)
			return;

		string filename = String.Empty;
		
		switch(this.recorderMode)
		{
		case RecorderMode.OVERWRITE:
			filename = "record_0.wav"; break;
		case RecorderMode.MULTIPLE:
			filename = "record_" + (this.filesRecordedList.Count > 0? this.filesRecordedList.Count - 1 : 0) + ".wav"; break;
		case RecorderMode.OVERWRITEBYPAGE:
			filename = "record_" + (AppController.instance != null ? AppController.CurrentLocation.Replace("/", "_") : "page_" + this.pageNum) + ".wav"; break;
		}

		string filepath = this.componentPersistentFolder + filename;
		// The clip and list entry are cleared only when the file was found on disk.
		if (File.Exists(filepath))
		{
			File.Delete(filepath);
			this.currentActiveClip = null;
			this.filesRecordedList.Remove(filename);
		}
	}

//////////////////////
#region saving/loading
	private bool SaveWav(string filename, AudioClip clip)
	{
		// Returns false without writing when there is no clip or on the web player.
		if (clip == null || Application.isWebPlayer)
			return false;

		string filepath = this.componentPersistentFolder + filename;
		UnifyDebugger.Log("AudioRecorder: Saving audio file to path \"" + filepath + "\"");
  		
		// Makes sure the component folder still exists before the stream is created.
		Directory.CreateDirectory(Path.GetDirectoryName(filepath));

		// StartCoroutine runs ConvertAndWrite up to its first yield, by which it has written the
		// whole file, so the using block may dispose the stream right after.
		using (var fileStream = AudioRecorderFileUtil.CreateEmpty(filepath))
		{
			this.StartCoroutine(AudioRecorderFileUtil.ConvertAndWrite(fileStream, clip));
		}
		
		return true;
  	}

	private void LoadWav(string filename)
	{
		// LOADING is set before the coroutine starts, so play and record calls during the load are
		// held back or ignored.
		this.currentState = RecorderStates.LOADING;

		if (!Application.isWebPlayer)
			this.StartCoroutine(LoadWavCoroutine(filename));
	}

	IEnumerator LoadWavCoroutine(string filename)
	{
		string sFilePath = this.componentPersistentFolder + filename;
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) 
			sFilePath = "file://" + sFilePath;
		else 
			sFilePath = "file:/" + sFilePath;

		UnifyDebugger.Log("AudioRecorder: Loading record at path \"" + sFilePath + "\"");

		WWW www = new WWW(sFilePath);
		yield return www;

		// On error the state returns to STOPPED with no clip and no loaded event; the queued flags
		// below are still checked.
		if (!string.IsNullOrEmpty(www.error))
		{
			UnifyDebugger.LogError(www.error);
			this.currentActiveClip = null;
			this.currentState = RecorderStates.STOPPED;
			yield break;
		}
		else
		{
			this.currentActiveClip = www.GetAudioClip(false);
			// Waits frame by frame until the clip is ready, so PlayAudio never gets a clip that
			// cannot play yet.
			while (!currentActiveClip.isReadyToPlay)
				yield return new WaitForEndOfFrame();

			// An entry already in the cache is kept, unlike StopRecording, which replaces it.
			if (!this.masterPageLoadedClips.ContainsKey(this.currentActiveClip.name))
				this.masterPageLoadedClips.Add(this.currentActiveClip.name, this.currentActiveClip);

			this.currentState = RecorderStates.STOPPED;
			this.RaiseEvent(AudioRecorderComponent.evLoadedRecording);
			this.RaiseEvent(loadedRecordingInvoker);
		}

		if (unloadQueued)
		{
			UnifyDebugger.Log("AudioRecorder: Unloading queued command");
			unloadQueued = false;
			playQueued = false;
			// Replays the deferred page change with synthesized OPENED arguments; playQueued was
			// cleared just above, so the play request is dropped.
			OnLocationOpen(null, new LocationOpenEventArgs(LocationOpenEventArgs.LocationOpenState.OPENED, String.Empty, String.Empty));
		}

		if (playQueued)
		{
			UnifyDebugger.Log("AudioRecorder: Playing queued command");
			playQueued = false;
			this.PlayAudio();
		}
	}
#endregion

	void UpdateTexture()
	{
		// LOADING and any null texture leave the image unchanged, so it keeps showing the previous
		// state's texture.
		Texture tex = null;
		switch(this.currentState)
		{
		case RecorderStates.STOPPED:
			tex = this.stoppedTexture; break;
		case RecorderStates.PLAYING:
			tex = this.playingTexture; break;
		case RecorderStates.PAUSED:
			tex = this.pausedTexture; break;
		case RecorderStates.RECORDING:
			tex = this.recordingTexture; break;
		}

		if (tex != null)
			this.mainImage.texture = tex;
	}

	#region Reset, revert etc
	public override void Reset()
	{
		this.mainImage.Reset();
	}

	public override string name
	{
		get { return "Audio Recorder"; }
	}

	/// <summary>
	/// Resets the image, then runs OnCluster, which is empty here.
	/// </summary>
	public override void OnInstantiate()
	{
		base.OnInstantiate();

		this.mainImage.Reset();
		this.OnCluster();
	}

	public override Texture GetMainTexture()
	{
		return this.mainImage.texture;
	}

	/// <summary>
	/// Returns null because the recorder has no collider of its own.
	/// </summary>
	public override BoxCollider GetMainCollider()
	{
		return null;
	}

	public override Vector2 GetMainSize()
	{
		return this.mainImage.currentSize;
	}

	public override void OnRevert()
	{
		this.mainImage.Reset();
	}

	public override void OnCluster()
	{}
	#endregion

	protected override void HideColliders_Child()
	{}

	protected override void HideMeshes()
	{
		// The image renderer follows visibleInHierarchy, which is how the component is shown or
		// hidden.
		this.mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
	}

	public override void UpdateCollider()
	{}

	public override Dictionary<string, Action> actionsList
	{
		get {
			// Built once on first access by copying the base actions and adding the twelve
			// recorder actions; Dictionary.Add throws if the base list already holds one of these
			// names.
			if (_actionsList == null)
			{
				_actionsList = new System.Collections.Generic.Dictionary<string, Action>(base.actionsList);
				_actionsList.Add(startRecordingActionName, StartRecording);
				_actionsList.Add(stopRecordingActionName, StopRecording);
				_actionsList.Add(playAudioActionName, PlayAudio);
				_actionsList.Add(pauseAudioActionName, PauseAudio);
				_actionsList.Add(resumeAudioActionName, ResumeAudio);
				_actionsList.Add(stopAudioActionName, StopAudio);
				_actionsList.Add(togglePlayStopActionName, TogglePlayStop);
				_actionsList.Add(togglePlayPauseActionName, TogglePlayPause);
				_actionsList.Add(toggleAudioSourceActionName, ToggleAudioSource);
				_actionsList.Add(setDefaultAudioActionName, SetDefaultAudio);
				_actionsList.Add(setRecordedAudioActionName, SetRecordedAudio);
				_actionsList.Add(deleteActiveRecordActionName, DeleteActiveRecord);
			}
			
			return _actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get {
			if (_eventsList == null)
			{
				// Built once from the base list, with each event name mapped to a null handler.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				// Every event raised by the recorder is registered in this list.
				_eventsList.Add(evStartedRecording, null);
				_eventsList.Add(evFinishedPlayback, null);
				_eventsList.Add(evStoppedRecording, null);
				_eventsList.Add(evStartedPlayback, null);
				_eventsList.Add(evStoppedPlayback, null);
				_eventsList.Add(evPausedPlayback, null);
				_eventsList.Add(evResumedPlayback, null);
				_eventsList.Add(evLoadedDefault, null);
				_eventsList.Add(evLoadedRecording, null);
			}
			
			return _eventsList;
		}
	}

}

/*
 * Drives an audio player widget whose play, pause, resume and reset actions forward to the shared
 * AudioManager under this component's guid. Each action records a three-value state, refreshes the
 * button textures and raises both string-named and SuperTrigger events. While in PLAY, Update
 * advances an elapsed-seconds counter by frame time and drives the progress bar and time label
 * from it. On reaching the clip length it either wraps to zero when looping, or raises the end
 * events and resets. Start must run before the buttons respond, and the enable and disable hooks
 * start or pause playback from the autoPlay and autoPause flags and the audio group type.
 */
using UnityEngine;
using System;
using TouchScript;
using Object = UnityEngine.Object;
using System.Collections.Generic;

public class AudioComponent : BaseComponent {
    /// <summary>
    /// These names are raised through RaiseEvent(string) and used as keys in eventsList; each
    /// matches the display name of the SuperTrigger event of the same kind.
    /// </summary>
    public static readonly string evAudioStarted = "Audio Started";
    public static readonly string evAudioPaused = "Audio Paused";
    public static readonly string evAudioReseted = "Audio Reseted";
    public static readonly string evAudioResumed = "Audio Resumed";
    public static readonly string evAudioEnded = "Audio Ended";
    static List<AudioComponent> currentActivePodcasts = new List<AudioComponent>();

    #region SuperTrigger
    const string audioClipPropertyName = "Audio Clip";
    const string audioClipPropertyDesc = "Description for the <b>Audio Clip</b> property.";
    [SerializeField]
    [HideInInspector]
    AudioClip _audioClip;
    const string loopPropertyName = "Loop";
    const string loopPropertyDesc = "Description for the <b>Loop</b> property.";
    [SerializeField]
    [HideInInspector]
    bool _loop;
    const string acceleratePropertyName = "Accelerate";
    const string acceleratePropertyDesc = "Description for the <b>Accelerate</b> property.";
    [SerializeField]
    [HideInInspector]
    bool _accelerate = false;
    const string animatedPropertyName = "Animated";
    const string animatedPropertyDesc = "Description for the <b>Animated</b> property.";
    [HideInInspector]
    [SerializeField]
    bool _animated = true;
    const string autoPlayPropertyName = "Auto Play";
    const string autoPlayPropertyDesc = "Description for the <b>Auto Play</b> property.";
    [SerializeField]
    [HideInInspector]
    bool _autoPlay = false;
    const string autoPausePropertyName = "Auto Pause";
    const string autoPausePropertyDesc = "Description for the <b>Auto Pause</b> property.";
    [SerializeField]
    [HideInInspector]
    bool _autoPause;
    const string animTimePropertyName = "Animation Time";
    const string animTimePropertyDesc = "Description for the <b>Animation Time</b> property.";
    [HideInInspector]
    [SerializeField]
    float _animTime = 0.3f;
    const string volumePropertyName = "Volume";
    const string volumePropertyDesc = "Description for the <b>Volume</b> property.";
    [SerializeField]
    [HideInInspector]
    float _volume = 1;
    const string singlePropertyName = "Single";
    const string singlePropertyDesc = "Description for the <b>Single</b> property.";
    [HideInInspector]
    [SerializeField]
    bool _single = true;
    const string mutePropertyName = "Mute";
    const string mutePropertyDesc = "Description for the <b>Mute</b> property.";
    [SerializeField]
    [HideInInspector]
    bool _mute = false;
    [SerializeField]
    [HideInInspector]
    AudioGroup _audioGroup;
    const string easeTypePropertyName = "Ease Type";
    const string easeTypePropertyDesc = "Description for the <b>Ease Type</b> property.";
    [HideInInspector]
    [SerializeField]
    iTween.EaseType _easeType = iTween.EaseType.easeOutQuad;
    const string playAudioActionName = "Play Audio";
    const string playAudioActionDesc = "Description for the <b>Play Audio</b> action.";
    const string pauseAudioActionName = "Pause Audio";
    const string pauseAudioActionDesc = "Description for the <b>Pause Audio</b> action.";
    const string resumeAudioActionName = "Resume Audio";
    const string resumeAudioActionDesc = "Description for the <b>Resume Audio</b> action.";
    const string resetAudioActionName = "Reset Audio";
    const string resetAudioActionDesc = "Description for the <b>Reset Audio</b> action.";
    const string muteAudioActionName = "Mute Audio";
    const string muteAudioActionDesc = "Description for the <b>Mute Audio</b> action.";
    const string unmuteAudioActionName = "Unmute Audio";
    const string unmuteAudioActionDesc = "Description for the <b>Unmute Audio</b> action.";
    const string audioStartedEventName = "Audio Started";
    const string audioStartedEventDesc = "Description for the <b>Audio Started</b> event.";
    /// <summary>
    /// Each public event only forwards subscriptions to a private delegate, which the action
    /// methods hand to RaiseEvent.
    /// </summary>
    [SuperTriggerEvent(audioStartedEventName, audioStartedEventDesc)] public event EventHandler<EventArgs> audioStartedEvent { add { audioStartedInvoker += value; } remove { audioStartedInvoker -= value; } }
    event EventHandler<EventArgs> audioStartedInvoker;
    const string audioPausedEventName = "Audio Paused";
    const string audioPausedEventDesc = "Description for the <b>Audio Paused</b> event.";
    [SuperTriggerEvent(audioPausedEventName, audioPausedEventDesc)] public event EventHandler<EventArgs> audioPausedEvent { add { audioPausedInvoker += value; } remove { audioPausedInvoker -= value; } }
    event EventHandler<EventArgs> audioPausedInvoker;
    const string audioResetedEventName = "Audio Reseted";
    const string audioResetedEventDesc = "Description for the <b>Audio Reseted</b> event.";
    [SuperTriggerEvent(audioResetedEventName, audioResetedEventDesc)] public event EventHandler<EventArgs> audioResetedEvent { add { audioResetedInvoker += value; } remove { audioResetedInvoker -= value; } }
    event EventHandler<EventArgs> audioResetedInvoker;
    const string audioResumedEventName = "Audio Resumed";
    const string audioResumedEventDesc = "Description for the <b>Audio Resumed</b> event.";
    [SuperTriggerEvent(audioResumedEventName, audioResumedEventDesc)] public event EventHandler<EventArgs> audioResumedEvent { add { audioResumedInvoker += value; } remove { audioResumedInvoker -= value; } }
    event EventHandler<EventArgs> audioResumedInvoker;
    const string audioEndedEventName = "Audio Ended";
    const string audioEndedEventDesc = "Description for the <b>Audio Ended</b> event.";
    [SuperTriggerEvent(audioEndedEventName, audioEndedEventDesc)] public event EventHandler<EventArgs> audioEndedEvent { add { audioEndedInvoker += value; } remove { audioEndedInvoker -= value; } }
    event EventHandler<EventArgs> audioEndedInvoker;
    [SuperTriggerProperty(audioClipPropertyName, audioClipPropertyDesc)]
    public AudioClip audioClip { get { return _audioClip; } set { _audioClip = value; UpdateTimeString(0); } }
    [SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]
    public bool loop { get { return _loop; } set { _loop = value; UpdateTextures(); } }
    [SuperTriggerProperty(acceleratePropertyName, acceleratePropertyDesc)]
    public bool accelerate { get { return _accelerate; } set { _accelerate = value; UpdateTextures(); } }
    [SuperTriggerProperty(animatedPropertyName, animatedPropertyDesc)]
    public bool animated { get { return _animated; } set { _animated = value; } }
    [SuperTriggerProperty(autoPlayPropertyName, autoPlayPropertyDesc)]
    public bool autoPlay { get { return _autoPlay; } set { _autoPlay = value; } }
    [SuperTriggerProperty(autoPausePropertyName, autoPausePropertyDesc)]
    public bool autoPause { get { return _autoPause; } set { _autoPause = value; } }
    [SuperTriggerProperty(animTimePropertyName, animTimePropertyDesc)]
    public float animTime { get { return _animTime; } set { _animTime = Mathf.Max(value, 0.1f); } }
    [SuperTriggerProperty(volumePropertyName, volumePropertyDesc)]
    public float volume {
        get { return _volume; }
        set {
            _volume = value;
            // Before Start assigns audioSource, a new volume is only stored; afterwards it is also
            // pushed to the AudioVolumeUtil on the source object, which must exist there.
            if(audioSource != null)
                audioSource.GetComponent<AudioVolumeUtil>().UpdateVolume(value);
        }
    }
    [SuperTriggerProperty(singlePropertyName, singlePropertyDesc)]
    public bool single { get { return _single; } set { _single = value; } }
    [SuperTriggerProperty(mutePropertyName, mutePropertyDesc)]
    public bool mute {
        get {
            return _mute;
        }
        set {
            _mute = value;
            // As with volume, the change reaches the source only once Start has fetched it.
            if(audioSource != null)
                audioSource.GetComponent<AudioVolumeUtil>().UpdateVolume(value);
        }
    }
    /// <summary>
    /// Chooses which source Start fetches, and whether the clip loops and is paused on disable;
    /// unlike its neighbours it carries no SuperTrigger attribute.
    /// </summary>
    public AudioGroup audioGroup { get { return _audioGroup; } set { _audioGroup = value; } }
    [SuperTriggerProperty(easeTypePropertyName, easeTypePropertyDesc)]
    public iTween.EaseType easeType { get { return _easeType; } set { _easeType = value; } }
    [SuperTriggerAction(playAudioActionName, playAudioActionDesc)]
    public void PlayAudio() {
        // With no clip nothing happens. Otherwise the body slides to showPos in local space over
        // animTime if animated, the clip starts under this guid, the state becomes PLAY and the
        // access state is reported as incomplete; Update reports completed at the natural end.
        if(audioClip == null)
            return;
        if(animated)
            iTween.MoveTo(body, iTween.Hash("position", showPos, "islocal", true, "time", animTime, "easetype", easeType));
        AudioManager.instance.Play(guid, volume, audioClip, audioGroup);
        state = State.PLAY;
        UpdateTextures();
        TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
        // The string event is raised before the SuperTrigger delegate, and every action keeps this
        // order.
        RaiseEvent(evAudioStarted);
        RaiseEvent(audioStartedInvoker);
    }
    [SuperTriggerAction(pauseAudioActionName, pauseAudioActionDesc)]
    public void PauseAudio() {
        if(audioClip == null)
            return;
        // Pausing keeps timeCount, so ResumeAudio continues the progress from where it stopped.
        AudioManager.instance.Pause(guid);
        state = State.PAUSE;
        UpdateTextures();
        RaiseEvent(evAudioPaused);
        RaiseEvent(audioPausedInvoker);
    }
    [SuperTriggerAction(resumeAudioActionName, resumeAudioActionDesc)]
    public void ResumeAudio() {
        if(audioClip == null)
            return;
        // Resume issues the same Play call as PlayAudio but skips the slide and the access event;
        // it does not check that the state was PAUSE.
        AudioManager.instance.Play(guid, volume, audioClip, audioGroup);
        state = State.PLAY;
        UpdateTextures();
        RaiseEvent(evAudioResumed);
        RaiseEvent(audioResumedInvoker);
    }
    [SuperTriggerAction(resetAudioActionName, resetAudioActionDesc)]
    public void ResetAudio() {
        // Returns everything to the start: state STOP, empty bar, 00:00 label, zeroed counter and,
        // if animated, the body sliding back to hidePos.
        if(audioClip == null)
            return;
        if(animated)
            iTween.MoveTo(body, iTween.Hash("position", hidePos, "islocal", true, "time", animTime, "easetype", easeType));
        AudioManager.instance.Stop(guid);
        state = State.STOP;
        SetProgress(0);
        UpdateTimeString(0);
        UpdateTextures();
        timeCount = 0;
        RaiseEvent(evAudioReseted);
        RaiseEvent(audioResetedInvoker);
    }
    [SuperTriggerAction(muteAudioActionName, muteAudioActionDesc)]
    public void MuteAudio() {
        mute = true;
    }
    [SuperTriggerAction(unmuteAudioActionName, unmuteAudioActionDesc)]
    public void UnmuteAudio() {
        mute = false;
    }
    #endregion

    /// <summary>
    /// Looked up on every access, so each use costs a GetComponent call on its image.
    /// </summary>
    SolnonexButtonBase buttonPlayStop { get { return imagePlayStop.GetComponent<SolnonexButtonBase>(); } }
    SolnonexButtonBase buttonPause { get { return imagePause.GetComponent<SolnonexButtonBase>(); } }
    SolnonexButtonBase buttonLoop { get { return imageLoop.GetComponent<SolnonexButtonBase>(); } }
    SolnonexButtonBase buttonSpeed { get { return imageSpeed.GetComponent<SolnonexButtonBase>(); } }

    /// <summary>
    /// Scene references set in the inspector; body is the part that slides between hidePos and
    /// showPos.
    /// </summary>
    public GameObject body;
    public GameObject progressBar;
    public TextMesh timeMesh;
    public Image3D imagePlayStop;
    public Image3D imagePause;
    public Image3D imageLoop;
    public Image3D imageSpeed;

    public Image3D imageBackground;
    public Image3D imageBackground2;
    public Image3D imageProgressEmpty;
    public Image3D imageProgressFill;


    /// <summary>
    /// Texture pairs for the four buttons; UpdateTextures picks one of each pair from state, loop
    /// and accelerate.
    /// </summary>
    public Texture texPlayOn;

    public Texture texPlayOff;

    public Texture texPauseOn;

    public Texture texPauseOff;

    public Texture texLoopOn;

    public Texture texLoopOff;

    public Texture texSpeedOn;

    public Texture texSpeedOff;

    public enum State { PLAY, PAUSE, STOP }
    /// <summary>
    /// Starts at STOP and is changed only by the four playback actions.
    /// </summary>
    State state = State.STOP;
    readonly Vector3 showPos = Vector3.zero;
    /// <summary>
    /// When hidden, the body sits 410 local units to the left of showPos.
    /// </summary>
    readonly Vector3 hidePos = new Vector3(-410, 0, 0);
    /// <summary>
    /// Elapsed seconds built by adding frame time in Update; it is read from the audio source only
    /// when OnEnable resyncs it.
    /// </summary>
    public float timeCount = 0;
    float progress;
    AudioSource audioSource;

    public bool isPlaying {
        // Paused counts as not playing.
        get { return state == State.PLAY; }
    }
    protected override void Awake() {
        base.Awake();
    }
    // Use this for initialization
    protected override void Start() {
        base.Start();
        // 초기에 Hidden Position에 위치시킨다.	
        if(animated)
            body.transform.localPosition = hidePos;
        // Fetches the source AudioManager keeps for this guid and group, then attaches or reuses
        // one AudioComponentUtil on its object and points it at this component.
        audioSource = AudioManager.instance.GetAudioSource(guid, audioGroup);
        AudioComponentUtil u = audioSource.gameObject.GetComponent<AudioComponentUtil>();
        if(u == null)
            u = audioSource.gameObject.AddComponent<AudioComponentUtil>();
        u.audioComponent = this;
        // Loop is forced from the group here, overriding any serialized value: BGM and BGS groups
        // loop, while every other group and no group do not.
        if(audioGroup != null)
            loop = (audioGroup.groupType == AudioManager.SoundType.BGM) || audioGroup.groupType == AudioManager.SoundType.BGS;
        else
            loop = false;
        // The button handlers are wired only here, so the controls do nothing before Start has
        // run.
        buttonPlayStop.Activate += OnPlayStopButtonPress;
        buttonPause.Activate += OnPauseButtonPress;
        buttonLoop.Activate += OnLoopButtonPress;
        buttonSpeed.Activate += OnSpeedButtonPress;
        if(isGrouped) {
            // Picks a local z that is at least one world unit after the background's z scale; with
            // lossyScale.z of 0.001 this gives 1000, while for scales of 0.002 or more the 500
            // floor wins.
            float minZoffset = 1.0f / imageBackground.transform.lossyScale.z;
            imageBackground.transform.localPosition = new Vector3(191.5f, 0, Mathf.Max(minZoffset, 500));
        }
    }
    void OnEnable() {
        // On re-enable while playing, the counter resyncs to the source's playback position. On
        // first activation Unity calls this before Start, so autoPlay can start the clip before
        // audioSource is fetched; PlayAudio does not read audioSource.
        if(isPlaying) {
            timeCount = audioSource.time;
        } else if(autoPlay) {
            PlayAudio();
        }
    }
    void OnDisable() {
        // autoPause pauses any playing clip, whatever its group.
        if(autoPause) {
            if(state == State.PLAY)
                PauseAudio();
        }
        // Playing clips outside the BGM and BGS groups are always paused on disable, whatever
        // autoPause says. A clip that autoPause already paused is not paused again. A
        // component with no group is not paused by this branch.
        if(state == State.PLAY && audioGroup != null && audioGroup.groupType != AudioManager.SoundType.BGM && audioGroup.groupType != AudioManager.SoundType.BGS) {
            PauseAudio();
        }
    }
    void Update() {
        if(state == State.PLAY) {
            timeCount += Time.deltaTime;
            // Progress is elapsed time over clip length: 60 s into a 120 s clip gives 0.5, which
            // SetProgress uses as the bar's x scale.
            progress = timeCount / audioClip.length;
            // When looping, the counter wraps to 0 but the bar is still set from the value reached
            // this frame. Otherwise the end events fire before ResetAudio, so listeners see Audio
            // Ended followed by Audio Reseted.
            if(progress >= 1) {
                if(loop)
                    timeCount = 0;
                else {
                    TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
                    RaiseEvent(evAudioEnded);
                    RaiseEvent(audioEndedInvoker);
                    ResetAudio();
                }
            }
            SetProgress(progress);
            UpdateTimeString(timeCount);
        }
    }
    void OnPlayStopButtonPress(object sender, EventArgs e) {
        // From PLAY or PAUSE the play/stop button resets, and from STOP it plays.
        switch(state) {
            case State.PLAY:
            case State.PAUSE:
                ResetAudio();
                break;
            case State.STOP:
                PlayAudio();
                break;
        }
    }
    void OnPauseButtonPress(object sender, EventArgs e) {
        // From STOP the pause button does nothing.
        switch(state) {
            case State.PLAY: {
                PauseAudio();
            }
            break;
            case State.PAUSE: {
                ResumeAudio();
            }
            break;
        }
    }
    void OnLoopButtonPress(object sender, EventArgs e) {
        // The loop and speed toggles are ignored when there is no clip.
        if(audioClip == null)
            return;
        loop = !loop;
    }
    void OnSpeedButtonPress(object sender, EventArgs e) {
        if(audioClip == null)
            return;
        accelerate = !accelerate;
    }
    void UpdateTextures() {
        // The play image is lit whenever the clip is not stopped, so it stays lit while paused;
        // the pause image is lit only in PAUSE.
        imagePlayStop.texture = state != State.STOP ? texPlayOn : texPlayOff;
        imagePause.texture = state != State.PAUSE ? texPauseOff : texPauseOn;
        imageLoop.texture = !loop ? texLoopOff : texLoopOn;
        imageSpeed.texture = !accelerate ? texSpeedOff : texSpeedOn;
    }
    public override void UpdateCollider() {

    }
    void UpdateTimeString(float secondsElapsed) {
        if(audioClip == null)
            return;
        // Only whole seconds are shown, truncated, so 75.9 s reads 01:15. Only the Minutes and
        // Seconds parts of each TimeSpan are printed, so a 3725 s clip shows its length as 02:05.
        TimeSpan timeElapsed = new TimeSpan(0, 0, (int)secondsElapsed);
        TimeSpan timeLength = new TimeSpan(0, 0, (int)audioClip.length);
        timeMesh.text = string.Format("{0:00}:{1:00} / {2:00}:{3:00}", timeElapsed.Minutes, timeElapsed.Seconds, timeLength.Minutes, timeLength.Seconds);
    }
    void SetProgress(float progress) {
        // Scales the bar on x only; 0 empties it, 1 fills it, and values above 1 pass through
        // unchanged.
        progressBar.transform.localScale = new Vector3(progress, 1, 1);
    }
    public override void Reset() {
        // After the base reset, the textures are redrawn from the current state. When grouped, the
        // play/stop image's effect, if present, takes its mask from the first group, and the
        // background gets the same z offset as in Start.
        base.Reset();
        UpdateTextures();
        if(isGrouped) {
            ImageEfxBehaviour efx = imagePlayStop.GetComponent<ImageEfxBehaviour>();
            if(efx != null)
                efx.maskWindow = GetFirstGroup().GetComponent<GroupComponentMaxBoundMask>();
            float minZoffset = 1.0f / imageBackground.transform.lossyScale.z;
            imageBackground.transform.localPosition = new Vector3(191.5f, 0, Mathf.Max(minZoffset, 500));
        }
    }
    public override string name {
        get { return "Audio"; }
    }

    public override void OnInstantiate() {
        // The eight images are reset before Reset runs, so the texture update and group
        // adjustments there act on freshly reset images.
        base.OnInstantiate();
        imagePlayStop.Reset();
        imagePause.Reset();
        imageLoop.Reset();
        imageSpeed.Reset();

        imageBackground.Reset();
        imageBackground2.Reset();
        imageProgressEmpty.Reset();
        imageProgressFill.Reset();
        Reset();
    }

    public override Vector2 GetMainSize() {
        // Scaling a zero vector always yields zero, so this reports no size.
        return Vector2.Scale(Vector2.zero, scale);
    }
    public override BoxCollider GetMainCollider() {
        return null;
    }

    /// <summary>
    /// Resets the same eight images as OnInstantiate but does not call Reset, so textures and group
    /// positioning are not reapplied here.
    /// </summary>
    public override void OnRevert() {
        imagePlayStop.Reset();
        imagePause.Reset();
        imageLoop.Reset();
        imageSpeed.Reset();
        imageBackground.Reset();
        imageBackground2.Reset();
        imageProgressEmpty.Reset();
        imageProgressFill.Reset();
    }

    public override void OnCluster() {

    }
    protected override void HideColliders_Child() {
        // Only the four buttons and two backgrounds have their colliders switched; the progress
        // images and time label are left alone.
        imagePlayStop.GetComponent<Collider>().enabled = touchableInHierarchy;
        imagePause.GetComponent<Collider>().enabled = touchableInHierarchy;
        imageLoop.GetComponent<Collider>().enabled = touchableInHierarchy;
        imageSpeed.GetComponent<Collider>().enabled = touchableInHierarchy;
        imageBackground.GetComponent<Collider>().enabled = touchableInHierarchy;
        imageBackground2.GetComponent<Collider>().enabled = touchableInHierarchy;
    }
    protected override void HideMeshes() {
        // Every visual part, including the time label and both progress images, follows
        // visibleInHierarchy.
        timeMesh.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imagePlayStop.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imagePause.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageLoop.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageSpeed.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageBackground.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageBackground2.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageProgressEmpty.GetComponent<Renderer>().enabled = visibleInHierarchy;
        imageProgressFill.GetComponent<Renderer>().enabled = visibleInHierarchy;
    }

    #region NodeCanvas

    /// <summary>
    /// Return the available actions by name
    /// </summary>
    public override Dictionary<string, Action> actionsList {
        get {
            // Built once and cached: the base actions are copied and the six audio actions added.
            // Dictionary.Add throws if the base list already holds one of these names, and later
            // changes to the base list are not picked up.
            if(_actionsList == null) {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(playAudioActionName, PlayAudio);
                _actionsList.Add(pauseAudioActionName, PauseAudio);
                _actionsList.Add(resumeAudioActionName, ResumeAudio);
                _actionsList.Add(resetAudioActionName, ResetAudio);
                _actionsList.Add(muteAudioActionName, MuteAudio);
                _actionsList.Add(unmuteAudioActionName, UnmuteAudio);
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// Return the available events by name
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            // The five audio events are registered by name with null handlers. As with
            // actionsList, the result is cached after the first call, and Add throws on a name
            // already in the base list.
            if(_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                _eventsList.Add(evAudioStarted, null);
                _eventsList.Add(evAudioPaused, null);
                _eventsList.Add(evAudioReseted, null);
                _eventsList.Add(evAudioResumed, null);
                _eventsList.Add(evAudioEnded, null);
            }
            return _eventsList;
        }
    }
    #endregion

    #region Inspector

    public int editorSelectedIndex = 0;
    #endregion
}

using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//Class based in ISubComponent, it has all properties that the audio component will inherit.
public class UIAudioComponent : BaseComponent
{
    #region Properties Names & Descriptions
    //Component property's names and descriptions
    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the component";

    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the component";

    private const string audioClipPropertyName = "Audio Clip";
    private const string audioClipPropertyDesc = "The audio clip to be played";

    private const string mutePropertyName = "Mute";
    private const string mutePropertyDesc = "Whether or not the audio is muted";

    private const string volumePropertyName = "Volume";
    private const string volumePropertyDesc = "The volume at which the audio will be played";

    private const string loopPropertyName = "Loop";
    private const string loopPropertyDesc = "Whether the audio will restart after it finishes";

    private const string skinPropertyName = "Skin";
    private const string skinPropertyDesc = "Light, Dark ou Custom";
    
    private const string backgroundColorPropertyName = "Background Color";
    private const string backgroundColorPropertyDesc = "Background color for custom skin";
    
    private const string foregroundColorPropertyName = "Foreground Color";
    private const string foregroundColorPropertyDesc = "Foreground color for custom skin";
    
    private const string accentColorPropertyName = "Accent Color";
    private const string accentColorPropertyDesc = "Accent color for custom skin";

    private const string autoPlayPropertyName = "Auto Play";
    private const string autoPlayPropertyDesc = "Play when loaded";
    private const string autoPausePropertyName = "Auto Pause";
    private const string autoPausePropertyDesc = "Pause when unloaded0000000000000";

    #endregion

    #region Actions & Events Names & Descriptions

    //Component action's names and descriptions
    private const string playAudioActionName = "Play Audio";
    private const string playAudioActionDesc = "Play the audio";
    private const string pauseAudioActionName = "Pause Audio";
    private const string pauseAudioActionDesc = "Pause the audio";
    private const string stopAudioActionName = "Stop Audio";
    private const string stopAudioActionDesc = "Stop the audio";
    private const string muteAudioActionName = "Mute Audio";
    private const string muteAudioActionDesc = "Mute the audio";
    private const string unmuteAudioActionName = "Unmute Audio";
    private const string unmuteAudioActionDesc = "Unmute the audio";

    //Component event's names and descriptions
    private const string startedPlayingEventName = "Started Playing";
    private const string startedPlayingEventDesc = "Event called when audio clip starts playing";
    private const string pausedEventName = "Audio Paused";
    private const string pausedEventDesc = "Event called when audio clip is paused";
    private const string finishedPlayingEventName = "Finished Playing";
    private const string finishedPlayingEventDesc = "Event called when audio clip finishes playing";
    private const string audioStoppedEventName = "Audio Clip Stopped";
    private const string audioStoppedEventDesc = "Event called when audio clip is stopped";

    #endregion

    public RectTransform canvasRect; //Caching RectTransform that is used as an usability tool to make the collider fit the image on unity editor (between sessions)

    public Button playButton; //Caching play button
    public Button stopButton; //Caching stop button
    public Text timeLabel; //Caching time label
    public Slider progressBar; //Caching progress bar

    public Image backgroundImage; //Background image
    public Image sliderBackground; //Slider background image
    public Image sliderFill; //Slider fill image

    public LayoutGroup layoutGroup; //Layout with horizontal group
    public LayoutElement playButtonLayoutElement; //Play button layout element
    public LayoutElement stopButtonLayoutElement; //Stop button layout element
    public LayoutElement sliderLayoutElement; //Slider layout element
    public LayoutElement textLayoutElement; //Text label layout element

    public Sprite playSprite; //Play button image
    public Sprite pauseSprite; //Pause button image

    public BoxCollider col; //Collider caching - used to test of touch is in the component

    //Variables
    [SerializeField]
    [HideInInspector]
    private Vector2 _size = new Vector2(400f, 50f); //Variable that caches the width and height of the component / Setted default values so the component iqual to sample image
    [SerializeField]
    [HideInInspector]
    private AudioClip _audioClip; //Variable that caches the audio clip

    [SerializeField]
    [HideInInspector]
    private float _volume = 1f; //The volume at which the audio was played

    [SerializeField]
    [HideInInspector]
    private bool _mute; //Whether or not the audio was muted

    [HideInInspector]
    [SerializeField]
    private AudioGroup _audioGroup; //The audio group used

    [HideInInspector]
    [SerializeField]
    private bool _loop; //Whether or not the audio should loop

    /// <summary>
    /// The skin enum belongs to the video component, so both players share the same skin choices.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private UIVideoComponent.ControlSkin _skin = UIVideoComponent.ControlSkin.LIGHT; //Skin - setted at 0 iqual to _lightSkin
    [SerializeField]
    [HideInInspector]
    private Color _backgroundColor = Color.black; //Custom background color
    [SerializeField]
    [HideInInspector]
    private Color _foregroundColor = Color.white; //Custom foregound color
    [SerializeField]
    [HideInInspector]
    private Color _accentColor = Color.red; //Custom accent color

    private readonly Color themeColorLight = new Color(0.9f, 0.9f, 0.9f); //Light theme color
    private readonly Color themeColorDark = new Color(0.2f, 0.2f, 0.2f); //Dark theme color
    //UI Color generator -> http://www.materialui.co/colors
    private readonly Color themeColorBlue = new Color32(0x26, 0xaa, 0xe3, 0xFF); //Blue theme color

    private readonly float themeColorAlpha = 0.5f; //Theme color alpha

    [SerializeField]
    [HideInInspector]
    private bool _autoPlay; //Whether or not the audio should play when its page is loaded

    [SerializeField]
    [HideInInspector]
    private bool _autoPause; //Whether or not the audio should pause when its page is unloaded
    
    /// <summary>
    /// This is the elapsed seconds of the current play, reset by Stop and when a loop restarts.
    /// </summary>
    public float timeCount; //time used to update the UI slider
    /// <summary>
    /// This is the state that OnEnable and OnDisable act on.
    /// </summary>
    public bool _isPlaying; //Whether or not the audio was playing - used when disabling component

    #region Editor Variables
    //Important to define the position on the array
    public int editorSelectedIndex; // Default setted first index - NONE

    #endregion

    #region Custom Events
    //Declare custom events
    private EventHandler<EventArgs> startedPlayingInvoker;
    private EventHandler<EventArgs> pausedInvoker;
    private EventHandler<EventArgs> finishedPlayingInvoker;
    private EventHandler<EventArgs> audioStoppedInvoker;

    [SuperTriggerEvent(startedPlayingEventName, startedPlayingEventDesc)]
    public event EventHandler<EventArgs> startedPlayingEvent
    {
        // The events are backed by private delegates so this class can raise them through
        // RaiseEvent.
        add { startedPlayingInvoker += value; }
        remove { startedPlayingInvoker -= value; }
    }

    [SuperTriggerEvent(pausedEventName, pausedEventDesc)]
    public event EventHandler<EventArgs> pausedEvent
    {
        add { pausedInvoker += value; }
        remove { pausedInvoker -= value; }
    }

    [SuperTriggerEvent(finishedPlayingEventName, finishedPlayingEventDesc)]
    public event EventHandler<EventArgs> finishedPlayingEvent
    {
        add { finishedPlayingInvoker += value; }
        remove { finishedPlayingInvoker -= value; }
    }

    [SuperTriggerEvent(audioStoppedEventName, audioStoppedEventDesc)]
    public event EventHandler<EventArgs> audioStoppedEvent
    {
        add { audioStoppedInvoker += value; }
        remove { audioStoppedInvoker -= value; }
    }

    #endregion

    #region Cached components
    //Caching AudioSource component
    private AudioSource audioSource;
    #endregion

    #region Getters & Setters

    //Get & Set Width (Dummy getter & setter)
    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        get { return canvasRect.sizeDelta.x; }

        set
        {
            _size.x = value;
            // The current height comes from the canvas, so only the width changes here. _size is
            // kept in step because the collider and GetMainSize read _size, not the canvas.
            canvasRect.sizeDelta = new Vector2(value, height);
            UpdateCollider();
        }
    }

    //Get & Set Height (Dummy getter & setter)
    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height
    {
        get { return canvasRect.sizeDelta.y; }
        set
        {
            // _size is written first because UpdateCollider scales _size.
            _size.y = value;
            canvasRect.sizeDelta = new Vector2(width, value);
            UpdateCollider();

            // By this point sizeDelta already holds the new height, so the getter returns it. The
            // buttons stay square and the label is twice the height. With a height of 50, the
            // buttons are 50 wide and the label is 100.
            playButtonLayoutElement.preferredWidth = height;
            stopButtonLayoutElement.preferredWidth = height;
            textLayoutElement.preferredWidth = height * 2;
        }
    }

    //Get & Set audio clip
    [SuperTriggerProperty(audioClipPropertyName, audioClipPropertyDesc)]
    public AudioClip audioClip
    {
        get { return _audioClip; }
        set
        {
            _audioClip = value;
            // The label is refreshed to 00:00 over the new clip's length.
            UpdateTimeString(0f);
        }
    }

    //Get & Set volume
    [SuperTriggerProperty(volumePropertyName, volumePropertyDesc)]
    public float volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            // Before Start the AudioSource is not cached, so only the stored value changes.
            if (audioSource != null)
                audioSource.GetComponent<AudioVolumeUtil>().UpdateVolume(value);
        }
    }

    //Get & Set mute
    [SuperTriggerProperty(mutePropertyName, mutePropertyDesc)]
    public bool mute
    {
        get { return _mute; }
        set
        {
            _mute = value;
            // Before Start the AudioSource is not cached, so only the stored flag changes.
            if (audioSource != null)
                audioSource.GetComponent<AudioVolumeUtil>().UpdateVolume(value);
        }
    }

    //Get & Set audio group
    public AudioGroup audioGroup
    {
        get { return _audioGroup; }
        set { _audioGroup = value;  }
    }

    //Get & Set loop
    [SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]
    public bool loop
    {
        get { return _loop; }
        set { _loop = value; }
    }

    //Get & Set skin
    [SuperTriggerProperty(skinPropertyName, skinPropertyDesc)]
    public UIVideoComponent.ControlSkin skin
    {
        get { return _skin; }
        set
        {
            _skin = value;
            // Every skin or colour change repaints the controls at once.
            UpdateSkin();
        }
    }

    //Get & Set background color
    [SuperTriggerProperty(backgroundColorPropertyName, backgroundColorPropertyDesc)]
    public Color backgroundColor
    {
        get { return _backgroundColor; }
        set
        {
            _backgroundColor = value;
            UpdateSkin();
        }
    }

    //Get & Set foreground color
    [SuperTriggerProperty(foregroundColorPropertyName, foregroundColorPropertyDesc)]
    public Color foregroundColor
    {
        get { return _foregroundColor; }
        set
        {
            _foregroundColor = value;
            UpdateSkin();
        }
    }

    //Get & Set accent color
    [SuperTriggerProperty(accentColorPropertyName, accentColorPropertyDesc)]
    public Color accentColor
    {
        get { return _accentColor; }
        set
        {
            _accentColor = value;
            UpdateSkin();
        }
    }

    //these three aren't declared as properties, but treated as custom ones on Editor script - allows the component diplay only what the user will need
    public bool showStop
    {
        // Visibility is the active state of the layout element's object, so hiding it also frees
        // its space in the horizontal layout.
        get { return stopButtonLayoutElement.gameObject.activeSelf; }
        set { stopButtonLayoutElement.gameObject.SetActive(value); }
    }
    public bool showProgressBar
    {
        get { return sliderLayoutElement.gameObject.activeSelf; }
        set { sliderLayoutElement.gameObject.SetActive(value); }
    }
    public bool showTimeLabel
    {
        get { return textLayoutElement.gameObject.activeSelf; }
        set { textLayoutElement.gameObject.SetActive(value); }
    }

    //Get & Set auto play
    [SuperTriggerProperty(autoPlayPropertyName, autoPlayPropertyDesc)]
    public bool autoPlay
    {
        get { return _autoPlay; }
        set { _autoPlay = value; }
    }

    //Get & Set auto pause
    [SuperTriggerProperty(autoPausePropertyName, autoPausePropertyDesc)]
    public bool autoPause
    {
        get { return _autoPause; }
        set { _autoPause = value; }
    }

    #endregion

    #region Custom Actions
    //Function Play audio
    [SuperTriggerAction(playAudioActionName, playAudioActionDesc)]
    public void Play()
    {
        // Without a clip, Play does nothing: no sprite change and no event.
        if (audioClip == null)
            return;

        AudioManager.instance.Play(guid, volume, audioClip, audioGroup);
        _isPlaying = true;
        
        // The play button shows the pause sprite while playing, since one button does both jobs.
        playButton.image.sprite = pauseSprite;
        RaiseEvent(startedPlayingInvoker);
    }

    //Function Pause audio
    [SuperTriggerAction(pauseAudioActionName, pauseAudioActionDesc)]
    public void Pause()
    {
        // As in Play, a missing clip makes this a no-op.
        if (audioClip == null)
            return;

        AudioManager.instance.Pause(guid);
        // Clearing the flag stops Update from advancing the counter. timeCount is kept so the bar
        // resumes from where it paused.
        _isPlaying = false;

        playButton.image.sprite = playSprite;
        RaiseEvent(pausedInvoker);
    }

    //Function Stop audio
    [SuperTriggerAction(stopAudioActionName, stopAudioActionDesc)]
    public void Stop()
    {
        if (audioClip == null)
            return;

        AudioManager.instance.Stop(guid);
        _isPlaying = false;

        playButton.image.sprite = playSprite;
        // The counter, label and bar all go back to zero so the next Play starts the display from
        // the beginning.
        timeCount = 0f;
        UpdateTimeString(0f);
        UpdateProgressBar(0f);
        RaiseEvent(audioStoppedInvoker);
    }

    //Function Mute audio
    [SuperTriggerAction(muteAudioActionName, muteAudioActionDesc)]
    public void MuteAudio()
    {
        // This goes through the property so the AudioSource is updated when it exists.
        mute = true;
    }

    //Function Unmute audio
    [SuperTriggerAction(unmuteAudioActionName, unmuteAudioActionDesc)]
    public void UnmuteAudio()
    {
        mute = false;
    }
    #endregion

    private void UpdateSkin()
    {
        Color bkgColor;
        Color interactableColor;
        Color fillColor;

        // Any unknown skin value falls back to the light theme.
        switch (_skin)
        {
            default:
            case UIVideoComponent.ControlSkin.LIGHT:
                bkgColor = themeColorLight;
                // Preset skins force the background to half alpha and the controls and fill to
                // full opacity.
                bkgColor.a = themeColorAlpha;

                interactableColor = themeColorDark;
                interactableColor.a = 1f;

                fillColor = themeColorBlue;
                fillColor.a = 1f;
                break;
            case UIVideoComponent.ControlSkin.DARK:
                bkgColor = themeColorDark;
                bkgColor.a = themeColorAlpha;

                interactableColor = themeColorLight;
                interactableColor.a = 1f;

                fillColor = themeColorBlue;
                fillColor.a = 1f;
                break;
            case UIVideoComponent.ControlSkin.CUSTOM:
                // The custom skin uses the author's colours as given, including their alpha.
                bkgColor = backgroundColor;
                interactableColor = foregroundColor;
                fillColor = accentColor;
                break;
        }

        // All controls share one colour, and only the slider fill takes the accent.
        backgroundImage.color = bkgColor;
        playButton.image.color = interactableColor;
        stopButton.image.color = interactableColor;
        sliderBackground.color = interactableColor;
        timeLabel.color = interactableColor;
        sliderFill.color = fillColor;
    }

    private void UpdateTimeString(float secondsElapsed)
    {
        // With no clip there is no length to show, so the label keeps its previous text.
        if (audioClip == null)
            return;

        // The casts to int truncate, so 75.9 s shows as 01:15. TimeSpan.Minutes is only the minute
        // component, so hours are dropped: 3725 s shows as 02:05.
        TimeSpan countTime = new TimeSpan(0, 0, (int)secondsElapsed);
        TimeSpan clipTime = new TimeSpan(0, 0, (int)audioClip.length);

        timeLabel.text = string.Format("{0:00}:{1:00} / {2:00}:{3:00}", countTime.Minutes, countTime.Seconds, clipTime.Minutes, clipTime.Seconds);
    }

    private void UpdateProgressBar(float value)
    {
        progressBar.value = value;
    }

    /// <summary>
    /// On play button click, update ui
    /// </summary>
    public void OnPlayClick()
    {
        // One button toggles play and pause, based on the tracked playing state.
        if (_isPlaying)
        {
            Pause();
        }
        else
        {
            Play();
        }
    }

    private void OnStopClick()
    {
        Stop();
    }

    /// <summary>
    /// When the object comes back while still playing, the counter is resynced from the AudioSource
    /// position so the bar does not jump. Auto Play only applies when it was not already playing.
    /// </summary>
    private void OnEnable()
    {
        if (_isPlaying)
        {
            timeCount = audioSource.time;
        }
        else if (autoPlay)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        if (!_isPlaying)
            return;

        // Auto Pause is optional for every group.
        if (autoPause)
        {
            Pause();
        }

        // Audio in any group other than BGM or BGS is paused on disable even without Auto
        // Pause. Music and background sounds keep playing unless Auto Pause is set. An audio
        // with no group is only paused through Auto Pause.
        if (_isPlaying && audioGroup != null && audioGroup.groupType != AudioManager.SoundType.BGM && 
            audioGroup.groupType != AudioManager.SoundType.BGS)
        {
            Pause();
        }
    }

    private void Start()
    {
        //Base start function
        base.Start();

        //If there is no event system, create one so the UI can be interacted
        if (FindObjectOfType<EventSystem>() == null)
        {
            GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            eventSystem.AddComponent<StandaloneInputModule>();
            eventSystem.AddComponent<TouchInputModule>();
        }

        //Caching the AudioSource component from AudioManager
        audioSource = AudioManager.instance.GetAudioSource(guid, audioGroup);

        //Set BGM and BGS sounds to loop
        if (audioGroup != null)
        {
            // For grouped audio the loop flag is replaced by the group type, so any authored Loop
            // value is overridden here. Audio without a group keeps its authored value.
            loop = (audioGroup.groupType == AudioManager.SoundType.BGM || audioGroup.groupType == AudioManager.SoundType.BGS);
        }

        //Set the audioSource to be UI audio
        AudioComponentUtil util = audioSource.gameObject.GetComponent<AudioComponentUtil>();
        // An existing util on the source is reused, so repeated starts do not stack components.
        if (util == null)
        {
            util = audioSource.gameObject.AddComponent<AudioComponentUtil>();
        }
        // This marks the source as belonging to this UI component.
        util.isUI = true;
        util.uiAudioComponent = this;
    }

    private void Update()
    {
        if (_isPlaying)
        {
            // The elapsed time is counted locally from frame time, not read back from the
            // AudioSource. Pause stops the counting by clearing _isPlaying.
            timeCount += Time.deltaTime;

            // Progress is the fraction of the clip elapsed. For a 30 s clip with timeCount at 15
            // s, value is 0.5.
            float value = timeCount / audioClip.length;

            // Reaching the end does not update the bar or label on that frame. With loop on, only
            // the counter restarts. With loop off, Stop resets the UI to zero.
            if (value >= 1)
            {
                if (loop)
                {
                    timeCount = 0f;
                }
                else
                {
                    // Finished Playing is raised before Stop, so its listeners run before Audio
                    // Clip Stopped fires and before the UI is reset.
                    RaiseEvent(finishedPlayingInvoker);
                    Stop();
                }
            }
            else
            {
                UpdateProgressBar(value);
                UpdateTimeString(timeCount);
            }
        }
    }

    public override string name { get { return "UI Audio"; } }

    //Updates collider size
    public override void UpdateCollider()
    {
        // The collider follows _size scaled by colliderScale, not the canvas rect.
        col.size = Vector2.Scale(colliderScale, _size);
    }

    public override BoxCollider GetMainCollider()
    {
        return col;
    }

    //Function used to return the size of the component (for the ClusterSnapping utility)
    public override Vector2 GetMainSize()
    {
        return _size;
    }

    public override void OnRevert()
    {
    }

    public override void OnCluster()
    {
    }

    /// <summary>
    /// Declared function, that hides or show its colliders - Tool used on Editor mode only
    /// </summary>
    protected override void HideColliders_Child()
    {
        // Both the 3D collider and the canvas raycaster follow the touchable flag, so neither path
        // can pick up touches when it is off.
        col.enabled = touchableInHierarchy;
        canvasRect.GetComponent<GraphicRaycaster>().enabled = touchableInHierarchy;
    }

    /// <summary>
    /// Declared function, that hides or show its meshes - Tool used on Editor mode only
    /// </summary>
    protected override void HideMeshes()
    {
        // Inactive children are included so hidden parts are also covered.
        foreach (Image element in GetComponentsInChildren<Image>(true))
        {
            element.enabled = visibleInHierarchy;
        }
    }
}

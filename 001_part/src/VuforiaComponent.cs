/*
 * Drives one augmented-reality view on a page: it keeps a serialized list of per-target settings,
 * reacts to detection and loss strings by playing each target's audio or video, and orients the
 * detected target's scene object every frame. Update runs a deferred, once-only initialization
 * when the tracker has started and the page is current, then checks video playtime to enter or
 * leave fullscreen. Three fields carry shared runtime state: activeTarget is the tracked target,
 * activeTargetBeforeFullscreen is the target whose video is fullscreen, and fullscreenExitedTarget
 * blocks automatic re-entry until that target is detected again. Entering fullscreen moves the
 * video out of the scene object, and OnFullscreenExit, fired by the video's own exit event,
 * restores it. CheckAndProcessDataSetXml reads a data set document, collects target names and
 * widths, and rewrites sizes to the widths already stored in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Description for the <b>VuforiaComponent</b> component.
/// </summary>
public class VuforiaComponent : BaseComponent {
    #region Constants

    /// <summary>
    /// These name and description pairs are passed as arguments to the SuperTrigger attributes on
    /// the matching properties, events and actions below.
    /// </summary>
    private const string aspectModePropertyName = "Aspect Mode";
    private const string aspectModePropertyDesc = "Description for the <b>Aspect Mode</b> property.";

    private const string cameraDeviceModePropertyName = "Camera Device Mode";
    private const string cameraDeviceModePropertyDesc = "Description for the <b>Camera Device Mode</b> property.";

    private const string cameraDirectionPropertyName = "Camera Diretion";
    private const string cameraDirectionPropertyDesc = "Description for the <b>Camera Diretion</b> property.";

    private const string centerModePropertyName = "Center Mode";
    private const string centerModePropertyDesc = "Description for the <b>Center Mode</b> property.";

    private const string sizePropertyName = "Size";
    private const string sizePropertyDesc = "Description for the <b>Size</b> property.";

    private const string activeTargetPropertyName = "Active Target";
    private const string activeTargetPropertyDesc = "Description for the <b>Active Target</b> property.";

    private const string trackingStatusPropertyName = "Tracking Status";
    private const string trackingStatusPropertyDesc = "Boolean that indicates if objects are currently being tracked.";

    private const string vuforiaStatusPropertyName = "Vuforia Status";
    private const string vuforiaStatusPropertyDesc = "Boolean that indicates if vuforia is currently enabled.";

    private const string targetDetectedEventName = "Target Detected";
    private const string targetDetectedEventDesc = "Event triggered when an target is detected.";

    private const string targetLostEventName = "Target Lost";
    private const string targetLostEventDesc = "Event triggered when an target is lost.";

    private const string onEnterVideoFullscreenEventName = "On Enter Video Fullscreen";
    private const string onEnterVideoFullscreenEventDesc = "Event triggered when a video is activated enters fullscreen.";

    private const string onExitVideoFullscreenEventName = "On Exit Video Fullscreen";
    private const string onExitVideoFullscreenEventDesc = "Event triggered when a video is activated exits fullscreen.";

    private const string statusChangedEventName = "Status Changed";
    private const string statusChangedEventDesc = "Event triggered whenever vuforia has been enabled or disabled.";

    private const string setActiveActionName = "Set Active";
    private const string setActiveActionDesc = "Activates or deactivates the vuforia component.";

    private const string playActiveVideoActionName = "Play Active Video";
    private const string playActiveVideoActionDesc = "Plays the active video. It does nothing if there is no active video.";

    private const string pauseActiveVideoActionName = "Pause Active Video";
    private const string pauseActiveVideoActionDesc = "Pauses the active video. It does nothing if there is no active video.";

    private const string stopActiveVideoActionName = "Stop Active Video";
    private const string stopActiveVideoActionDesc = "Stops the active video. It does nothing if there is no active video.";

    private const string enableFullscreenOnActiveVideoActionName = "Enable Fullscreen on Active Video";
    private const string enableFullscreenOnActiveVideoActionDesc = "Enable fullscreen on the active video. Receives a boolean to enable/disable the fullscreen. It does nothing if there is no active video.";

    /// <summary>
    /// The numbers in the description are the CameraDirection values BACK = 1 and FRONT = 2, the
    /// only two SetCameraDirection accepts.
    /// </summary>
    private const string SetCameraDirectionActionName = "Set Camera Direction";
    private const string SetCameraDirectionActionDesc = "Sets the Vuforia camera direction. 1-back ; 2-front";

    private const string ToggleCameraDirectionActionName = "Toggle Camera Direction";
    private const string ToggleCameraDirectionActionDesc = "Inverts the Vuforia camera direction.";

    /// <summary>
    /// The numbers in the description are the CameraDeviceMode values QUALITY = 1 and SPEED = 2.
    /// </summary>
    private const string SetCameraDeviceModeActionName = "Set Camera Device Mode";
    private const string SetCameraDeviceModeActionDesc = "Sets the Vuforia camera device mode. 1-quality ; 2-speed";
    #endregion

    #region Delegates
    /// <summary>
    /// Parameterless callback type for the public delegate fields under CustomEvents; they are
    /// invoked directly after a null check.
    /// </summary>
    public delegate void VuforiaEvent();

    /// <summary>
    /// Carries the new tracking state: EnableFullscreenOnActiveVideo passes false when it hides
    /// tracking and OnFullscreenExit passes true when it restores it.
    /// </summary>
    public delegate void VuforiaStatusEvent( bool status );

    public enum ObjectType
    {
        PREFAB = 0,
        VIDEO = 1
    }

    /// <summary>
    /// Selected per target and switched on in Update: STICKER leaves the tracked pose alone,
    /// ALWAYS_UP runs its own look-at, the BILLBOARD values call BillboardBehaviour with fixed
    /// locks, and CUSTOM reads the lock bits from billboardAxisLock.
    /// </summary>
    public enum Visualization
    {
        STICKER,
        ALWAYS_UP,
        BILLBOARD_Y,
        BILLBOARD_XY,
        BILLBOARD_XYZ,
        CUSTOM
    }

    public enum AspectMode
    {
        FIT = 0, // Should display the video on its true ratio
        EVENLOPE = 1, // Should cut the video pivoted on the center
        FULLSCREEN = 2 // Should stretch the video to fit the aspect ratio
    }

    /// <summary>
    /// Stored as an int in _centerMode; changing it through centerMode raises
    /// onVuforiaVideoConfigChangedEvent.
    /// </summary>
    public enum CenterMode
    {
        CAMERA = 0,  // Should move the center of the video to the center of the camera
        TARGET = 1  // Should move the center of the video to the center of the target
    }

    /// <summary>
    /// Stored as an int in _cameraDirection. ToggleCameraDirection treats DEFAULT like BACK, so the
    /// first toggle from 0 yields FRONT.
    /// </summary>
    public enum CameraDirection
    {
        DEFAULT = 0, // Default camera for this device
        BACK = 1, // Back camera if device has one
        FRONT = 2 // Front camera if device has one
    }

    /// <summary>
    /// Stored as an int in _cameraDeviceMode; its setter raises no event.
    /// </summary>
    public enum CameraDeviceMode
    {
        DEFAULT = 0, // default for this device
        QUALITY = 1, // use mode with best visual quality
        SPEED = 2 // use mode with fastest FPS
    }

    /// <summary>
    /// Bit flags with values 1, 2 and 4, combined into TargetData.billboardAxisLock; for example 5
    /// locks X and Z and leaves Y free.
    /// </summary>
    public enum BillboardAxisLock
    {
        Lock_X = 1 << 0,
        Lock_Y = 1 << 1,
        Lock_Z = 1 << 2,
    }

    /// <summary>
    /// ON_DETECT_TARGET enters fullscreen inside RaiseTargetFoundEvent, BY_VIDEO_PLAYTIME is polled
    /// in Update against enterFullscreenPlaytime, and NEVER leaves entry to the Enable Fullscreen
    /// action.
    /// </summary>
    public enum AutomaticEnterFullscreenBehaviour
    {
        ON_DETECT_TARGET = 0,
        BY_VIDEO_PLAYTIME = 1,
        NEVER = 2
    }

    /// <summary>
    /// With ON_DETECT_TARGET, RaiseTargetFoundEvent calls StopVideo before PlayVideo on every
    /// detection; with NEVER it only calls PlayVideo.
    /// </summary>
    public enum AutomaticVideoResetBehaviour
    {
        ON_DETECT_TARGET = 0,
        NEVER = 1
    }

    /// <summary>
    /// The two lose-track values close fullscreen in RaiseTargetLostEvent, and the playtime one
    /// also closes it in Update; the video-end values subscribe ExitFullscreenOnVideoEnd; the
    /// by-user values show the fullscreen bar and overlay buttons. Only values without lose-track
    /// set tracking status to false on entry.
    /// </summary>
    public enum ExitFullscreenBehaviour
    {
        ON_LOSE_TRACK = 0,
        BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK = 1,
        ON_VIDEO_END = 2,
        BY_USER = 3,
        ON_VIDEO_END_OR_BY_USER = 4,
    }

    /// <summary>
    /// Per-target settings serialized with the component, plus runtime references (transform,
    /// canvas group, parent, video, audio) that the code here only reads. ResetTarget puts the
    /// settings back to their initializer values.
    /// </summary>
    [System.Serializable]
    public class TargetData
    {
        /// <summary>
        /// Must equal the data set target name: RaiseTargetFoundEvent matches name + " Detected",
        /// eventsList builds per-target keys from it, and CheckAndProcessDataSetXml looks up widths
        /// by it.
        /// </summary>
        public string name = string.Empty;
        public UnityEngine.Object objectToInstantiate;
        public GameObject sceneObject;
        public float scale = 1f;
        public Vector3 rotation = Vector3.zero;
        public Vector3 offset = Vector3.zero;
        public Vector3 rotationVectorReference = Vector3.up;
        public bool useExtendedTracking = false;
        public bool enableTrack = true;
        public bool editorFold = false;
        public bool showAdvanced = false;
        public bool linkAudio = false;
        public ObjectType objectType = ObjectType.PREFAB;
        public Visualization visualization = Visualization.STICKER;

        /// <summary>
        /// Bitmask of BillboardAxisLock values; Update reads it only when visualization is CUSTOM.
        /// </summary>
        public int billboardAxisLock = 0;
        public AutomaticVideoResetBehaviour automaticVideoResetBehaviour = AutomaticVideoResetBehaviour.ON_DETECT_TARGET;
        public AutomaticEnterFullscreenBehaviour automaticEnterFullscreenBehaviour = AutomaticEnterFullscreenBehaviour.NEVER;
        public ExitFullscreenBehaviour exitFullscreenBehaviour = ExitFullscreenBehaviour.BY_USER;

        /// <summary>
        /// Update compares this with uiVideo.seekTime and enters fullscreen once seekTime reaches
        /// it, for targets set to BY_VIDEO_PLAYTIME.
        /// </summary>
        public float enterFullscreenPlaytime = 0;
        /// <summary>
        /// With the defaults 0 and 60, a BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK target is fullscreen
        /// while seekTime is in [0, 60) and leaves at 60.
        /// </summary>
        public float exitFullscreenPlaytime = 60;

        public Transform myTransform;
        /// <summary>
        /// CheckAndProcessDataSetXml writes this width back into the document's size attribute for
        /// the target with the same name.
        /// </summary>
        public float width = 1f;
        public CanvasGroup runtimeCanvasGroup;
        /// <summary>
        /// Its rotation defines the target plane's axes in the ALWAYS_UP and billboard
        /// calculations.
        /// </summary>
        public Transform vuforiaParent;
        public UIVideoComponent uiVideo;
        public AudioComponent audioComponent;

        /// <summary>
        /// Sets only name and width; every other field keeps its initializer.
        /// </summary>
        public TargetData( string _name, float _width )
        {
            name = _name;
            width = _width;
        }

        /// <summary>
        /// Destroys the scene object and audio object the entry owns, then restores each setting to
        /// its initializer value. With resetName false the name and width survive, so the entry
        /// still matches its data set target.
        /// </summary>
        public void ResetTarget( bool resetName = true )
        {
            if ( resetName )
            {
                name = string.Empty;
                width = 1f;
            }

            objectToInstantiate = null;

            if ( sceneObject != null )
            {
                // Unity does not allow Destroy outside play mode, so the editor uses
                // DestroyImmediate; this branch also runs during play inside the editor.
                if ( Application.isEditor )
                {
                    DestroyImmediate( sceneObject );
                }
                else
                {
                    Destroy( sceneObject );
                }
            }
            // The whole GameObject holding the audio component is destroyed, not only the
            // component.
            if ( audioComponent != null )
            {
                if ( Application.isEditor )
                {
                    DestroyImmediate( audioComponent.gameObject );
                }
                else
                {
                    Destroy( audioComponent.gameObject );
                }
            }
            // References are cleared after destruction so later null checks see no object.
            audioComponent = null;
            sceneObject = null;
            scale = 1f;
            rotation = Vector3.zero;
            offset = Vector3.zero;
            rotationVectorReference = Vector3.up;
            useExtendedTracking = false;
            enableTrack = true;
            editorFold = false;
            showAdvanced = false;
            linkAudio = false;
            objectType = ObjectType.PREFAB;
            visualization = Visualization.STICKER;
            billboardAxisLock = 0;
            automaticVideoResetBehaviour = AutomaticVideoResetBehaviour.ON_DETECT_TARGET;
            automaticEnterFullscreenBehaviour = AutomaticEnterFullscreenBehaviour.NEVER;
            exitFullscreenBehaviour = ExitFullscreenBehaviour.BY_USER;
            enterFullscreenPlaytime = 0;
            exitFullscreenPlaytime = 60;
        }
    }
    #endregion

    #region Events
    // Event triggered when an target is detected.
    [SuperTriggerEvent( targetDetectedEventName, targetDetectedEventDesc )]
    public event EventHandler<EventArgs> targetDetectedEvent
    {
        // Handlers are stored in a private field so that RaiseEvent can be handed the delegate;
        // each public event below follows the same pattern.
        add { targetDetectedInvoker += value; }
        remove { targetDetectedInvoker -= value; }
    }

    // Event triggered when an target is lost.
    [SuperTriggerEvent( targetLostEventName, targetLostEventDesc )]
    public event EventHandler<EventArgs> targetLostEvent
    {
        add { targetLostInvoker += value; }
        remove { targetLostInvoker -= value; }
    }

    // Event triggered when a video enters fullscreen.
    [SuperTriggerEvent( onEnterVideoFullscreenEventName, onEnterVideoFullscreenEventDesc )]
    public event EventHandler<EventArgs> onEnterVideoFullscreenEvent
    {
        add { onEnterVideoFullscreenInvoker += value; }
        remove { onEnterVideoFullscreenInvoker -= value; }
    }

    // Event triggered when a video exits fullscreen.
    [SuperTriggerEvent( onExitVideoFullscreenEventName, onExitVideoFullscreenEventDesc )]
    public event EventHandler<EventArgs> onExitVideoFullscreenEvent
    {
        add { onExitVideoFullscreenInvoker += value; }
        remove { onExitVideoFullscreenInvoker -= value; }
    }

    // Event triggered when the vuforia component status changes.
    [SuperTriggerEvent( statusChangedEventName, statusChangedEventDesc )]
    public event EventHandler<EventArgs> statusChangedEvent
    {
        add { statusChangedInvoker += value; }
        remove { statusChangedInvoker -= value; }
    }
    #endregion

    #region CustomEvents
    /// <summary>
    /// These are public delegate fields, not events, so outside code can invoke them or replace
    /// every handler by assigning with =.
    /// </summary>
    public VuforiaEvent onVuforiaVideoConfigChangedEvent;
    public VuforiaEvent onVuforiaCameraDirectionChangedEvent;
    public VuforiaEvent onVuforiaDataSetChangedEvent;
    public VuforiaEvent onVuforiaTargetChangedEvent;
    public VuforiaEvent onVuforiaTargetUpdatedEvent;
    /// <summary>
    /// Raised only when _trackingStatus actually changes, and the flag is flipped only when a
    /// handler exists.
    /// </summary>
    public VuforiaStatusEvent onVuforiaTrackingStatusChangedEvent;
    #endregion

    #region Properties
    // Data set file path.
    [SerializeField]
    [HideInInspector]
    private string _dataSetName = string.Empty;

    /// <summary>
    /// Exposed through targetDataList, which replaces the whole list on set.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    // List of targets in the given data set.
    private List<TargetData> _targetDataList = new List<TargetData>();

    [HideInInspector]
    [SerializeField]
    private string _dataSetXmlPath = string.Empty;

    [SerializeField]
    [HideInInspector]
    // Data set file.
    private TextAsset _dataSetXml;

    [SerializeField]
    [HideInInspector]
    private TextAsset _dataSetDat;

    [HideInInspector]
    [SerializeField]
    // Key used for Vuforia initialization.
    private string _key = string.Empty;

    [HideInInspector]
    [SerializeField]
    // Scale value used by Vuforia for the background video.
    private AspectMode _aspectMode = AspectMode.FIT;

    /// <summary>
    /// Holds a CameraDeviceMode value as an int; 0 is DEFAULT.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    // Camera device mode to be used by Vuforia.
    private int _cameraDeviceMode = 0;

    /// <summary>
    /// Holds a CameraDirection value as an int; SetCameraDirection writes only 1 or 2.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    // Camera direcion to be used by Vuforia.
    private int _cameraDirection = 0;

    /// <summary>
    /// Holds a CenterMode value as an int.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    // Center mode used by Vuforia for the background video.
    private int _centerMode = 0;

    [HideInInspector]
    [SerializeField]
    private bool _overrideVuforiaKey = false;

    [HideInInspector]
    [SerializeField]
    private bool _showTargetObjects = true;

    // Description for the <b>Active Target</b> property.
    [SuperTriggerProperty( activeTargetPropertyName, activeTargetPropertyDesc )]
    public string activeTargetName
    {
        // Set by RaiseTargetFoundEvent to the matched target's name and cleared by every
        // RaiseTargetLostEvent call.
        get { return _activeTargetName; }
    }
    private string _activeTargetName = string.Empty;

    // Boolean that indicates if objects are currently being tracked.
    [SuperTriggerProperty( trackingStatusPropertyName, trackingStatusPropertyDesc )]
    public bool trackingStatus
    {
        // True after initialization or activation; false while a fullscreen video whose exit does
        // not depend on losing track hides tracking.
        get { return _trackingStatus; }
    }

    // Boolean that indicates if vuforia is currently enabled.
    [SuperTriggerProperty( vuforiaStatusPropertyName, vuforiaStatusPropertyDesc )]
    public bool vuforiaStatus
    {
        // Set true by the deferred initialization in Update and changed afterwards only by
        // SetComponentActive.
        get { return _vuforiaStatus; }
    }

    /// <summary>
    /// The size setter applies this to the parent RectTransform of targetRawImage.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    // Size used in this component.
    private Vector2 _size = new Vector2( 200f, 200f );
    #endregion

    #region Private Variables
    public readonly static Vector3 rotationReference = new Vector3( 90f, 0f, 0f );
    /// <summary>
    /// In the editor, Update initializes only while this is null, and the first component to
    /// initialize stores itself here, so later ones skip initialization.
    /// </summary>
    public static VuforiaComponent editorActiveComponent = null;

    // Aspect ratio fitter used to scale the video.
    public AspectRatioFitter aspectRatioFitter;

    // Vuforia background video.
    public RawImage targetRawImage;

    // Vuforia initial image.
    public Texture initialTexture;

    /// <summary>
    /// Start assigns the first Camera under VuforiaInterface's object; fullscreen entry disables it
    /// and OnFullscreenExit enables it again.
    /// </summary>
    [HideInInspector]
    // Vuforia Play Mode Camera.
    public Camera currentVuforiaCamera;

    /// <summary>
    /// A negative local z scale on this plane makes the orientation code negate the camera's up
    /// vector.
    /// </summary>
    [HideInInspector]
    // Vuforia Background Plane.
    public Transform backgroundPlaneTransform;

    /// <summary>
    /// The target currently tracked; null after any loss notification.
    /// </summary>
    private TargetData activeTarget;
    /// <summary>
    /// Non-null exactly while a video is fullscreen. It stays set when tracking is lost under
    /// by-user or video-end exits, so it can differ from activeTarget.
    /// </summary>
    private TargetData activeTargetBeforeFullscreen;
    /// <summary>
    /// The last target whose fullscreen closed; Update will not auto-enter fullscreen for it again
    /// until RaiseTargetFoundEvent clears this.
    /// </summary>
    private TargetData fullscreenExitedTarget;

    public GameObject uiVideoPrefab;
    public GameObject audioPrefab;

    private Coroutine lastCoroutine;
    /// <summary>
    /// Set once by TriggerInitializedEvent; outside the editor SetComponentActive does nothing
    /// until it is true.
    /// </summary>
    private bool initialized = false;

    private bool _trackingStatus = false;
    private bool _vuforiaStatus = false;

    /// <summary>
    /// Nothing in this class sets it; Update and SetComponentActive both wait until it is true.
    /// </summary>
    public static bool vuforiaStarted = false;

    /// <summary>
    /// Backing delegates for the public events above, passed to RaiseEvent.
    /// </summary>
    private EventHandler<EventArgs> targetDetectedInvoker;
    private EventHandler<EventArgs> targetLostInvoker;
    private EventHandler<EventArgs> onEnterVideoFullscreenInvoker;
    private EventHandler<EventArgs> onExitVideoFullscreenInvoker;
    private EventHandler<EventArgs> statusChangedInvoker;

    /// <summary>
    /// Element names CheckAndProcessDataSetXml searches for in the data set document.
    /// </summary>
    private static readonly string ImageTargetElementName = "ImageTarget";
    private static readonly string CylinderTargetElementName = "CylinderTarget";

    /// <summary>
    /// Detection strings arrive as target name plus this suffix; for target "Cover" they are "Cover
    /// Detected" and "Cover Lost". The leading space is part of the match.
    /// </summary>
    public static readonly string FindTrackEventName = " Detected";
    public static readonly string LostTrackEventName = " Lost";

    /// <summary>
    /// Generic keys added to eventsList and raised on each detection or loss, whatever the target.
    /// </summary>
    public static readonly string evTargetDetected = "Target Detected";
    public static readonly string evTargetLost = "Target Lost";
    public static readonly string evTrackingStatusChanged = "Tracking Status Changed";
    public static readonly string evOnEnterVideoFullscreen = "On Enter Video Fullscreen";
    public static readonly string evOnExitVideoFullscreen = "On Exit Video Fullscreen";
    #endregion

    #region Methods
    // Method to check if this component is in the current page.
    private bool CheckCurrentPage()
    {
        // In the editor the component always counts as being on the current page.
        if ( Application.isEditor ) return true;
        if ( AppController.CurrentPage == null ) return false;
        // The page matches only when its number, side-page flag and unit all equal the inherited
        // pageNum, isHPage and lesson.
        return AppController.CurrentPage.PageNum == pageNum
            && AppController.CurrentPage.isSidePage == isHPage
            && AppController.CurrentPage.Lesson.Unit == lesson;
    }
    #endregion

    /// <summary>
    /// Each frame does three things in order: the once-only initialization, playtime-driven
    /// fullscreen entry and exit, then orientation of the tracked object.
    /// </summary>
    void Update()
    {
        // Outside the editor this is always true; in the editor it holds only until one component
        // has claimed editorActiveComponent.
        if ( ( editorActiveComponent == null || !Application.isEditor ) )
        {
            // Initialization waits for the tracker to have started and the page to be current, and
            // the initialized flag set by TriggerInitializedEvent keeps it from repeating.
            if ( vuforiaStarted
                 && !initialized
                 && CheckCurrentPage() )
            {
                if ( Application.isEditor ) editorActiveComponent = this;

                TriggerInitializedEvent();

                // The flags are set directly, so no statusChangedEvent is raised for this first
                // activation.
                _vuforiaStatus = true;
                _trackingStatus = true;
            }
        }

        // Checks if there is a target detected and a video on the target with an ENTER_FULLSCREEN_BEHAVIOUR on PLAYTIME.
        // Enables the video fullscreen if it reaches the proper playtime.
        if ( activeTarget != null
             && activeTargetBeforeFullscreen == null
             && activeTarget.automaticEnterFullscreenBehaviour == AutomaticEnterFullscreenBehaviour.BY_VIDEO_PLAYTIME
             && activeTarget.uiVideo.seekTime >= activeTarget.enterFullscreenPlaytime )
        {
            // With a playtime exit, entry is allowed only inside the window [enter, exit); with
            // enter 5 and exit 20, seekTime 12 enters and 25 does not. Without the upper bound,
            // the exit block below would close fullscreen and this block would reopen it next
            // frame.
            if ( activeTarget.exitFullscreenBehaviour == ExitFullscreenBehaviour.BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK )
            {
                if ( activeTarget.uiVideo.seekTime < activeTarget.exitFullscreenPlaytime )
                {
                    EnableFullscreenOnActiveVideo( true );
                }
            }
            else if ( activeTarget != fullscreenExitedTarget )
            {
                // For every other exit behaviour, fullscreenExitedTarget stops re-entry after the
                // user or video end has closed fullscreen, until the target is detected again.
                EnableFullscreenOnActiveVideo( true );
            }
        }

        // Checks if there is a fullscreen activated video with an EXIT_FULLSCREEN_BEHAVIOUR on PLAYTIME_OR_ON_LOSE_TRACK.
        // Disables the video fullscreen if it reaches the proper playtime.
        if ( activeTargetBeforeFullscreen != null
             && activeTargetBeforeFullscreen.exitFullscreenBehaviour == ExitFullscreenBehaviour.BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK
             && activeTargetBeforeFullscreen.uiVideo.seekTime >= activeTargetBeforeFullscreen.exitFullscreenPlaytime )
        {
            // This only asks the video to exit; the state is restored in OnFullscreenExit once the
            // video raises its exit event.
            EnableFullscreenOnActiveVideo( false );
        }

        // Orientation runs only while a target is tracked and nothing is fullscreen, since
        // fullscreen moves the video out of the scene object.
        if ( activeTarget != null && activeTargetBeforeFullscreen == null )
        {
            switch ( activeTarget.visualization )
            {
                case Visualization.STICKER:
                    break;
                case Visualization.ALWAYS_UP:
                    // A mirrored background plane (negative z scale) means the image is flipped,
                    // so the camera's up vector is negated to match.
                    var flip = backgroundPlaneTransform.localScale.z < 0;

                    var newUp = currentVuforiaCamera.transform.up;
                    if ( flip ) newUp *= -1f;

                    var cameraPos = currentVuforiaCamera.transform.position;
                    // Reflects the camera through the object, p + 2(o - p) = 2o - p; camera at (0,
                    // 0, -2) and object at the origin gives (0, 0, 2), so LookAt turns the
                    // object's forward away from the camera.
                    cameraPos += 2 * ( activeTarget.sceneObject.transform.position - cameraPos );

                    // Rotates (0, 0, -1) by the fixed correction rotation and then the parent
                    // rotation, giving the target plane's normal in world space; rotation keeps it
                    // unit length, which the projection below relies on.
                    var arPlaneNormal = ( activeTarget.vuforiaParent.transform.rotation
                                          * Quaternion.Euler( new Vector3( -90, 0, 180 ) ) * new Vector3( 0, 0, -1 ) );

                    var lookDirection = cameraPos - activeTarget.sceneObject.transform.position;
                    // Removes the normal component, leaving the part of the look direction that
                    // lies in the target plane.
                    var lookDirectionOrth = lookDirection - Vector3.Dot( lookDirection, arPlaneNormal ) * arPlaneNormal;

                    // Blend weight is 1 - min(angle / 60, 1): at 0 degrees between camera up and
                    // the plane normal the in-plane direction is fully added, at 30 degrees half
                    // of it, and at 60 degrees or more up is left unchanged.
                    newUp = ( 1 - Mathf.Min( Vector3.Angle( newUp, arPlaneNormal ) / 60, 1 ) ) * -lookDirectionOrth.normalized
                            + newUp;
                    newUp = newUp.normalized;

                    // Moves the look point one unit along the plane normal before LookAt, so the
                    // forward axis leans out of the plane.
                    cameraPos += arPlaneNormal;
                    activeTarget.sceneObject.transform.LookAt( cameraPos, newUp );
                    break;
                case Visualization.BILLBOARD_Y:
                    BillboardBehaviour( activeTarget, false, true, false );
                    break;
                case Visualization.BILLBOARD_XY:
                    BillboardBehaviour( activeTarget, true, true, false );
                    break;
                case Visualization.BILLBOARD_XYZ:
                    BillboardBehaviour( activeTarget, true, true, true );
                    break;
                case Visualization.CUSTOM:
                    // Decodes the lock bits; billboardAxisLock 3 gives lockX and lockY, the same
                    // as BILLBOARD_XY, and 0 makes BillboardBehaviour return at once.
                    BillboardBehaviour( activeTarget, ( activeTarget.billboardAxisLock & (int) BillboardAxisLock.Lock_X ) != 0, ( activeTarget.billboardAxisLock
                    & (int) BillboardAxisLock.Lock_Y ) != 0, ( activeTarget.billboardAxisLock & (int) BillboardAxisLock.Lock_Z ) != 0 );
                    break;
            }
        }
    }

    /// <summary>
    /// Turns the tracked object toward a reflected camera point. A false lockX or lockY removes the
    /// camera offset along that plane axis, so the object does not follow camera movement along it;
    /// lockZ takes the up vector from the camera with the ALWAYS_UP blend, and otherwise up is the
    /// plane's right axis.
    /// </summary>
    private void BillboardBehaviour( TargetData target, bool lockX, bool lockY, bool lockZ )
    {
        // With no axis locked the rotation is not touched, so the object keeps its last
        // orientation.
        if ( !lockX && !lockY && !lockZ ) return;

        if ( target == null )
        {
            UnifyDebugger.LogError( "Target null when applying billboard behaviour." );
            return;
        }
        var flip = backgroundPlaneTransform.localScale.z < 0;

        var newUp = currentVuforiaCamera.transform.up;
        if ( flip ) newUp *= -1f;

        // Both plane axes use the same correction rotation as the normal: the right axis comes
        // from local (0, 1, 0) and the up axis from local (1, 0, 0).
        var newRightVectorNormal = ( activeTarget.vuforiaParent.transform.rotation
                                     * Quaternion.Euler( new Vector3( -90, 0, 180 ) ) * new Vector3( 0, 1, 0 ) );

        var newUpVectorNormal = ( activeTarget.vuforiaParent.transform.rotation
                                  * Quaternion.Euler( new Vector3( -90, 0, 180 ) ) * new Vector3( 1, 0, 0 ) );

        var lookUpVectorNormal = newRightVectorNormal;

        var cameraPos = currentVuforiaCamera.transform.position;
        if ( !lockX )
        {
            // Example: camera offset (3, 1, 0) and right axis (1, 0, 0) subtract 3 along x, so
            // cameraPos shares the object's x coordinate.
            cameraPos -= Vector3.Dot( currentVuforiaCamera.transform.position
                                      - activeTarget.sceneObject.transform.position, newRightVectorNormal ) * newRightVectorNormal;
        }
        if ( !lockY )
        {
            cameraPos -= Vector3.Dot( currentVuforiaCamera.transform.position
                                      - activeTarget.sceneObject.transform.position, newUpVectorNormal ) * newUpVectorNormal;
        }

        // Same reflection through the object as ALWAYS_UP, applied after the axis removals.
        cameraPos += 2 * ( activeTarget.sceneObject.transform.position - cameraPos );

        if ( lockZ )
        {
            lookUpVectorNormal = newUp;

            var arPlaneNormal = ( activeTarget.vuforiaParent.transform.rotation
                                  * Quaternion.Euler( new Vector3( -90, 0, 180 ) ) * new Vector3( 0, 0, -1 ) );

            var lookDirection = cameraPos - activeTarget.sceneObject.transform.position;
            var lookDirectionOrth = lookDirection - Vector3.Dot( lookDirection, arPlaneNormal ) * arPlaneNormal;

            lookUpVectorNormal = ( 1 - Mathf.Min( Vector3.Angle( lookUpVectorNormal, arPlaneNormal ) / 60, 1 ) ) * -lookDirectionOrth
                                .normalized + lookUpVectorNormal;
            lookUpVectorNormal = lookUpVectorNormal.normalized;
        }
        // Runs for every locked combination; lookUpVectorNormal is the plane's right axis unless
        // lockZ replaced it.
        activeTarget.sceneObject.transform.LookAt( cameraPos, lookUpVectorNormal );
    }

    /// <summary>
    /// Matches targetName against each entry's name plus " Detected" and acts on the first match
    /// only; a string that matches nothing leaves activeTarget and all state unchanged.
    /// </summary>
    public void RaiseTargetFoundEvent( string targetName )
    {
        for ( int i = 0; i < targetDataList.Count; i++ )
        {
            if ( targetDataList[i].name + FindTrackEventName == targetName )
            {
                activeTarget = targetDataList[i];
                // Clearing this lets playtime-based fullscreen happen again for the newly detected
                // target.
                fullscreenExitedTarget = null;

                _activeTargetName = activeTarget.name;

                if ( activeTarget.audioComponent != null )
                {
                    activeTarget.audioComponent.PlayAudio();
                }

                if ( activeTarget.uiVideo != null )
                {
                    // While the video sits on the target its canvas ignores input and its bars and
                    // overlay are hidden; EnableFullscreenOnActiveVideo turns input back on.
                    activeTarget.runtimeCanvasGroup.interactable = false;
                    activeTarget.runtimeCanvasGroup.blocksRaycasts = false;
                    activeTarget.uiVideo.controlBarVisible = false;
                    activeTarget.uiVideo.fullscreenBarVisible = false;
                    activeTarget.uiVideo.overlayButtonsVisible = false;

                    if ( activeTarget.automaticVideoResetBehaviour == AutomaticVideoResetBehaviour.ON_DETECT_TARGET )
                    {
                        activeTarget.uiVideo.StopVideo();
                    }

                    activeTarget.uiVideo.PlayVideo();

                    // Runs after PlayVideo, so the video is already playing when it enters
                    // fullscreen.
                    if ( activeTarget.automaticEnterFullscreenBehaviour == AutomaticEnterFullscreenBehaviour.ON_DETECT_TARGET )
                    {
                        EnableFullscreenOnActiveVideo( true );
                    }
                }

                // Raised in this order: the public event, the per-target key exactly as received,
                // then the generic Target Detected key.
                RaiseEvent( targetDetectedInvoker );
                RaiseEvent( targetName );
                RaiseEvent( evTargetDetected );
                break;
            }
        }
    }

    /// <summary>
    /// The incoming name is not matched against the list; the method acts on whatever target is
    /// active and always clears the active name and target.
    /// </summary>
    public void RaiseTargetLostEvent( string targetName )
    {
        _activeTargetName = string.Empty;

        if ( activeTarget != null )
        {
            if ( activeTarget.uiVideo != null )
            {
                // Audio keeps playing while the video is fullscreen; OnFullscreenExit pauses and
                // resets it later if no target is active by then.
                if ( activeTarget.audioComponent != null && activeTargetBeforeFullscreen == null )
                {
                    activeTarget.audioComponent.PauseAudio();
                    activeTarget.audioComponent.ResetAudio();
                }

                // Only lose-track behaviours close fullscreen here; for others
                // activeTargetBeforeFullscreen stays set after activeTarget is cleared below.
                if ( activeTarget.exitFullscreenBehaviour == ExitFullscreenBehaviour.BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK
                     || activeTarget.exitFullscreenBehaviour == ExitFullscreenBehaviour.ON_LOSE_TRACK )
                {
                    EnableFullscreenOnActiveVideo( false );
                }
            }
            else
            {
                if ( activeTarget.audioComponent != null )
                {
                    activeTarget.audioComponent.PauseAudio();
                    activeTarget.audioComponent.ResetAudio();
                }
            }

            RaiseEvent( targetLostInvoker );
            // "Cover Detected" becomes "Cover Lost"; a string without the suffix is passed through
            // unchanged.
            RaiseEvent( targetName.Replace( FindTrackEventName, LostTrackEventName ) );
            RaiseEvent( evTargetLost );
        }
        activeTarget = null;
    }

    /// <summary>
    /// Coroutine that waits 2.5 seconds and then plays the video of whichever target is active at
    /// that moment, not the one active when it started.
    /// </summary>
    public IEnumerator DelayedVideoPlay()
    {
        yield return new WaitForSeconds( 2.5f );
        if ( activeTarget.uiVideo != null )
        {
            activeTarget.uiVideo.PlayVideo();
        }
    }

    /// <summary>
    /// Rebuilds the dictionary without any key containing " Detected" or " Lost", keeping the
    /// handlers of the rest. The generic Target Detected and Target Lost keys contain those
    /// substrings too, and eventsList re-adds only per-target keys on its next access.
    /// </summary>
    public void CleanEventList()
    {
        var _myEventsList = new Dictionary<string, EventHandler<EventArgs>>();

        // Reading eventsList first adds per-target keys for the current list, and those are then
        // filtered out again.
        foreach ( var x in eventsList.Select( x => x.Key ) )
        {
            if ( !x.Contains( FindTrackEventName ) && !x.Contains( LostTrackEventName ) )
            {
                _myEventsList.Add( x, _eventsList[x] );
            }
        }

        _eventsList = _myEventsList;
    }

    /// <summary>
    /// Idempotent: VuforiaInterface is notified only on the first call.
    /// </summary>
    public void TriggerInitializedEvent()
    {
        if ( initialized == true ) return;

        VuforiaInterface.TriggerComponentInitializationEvent( this );

        initialized = true;
    }

    void Awake()
    {
        // The bool cast uses Unity's object check, which is false for a destroyed controller as
        // well as for null.
        if ( (bool) NavController.instance )
            NavController.instance.PageChange += SetComponentActive;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the page controller from calling back into a destroyed component;
        // VuforiaInterface is notified afterwards.
        if ( (bool) NavController.instance )
            NavController.instance.PageChange -= SetComponentActive;

        VuforiaInterface.TriggerOnDestroyComponentEvent( this );
    }

    void Start()
    {
        // The true argument includes inactive children, and the camera's GameObject is then
        // activated if it is off.
        currentVuforiaCamera = VuforiaInterface.instance.vuforiaGameObject.GetComponentsInChildren<Camera>( true ).FirstOrDefault();

        if ( !currentVuforiaCamera.gameObject.activeSelf )
            currentVuforiaCamera.gameObject.SetActive( true );
    }

    /// <summary>
    /// Ignores pages other than this component's own; OPEN activates and CLOSE deactivates, and
    /// other states do nothing.
    /// </summary>
    public void SetComponentActive( object caller, PageChangeEventArgs args )
    {
        if ( args.Page.PageNum == pageNum && args.Page.isSidePage == isHPage && args.Page.Lesson.Unit == lesson )
        {
            if ( args.state == PageChangeEventArgs.PageChangeState.OPEN )
            {
                SetComponentActive( true );
            }

            if ( args.state == PageChangeEventArgs.PageChangeState.CLOSE )
            {
                SetComponentActive( false );
            }
        }
    }

    void OnEnable()
    {
        if ( Application.isEditor ) return;
    }

    void OnDisable()
    {
        if ( Application.isEditor ) return;
    }

    #region Properties
    public List<TargetData> targetDataList
    {
        get { return _targetDataList; }
        set { _targetDataList = value; }
    }

    public string key
    {
        get { return _key; }
        set { _key = value; }
    }

    public string dataSetName
    {
        get { return _dataSetName; }
        set { _dataSetName = value; }
    }

    public string dataSetXmlPath
    {
        get { return _dataSetXmlPath; }
        set { _dataSetXmlPath = value; }
    }

    public TextAsset dataSetXml
    {
        get { return _dataSetXml; }
        set { _dataSetXml = value; }
    }

    public TextAsset dataSetDat
    {
        get { return _dataSetDat; }
        set { _dataSetDat = value; }
    }

    // Description for the <b>Aspect Mode</b> property.
    [SuperTriggerProperty( aspectModePropertyName, aspectModePropertyDesc )]
    public AspectMode aspectMode
    {
        get { return _aspectMode; }
        set
        {
            var prevAspectMode = _aspectMode;
            _aspectMode = value;

            // The config event fires only when the value actually changes; setting the same mode
            // is silent.
            if ( prevAspectMode != _aspectMode && onVuforiaVideoConfigChangedEvent != null ) onVuforiaVideoConfigChangedEvent();
        }
    }

    public bool overrideVuforiaKey
    {
        get { return _overrideVuforiaKey; }
        set { _overrideVuforiaKey = value; }
    }

    // Description for the <b>Show Target Objects</b> property.
    public bool showTargetObjects
    {
        get { return _showTargetObjects; }
        set { _showTargetObjects = value; }
    }

    // Description for the <b>Camera Device Mode</b> property.
    [SuperTriggerProperty( cameraDeviceModePropertyName, cameraDeviceModePropertyDesc )]
    public int cameraDeviceMode
    {
        get { return _cameraDeviceMode; }
        // This setter and the one for cameraDirection raise no event; SetCameraDirection and
        // ToggleCameraDirection raise the direction event after assigning.
        set { _cameraDeviceMode = value; }
    }

    // Description for the <b>Camera Diretion</b> property.
    [SuperTriggerProperty( cameraDirectionPropertyName, cameraDirectionPropertyDesc )]
    public int cameraDirection
    {
        get { return _cameraDirection; }
        set { _cameraDirection = value; }
    }

    // Description for the <b>Center Mode</b> property.
    [SuperTriggerProperty( centerModePropertyName, centerModePropertyDesc )]
    public int centerMode
    {
        get { return _centerMode; }
        set
        {
            var prevCenterMode = _centerMode;
            _centerMode = value;

            // Like aspectMode, raises the config event only on a real change.
            if ( prevCenterMode != _centerMode && onVuforiaVideoConfigChangedEvent != null ) onVuforiaVideoConfigChangedEvent();
        }
    }

    [SuperTriggerProperty( sizePropertyName, sizePropertyDesc )]
    public Vector2 size
    {
        get { return _size; }
        set
        {
            var prevSize = _size;
            _size = value;

            // The parent rect is resized on every set, even when the value is unchanged.
            RectTransform targetRect = targetRawImage.transform.parent.GetComponent<RectTransform>();
            targetRect.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, value.x );
            targetRect.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, value.y );

            // The BoxCollider is resized only outside play mode; in play mode it keeps its last
            // size.
            if ( !Application.isPlaying )
            {
                targetRawImage.GetComponent<BoxCollider>().size = new Vector3( value.x, value.y, 1 );
            }

            if ( prevSize != _size && onVuforiaVideoConfigChangedEvent != null ) onVuforiaVideoConfigChangedEvent();
        }
    }
    #endregion

    #region Actions
    // Activates or deactivates the vuforia component.
    [SuperTriggerAction( setActiveActionName, setActiveActionDesc )]
    public void SetComponentActive( bool activate )
    {
        // Does nothing before the tracker has started or when the status already equals the
        // request; outside the editor it also waits for initialization.
        if ( !vuforiaStarted || activate == _vuforiaStatus ) return;
        if ( !Application.isEditor && !initialized ) return;

        // Order: notify VuforiaInterface, update both flags, raise statusChangedEvent, then on
        // deactivation put the initial texture back on the raw image.
        VuforiaInterface.TriggerComponentStatusChangeEvent( activate, this );

        _vuforiaStatus = activate;
        _trackingStatus = activate;

        RaiseEvent( statusChangedInvoker );

        if ( !activate )
        {
            targetRawImage.texture = initialTexture;
        }
    }

    // Plays the active video. It does nothing if there is no active video.
    [SuperTriggerAction( playActiveVideoActionName, playActiveVideoActionDesc )]
    public void PlayActiveVideo()
    {
        // These three actions act only when a target is tracked and has a video; a fullscreen
        // video whose target was lost is not reached through them.
        if ( activeTarget != null && activeTarget.uiVideo != null )
        {
            activeTarget.uiVideo.PlayVideo();
        }
    }

    // Pauses the active video. It does nothing if there is no active video.
    [SuperTriggerAction( pauseActiveVideoActionName, pauseActiveVideoActionDesc )]
    public void PauseActiveVideo()
    {
        if ( activeTarget != null && activeTarget.uiVideo != null )
        {
            activeTarget.uiVideo.PauseVideo();
        }
    }

    // Stops the active video. It does nothing if there is no active video.
    [SuperTriggerAction( stopActiveVideoActionName, stopActiveVideoActionDesc )]
    public void StopActiveVideo()
    {
        if ( activeTarget != null && activeTarget.uiVideo != null )
        {
            activeTarget.uiVideo.StopVideo();
        }
    }

    // Enable fullscreen on the active video. Receives a boolean to enable/disable the fullscreen. It does nothing if there is no active video.
    [SuperTriggerAction( enableFullscreenOnActiveVideoActionName, enableFullscreenOnActiveVideoActionDesc )]
    public void EnableFullscreenOnActiveVideo( bool enable )
    {
        // Enabling needs a tracked target with a video. Disabling only asks the fullscreen video
        // to exit, and the state is restored in OnFullscreenExit.
        if ( enable )
        {
            if ( activeTarget == null || activeTarget.uiVideo == null ) return;

            // Reparents the video under this component's parent with worldPositionStays false,
            // keeping its local values; OnFullscreenExit returns it to the scene object.
            activeTarget.uiVideo.transform.SetParent( transform.parent, false );
            activeTargetBeforeFullscreen = activeTarget;
            // For exit behaviours that do not depend on losing track, tracking is reported as off,
            // and the flag flips only when the event has a handler.
            if ( activeTargetBeforeFullscreen.exitFullscreenBehaviour != ExitFullscreenBehaviour.ON_LOSE_TRACK
                 && activeTargetBeforeFullscreen.exitFullscreenBehaviour != ExitFullscreenBehaviour.BY_VIDEO_PLAYTIME_OR_ON_LOSE_TRACK )
            {
                if ( trackingStatus && onVuforiaTrackingStatusChangedEvent != null )
                {
                    onVuforiaTrackingStatusChangedEvent( false );

                    _trackingStatus = false;
                }
            }

            activeTargetBeforeFullscreen.uiVideo.transform.localScale = Vector3.one;

            foreach ( Transform child in activeTargetBeforeFullscreen.uiVideo.transform )
            {
                // Enumerating a Transform yields only its direct children, so deeper descendants
                // keep their layers; OnFullscreenExit converts layer 0 back the same way.
                child.gameObject.layer = LayerManager.FromFakeToReal( 10 );
            }

            activeTargetBeforeFullscreen.uiVideo.layer = LayerManager.FromFakeToReal( 10 );
            activeTargetBeforeFullscreen.uiVideo.touchableSelf = true;
            activeTargetBeforeFullscreen.runtimeCanvasGroup.interactable = true;
            activeTargetBeforeFullscreen.runtimeCanvasGroup.blocksRaycasts = true;
            activeTargetBeforeFullscreen.uiVideo.controlBarVisible = false;
            // The fullscreen bar and overlay buttons appear only for the two behaviours the user
            // can exit.
            activeTargetBeforeFullscreen.uiVideo.fullscreenBarVisible = ( activeTargetBeforeFullscreen.exitFullscreenBehaviour
                == ExitFullscreenBehaviour.BY_USER
                || activeTargetBeforeFullscreen.exitFullscreenBehaviour == ExitFullscreenBehaviour.ON_VIDEO_END_OR_BY_USER );
            activeTargetBeforeFullscreen.uiVideo.overlayButtonsVisible = activeTargetBeforeFullscreen.uiVideo.fullscreenBarVisible;

            // The AR camera stops rendering while the video is fullscreen.
            currentVuforiaCamera.enabled = false;
            activeTargetBeforeFullscreen.uiVideo.EnterFullscreen();
            // OnFullscreenExit removes this subscription, so the handler runs once per entry.
            activeTargetBeforeFullscreen.uiVideo.videoFullscreenExitedEvent += OnFullscreenExit;

            if ( activeTargetBeforeFullscreen.exitFullscreenBehaviour == ExitFullscreenBehaviour.ON_VIDEO_END
                 || activeTargetBeforeFullscreen.exitFullscreenBehaviour == ExitFullscreenBehaviour.ON_VIDEO_END_OR_BY_USER )
            {
                // Video-end behaviours also exit when playback finishes; ExitFullscreenOnVideoEnd
                // unsubscribes itself.
                activeTargetBeforeFullscreen.uiVideo.videoEndedEvent += ExitFullscreenOnVideoEnd;
            }

            RaiseEvent( onEnterVideoFullscreenInvoker );
        }
        else
        {
            if ( activeTargetBeforeFullscreen != null )
            {
                activeTargetBeforeFullscreen.uiVideo.ExitFullscreen();
            }
        }
    }

    // Sets the Vuforia camera direction. 1-back ; 2-front
    [SuperTriggerAction( SetCameraDirectionActionName, SetCameraDirectionActionDesc )]
    public void SetCameraDirection( int newDirection )
    {
        // Only 2 (FRONT) and 1 (BACK) are accepted; any other value, 0 included, logs a warning
        // and returns without raising the direction event.
        if ( newDirection == (int) CameraDirection.FRONT )
        {
            cameraDirection = (int) CameraDirection.FRONT;
        }
        else if ( newDirection == (int) CameraDirection.BACK )
        {
            cameraDirection = (int) CameraDirection.BACK;
        }
        else
        {
            UnifyDebugger.LogWarning( "Unkown camera direction id." );
            return;
        }

        if ( onVuforiaCameraDirectionChangedEvent != null ) onVuforiaCameraDirectionChangedEvent();
    }

    // Inverts the Vuforia camera direction.
    [SuperTriggerAction( ToggleCameraDirectionActionName, ToggleCameraDirectionActionDesc )]
    public void ToggleCameraDirection()
    {
        // Values 0 and 1 become FRONT and 2 becomes BACK, so toggling from DEFAULT yields FRONT.
        if ( cameraDirection <= (int) CameraDirection.BACK )
        {
            cameraDirection = (int) CameraDirection.FRONT;
        }
        else
        {
            cameraDirection = (int) CameraDirection.BACK;
        }

        if ( onVuforiaCameraDirectionChangedEvent != null ) onVuforiaCameraDirectionChangedEvent();
    }
    #endregion

    /// <summary>
    /// Handles the video's fullscreen-exit event and reverses what EnableFullscreenOnActiveVideo
    /// set: camera, input, bars, layers and parent.
    /// </summary>
    private void OnFullscreenExit( object sender, EventArgs e )
    {
        if ( activeTargetBeforeFullscreen == null )
        {
            UnifyDebugger.LogError( "Vuforia: OnFullscreenExit being called when there is no video on fullscreen." );
            return;
        }

        currentVuforiaCamera.enabled = true;
        activeTargetBeforeFullscreen.uiVideo.videoFullscreenExitedEvent -= OnFullscreenExit;
        activeTargetBeforeFullscreen.runtimeCanvasGroup.interactable = false;
        activeTargetBeforeFullscreen.runtimeCanvasGroup.blocksRaycasts = false;
        activeTargetBeforeFullscreen.uiVideo.controlBarVisible = false;
        activeTargetBeforeFullscreen.uiVideo.fullscreenBarVisible = false;
        activeTargetBeforeFullscreen.uiVideo.overlayButtonsVisible = false;
        foreach ( Transform child in activeTargetBeforeFullscreen.uiVideo.transform ) { child.gameObject.layer = LayerManager.FromFakeToReal( 0 ); }
        activeTargetBeforeFullscreen.uiVideo.layer = LayerManager.FromFakeToReal( 0 );
        // The video returns under its scene object with worldPositionStays false.
        activeTargetBeforeFullscreen.uiVideo.transform.SetParent( activeTargetBeforeFullscreen.sceneObject.transform, false );

        // When the target was lost or another target was detected during fullscreen, its scene
        // object is hidden.
        if ( activeTargetBeforeFullscreen != activeTarget )
        {
            activeTargetBeforeFullscreen.sceneObject.gameObject.SetActive( false );
        }

        // Audio is stopped only when no target is tracked; if tracking resumed,
        // RaiseTargetFoundEvent has already handled audio.
        if ( activeTargetBeforeFullscreen.audioComponent != null && activeTarget == null )
        {
            activeTargetBeforeFullscreen.audioComponent.PauseAudio();
            activeTargetBeforeFullscreen.audioComponent.ResetAudio();
        }

        // Remembers this target so Update does not auto-enter fullscreen again until it is
        // detected anew.
        fullscreenExitedTarget = activeTargetBeforeFullscreen;
        activeTargetBeforeFullscreen = null;

        // Restores the tracking status hidden on entry; as on entry, the flag flips only when the
        // event has a handler.
        if ( !trackingStatus && onVuforiaTrackingStatusChangedEvent != null )
        {
            onVuforiaTrackingStatusChangedEvent( true );

            _trackingStatus = true;
        }

        RaiseEvent( onExitVideoFullscreenInvoker );
        // Raised last, after the video is back on its scene object.
        if ( onVuforiaTargetUpdatedEvent != null ) onVuforiaTargetUpdatedEvent();
    }

    /// <summary>
    /// Removes itself first so a later video end does not trigger a second exit.
    /// </summary>
    private void ExitFullscreenOnVideoEnd( object sender, EventArgs e )
    {
        if ( activeTargetBeforeFullscreen != null )
        {
            activeTargetBeforeFullscreen.uiVideo.videoEndedEvent -= ExitFullscreenOnVideoEnd;
            EnableFullscreenOnActiveVideo( false );
        }
    }

    // Structure that holds data set target information.
    public struct DataSetTargetData
    {
        // Target name.
        public string targetName;

        // Target size.
        public float width;
    }

    // Checks the given data set document and processes targets and sizes in the document.
    public DataSetTargetData[] CheckAndProcessDataSetXml( string documentText, out string outputString )
    {
        // Parses the document, then takes image targets before cylinder targets; each entry needs
        // name and size attributes, and the first use of a name wins. The returned array holds
        // names and widths read from the document, and outputString holds the document after any
        // size rewrites.
        int totalTargets = 0;
        XmlDocument document = new XmlDocument();
        // LoadXml throws on malformed text, and nothing here catches it.
        document.LoadXml( documentText );
        XmlNodeList imageTargets = document.GetElementsByTagName( ImageTargetElementName );
        totalTargets += imageTargets.Count;
        List<DataSetTargetData> resultData = new List<DataSetTargetData>();

        foreach ( XmlNode imageTarget in imageTargets )
        {
            if ( imageTarget.Attributes != null )
            {
                if ( imageTarget.Attributes.GetNamedItem( "name" ) != null )
                {
                    // Duplicates are checked against names already collected, so an image target
                    // takes precedence over a cylinder target with the same name.
                    if ( resultData.Any( x => x.targetName == imageTarget.Attributes.GetNamedItem( "name" ).Value ) )
                    {
                        UnifyDebugger.LogWarning( TextManager.GetText( "Image target name is being used more than once." ) + " : name - " + imageTarget.Attributes.GetNamedItem( "name" ).Value );
                        continue;
                    }

                    if ( imageTarget.Attributes.GetNamedItem( "size" ) != null )
                    {
                        // Group 2 is the last decimal after whitespace and group 1 the decimal
                        // before it: "0.2 0.1" gives 0.2 and 0.1, while "2 1" has no decimal point
                        // and is logged as an unknown size format.
                        var sizeRegex = @"(\d+\.\d+)*\s+(\d+\.\d+)";
                        var sizeMatch = Regex.Match( imageTarget.Attributes.GetNamedItem( "size" ).Value, sizeRegex );

                        float width;
                        float height;

                        // Invariant culture reads "." as the decimal separator whatever the device
                        // locale.
                        if ( sizeMatch.Success && float.TryParse( sizeMatch.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out width ) && float.TryParse( sizeMatch.Groups[2]
                                .Value, NumberStyles.Float, CultureInfo.InvariantCulture, out height ) )
                        {
                            if ( targetDataList.Any( x => x.name == imageTarget.Attributes.GetNamedItem( "name" ).Value ) )
                            {
                                var originalWidth = targetDataList.FirstOrDefault( x => x.name == imageTarget.Attributes.GetNamedItem( "name" ).Value ).width;
                                // Keeps the document's aspect ratio at the stored width: stored
                                // width 0.5 with size "0.2 0.1" gives height 0.5 * 0.1 / 0.2 =
                                // 0.25 and the attribute "0.500000 0.250000".
                                imageTarget.Attributes.GetNamedItem( "size" ).Value = string.Format( "{0} {1}", originalWidth.ToString( "F6", CultureInfo.InvariantCulture ), ( originalWidth * height / width ).ToString( "F6", CultureInfo.InvariantCulture ) );
                            }

                            // The width recorded is the one parsed from the document, not the
                            // stored width written into it.
                            resultData.Add( new DataSetTargetData { targetName = imageTarget.Attributes.GetNamedItem( "name" ).Value, width = width } );
                        }
                        else
                        {
                            UnifyDebugger.LogError( TextManager.GetText( "Unknown size format." )
                                                    + "(" + imageTarget.Attributes.GetNamedItem( "size" ).Value + ")" );
                        }
                    }
                    else
                    {
                        UnifyDebugger.LogError( TextManager.GetText( "Found a image target element without size attribute." ) );
                    }
                }
                else
                {
                    UnifyDebugger.LogError( TextManager.GetText( "Found a image target element without name attribute." ) );
                }
            }
        }

        XmlNodeList cylinderTargets = document.GetElementsByTagName( CylinderTargetElementName );
        totalTargets += cylinderTargets.Count;

        // An empty data set is only reported as a message; an empty array and the serialized
        // document are still returned.
        if ( totalTargets <= 0 )
        {
            UnifyDebugger.Message( TextManager.GetText( "Could not find targets in given data set." ) );
        }

        // Same checks and rewrite as the image target loop, applied to cylinder target elements.
        foreach ( XmlNode cylinderTarget in cylinderTargets )
        {
            if ( cylinderTarget.Attributes != null )
            {
                if ( cylinderTarget.Attributes.GetNamedItem( "name" ) != null )
                {
                    if ( resultData.Any( x => x.targetName == cylinderTarget.Attributes.GetNamedItem( "name" ).Value ) )
                    {
                        UnifyDebugger.LogWarning( TextManager.GetText( "Image target name is being used more than once." ) + " : name - " + cylinderTarget.Attributes.GetNamedItem( "name" ).Value );
                        continue;
                    }

                    if ( cylinderTarget.Attributes.GetNamedItem( "size" ) != null )
                    {
                        var sizeRegex = @"(\d+\.\d+)*\s+(\d+\.\d+)";
                        var sizeMatch = Regex.Match( cylinderTarget.Attributes.GetNamedItem( "size" ).Value, sizeRegex );

                        float width;
                        float height;

                        if ( sizeMatch.Success && float.TryParse( sizeMatch.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out width ) && float.TryParse( sizeMatch.Groups[2]
                                .Value, NumberStyles.Float, CultureInfo.InvariantCulture, out height ) )
                        {
                            if ( targetDataList.Any( x => x.name == cylinderTarget.Attributes.GetNamedItem( "name" ).Value ) )
                            {
                                var originalWidth = targetDataList.FirstOrDefault( x => x.name == cylinderTarget.Attributes.GetNamedItem( "name" ).Value ).width;
                                cylinderTarget.Attributes.GetNamedItem( "size" ).Value = string.Format( "{0} {1}", originalWidth.ToString( "F6", CultureInfo.InvariantCulture ), ( originalWidth * height / width ).ToString( "F6", CultureInfo.InvariantCulture ) );
                            }

                            resultData.Add( new DataSetTargetData { targetName = cylinderTarget.Attributes.GetNamedItem( "name" ).Value, width = width } );
                        }
                        else
                        {
                            UnifyDebugger.LogError( TextManager.GetText( "Unknown size format." )
                                                    + "(" + cylinderTarget.Attributes.GetNamedItem( "size" ).Value + ")" );
                        }
                    }
                    else
                    {
                        UnifyDebugger.LogError( TextManager.GetText( "Found a image target element without size attribute." ) );
                    }
                }
                else
                {
                    UnifyDebugger.LogError( TextManager.GetText( "Found a image target element without name attribute." ) );
                }
            }
        }

        // The serialized text carries every size attribute rewritten above.
        var stringWriter = new StringWriter();
        var xmlWriter = new XmlTextWriter( stringWriter );
        document.WriteTo( xmlWriter );
        outputString = stringWriter.ToString();
        return resultData.ToArray();
    }

    /// <summary>
    /// Change the layer of the given transform recursively.
    /// </summary>
    protected override void ChangeLayersRecursively( Transform t )
    {
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public override void Reset()
    {
        //common values
        base.Reset();
    }

    /// <summary>
    /// [ICauldron implementation] Give a name to your component.
    /// </summary>
    /// <value>The name.</value>
    public override string name
    {
        get { return "Vuforia"; }
    }

    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // The search includes inactive children and this component, so a count above 1 means the
        // page already had one and this new object is destroyed, leaving one per page.
        VuforiaComponent[] components = GetPage().GetComponentsInChildren<VuforiaComponent>( true );

        if ( components.Length > 1 )
        {
            DestroyImmediate( gameObject );
            return;
        }
    }
        
    public override BoxCollider GetMainCollider()
    {
        // The as cast yields null when the collider is not a BoxCollider.
        return this.transform.GetComponent<Collider>() as BoxCollider;
    }

    public override Vector2 GetMainSize()
    {
        return targetRawImage.rectTransform.rect.size;
    }

    public override void OnRevert()
    {
    }

    public override void OnCluster()
    {
    }

    public override void UpdateCollider()
    {
    }

    protected override void HideColliders_Child()
    {
    }

    protected override void HideMeshes()
    {
        // Shows or hides the camera image to match the inherited visibleInHierarchy flag.
        targetRawImage.enabled = visibleInHierarchy;
    }

    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if ( _actionsList == null )
            {
                // Built once as a copy of the base actions; nothing is added here.
                _actionsList = new Dictionary<string, Action>( base.actionsList );
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// The copy of the base events and the four generic keys are created once, but per-target keys
    /// are checked on every access; targets "A" and "B" add "A Detected", "A Lost", "B Detected"
    /// and "B Lost".
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if ( _eventsList == null )
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>( base.eventsList );
                // Dictionary.Add throws if the base list already holds one of these keys.
                _eventsList.Add( evTargetDetected, null );
                _eventsList.Add( evTargetLost, null );
                _eventsList.Add( evOnEnterVideoFullscreen, null );
                _eventsList.Add( evOnExitVideoFullscreen, null );
            }

            foreach ( var x in targetDataList.Select( x => x.name ) )
            {
                // ContainsKey keeps repeated reads from adding keys twice, and keys of removed
                // targets stay until CleanEventList runs.
                if ( !_eventsList.ContainsKey( x + FindTrackEventName ) )
                {
                    _eventsList.Add( x + FindTrackEventName, null );
                }
                if ( !_eventsList.ContainsKey( x + LostTrackEventName ) )
                {
                    _eventsList.Add( x + LostTrackEventName, null );
                }
            }

            return _eventsList;
        }
    }
}

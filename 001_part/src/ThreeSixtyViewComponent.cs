/*
 * Shows a 360-degree scene inside a page. Layered cylinder or sphere geometry (or a six-faced
 * cube) is built around a 3D camera, that camera renders into a render texture, and an image view
 * displays the texture. Pan, pinch and twist gestures turn and zoom the camera. Taps are mapped
 * back through the image view's tiling and offset into render-texture pixels and raycast into the
 * scene to reach buttons and touch maps. Snapshot tours chain iTween tweens whose completion
 * callbacks start the next step, and Update lerps the view back once a tour ends. In gyroscope
 * mode, marked by usingCb and tracking, the camera is handed to CardboardManager and the
 * accelerometer drives table mode; in VR mode a centre-of-view raycast loads an aim pointer on
 * targets. Awake and OnInstantiate shift each instance's scene objects along x by multiples of an
 * instance index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Events;
using UnityEngine.UI;

public class ThreeSixtyViewComponent : BaseComponent
{
    /// <summary>
    /// Display names and descriptions for the editor-facing properties, actions and events; the
    /// event constants feed the SuperTriggerEvent attributes, and the action names become the keys
    /// that actionsList registers.
    /// </summary>
    private const string showAimBackgroundPropertyName = "Show Aim Background";
    private const string showAimBackgroundPropertyDesc = "Show the aim background when on VR mode (always appear).";
    private const string showAimProgressPropertyName = "Show Aim Progress";
    private const string showAimProgressPropertyDesc = "Show the aim progress when on VR mode.";
    private const string globalVolumePropertyName = "Global Volume";
    private const string globalVolumePropertyDesc = "Returns the global volume.";
    private const string aimedActiveTargetNamePropertyName = "Aimed Active Target Name";
    private const string aimedActiveTargetNamePropertyDesc = "Once the aim enters a target region, this property will contain it's name.";
    private const string aimBackgroundSpritePropertyName = "Aim Background Sprite";
    private const string aimBackgroundSpritePropertyDesc = "Aim Background Sprite.";
    private const string aimProgressSpritePropertyName = "Aim Progress Sprite";
    private const string aimProgressSpritePropertyDesc = "Aim Progress Sprite.";
    private const string aimLoadPeriodPropertyName = "Aim Load Period";
    private const string aimLoadPeriodPropertyDesc = "Time to trigger touch.";
    private const string aimRepeatTouchPropertyName = "Aim Repeat Touch";
    private const string aimRepeatTouchPropertyDesc = "Aim Repeat Touch.";
    private const string aimBackgroundColorPropertyName = "Aim Background Color";
    private const string aimBackgroundColorPropertyDesc = "Color of the background aim on VR mode.";
    private const string aimProgressColorPropertyName = "Aim Progress Color";
    private const string aimProgressColorPropertyDesc = "Color of the progress showed on the aim on VR mode.";
    private const string vrEnabledPropertyName = "VR Enabled";
    private const string vrEnabledPropertyDesc = "If the VR mode is enabled it will be set to true.";
    private const string snapTourEaseTypePropertyName = "Snap Tour Ease Type";
    private const string snapTourEaseTypePropertyDesc = "Description for the <b>Snap Tour Ease Type</b> property.";
    private const string snapshotsTimeFramePropertyName = "Snapshots Time Frame";
    private const string snapshotsTimeFramePropertyDesc = "Description for the <b>Snapshots Time Frame</b> property.";
    private const string currentSnapKeyTimePropertyName = "Current Snap Key Time";
    private const string currentSnapKeyTimePropertyDesc = "Description for the <b>Current Snap Key Time</b> property.";
    private const string currentSnapLingerTimePropertyName = "Current Snap Linger Time";
    private const string currentSnapLingerTimePropertyDesc = "Description for the <b>Current Snap Linger Time</b> property.";
    private const string useGyroPropertyName = "Use Gyro";
    private const string useGyroPropertyDesc = "Description for the <b>Use Gyro</b> property.";
    private const string useParallaxPropertyName = "Use Parallax";
    private const string useParallaxPropertyDesc = "Description for the <b>Use Parallax</b> property.";
    private const string tableModePropertyName = "Table Mode";
    private const string tableModePropertyDesc = "Description for the <b>Table Mode</b> property.";
    private const string exitVRButtonPositionPropertyName = "Exit VR Button Position";
    private const string exitVRButtonPositionPropertyDesc = "Contains the position that the exit VR mode button will be displayed";
    private const string snapshotsListPropertyName = "Snapshots List";
    private const string snapshotsListPropertyDesc = "Description for the <b>Snapshots List</b> property.";
    private const string cameraRotationPropertyName = "Camera Rotation";
    private const string cameraRotationPropertyDesc = "Description for the <b>Camera Rotation</b> property.";
    private const string rotateZPropertyName = "Rotate Z";
    private const string rotateZPropertyDesc = "Description for the <b>Rotate Z</b> property.";
    private const string rotateZWhileTrackingPropertyName = "Rotate Z while using gyroscope";
    private const string rotateZWhileTrackingPropertyDesc = "User can rotate view while using the gyroscope.";
    private const string GeometryTypePropertyName = "Geometry Type";
    private const string GeometryTypePropertyDesc = "Description for the <b>Geometry Type</b> property.";
    private const string windowSizePropertyName = "Window Size";
    private const string windowSizePropertyDesc = "Description for the <b>Window Size</b> property.";
    private const string cubeScalePropertyName = "Cube Scale";
    private const string cubeScalePropertyDesc = "Description for the <b>Cube Scale</b> property.";
    private const string GyroOffRotationPropertyName = "Gyro Off Rotation";
    private const string GyroOffRotationPropertyDesc = "Description for the <b>Gyro Off Rotation</b> property.";
    private const string GyroOnRotationPropertyName = "Gyro On Rotation";
    private const string GyroOnRotationPropertyDesc = "Description for the <b>Gyro On Rotation</b> property.";
    private const string speedPropertyName = "Speed";
    private const string speedPropertyDesc = "Description for the <b>Speed</b> property.";
    private const string autoRotatePropertyName = "Auto Rotate";
    private const string autoRotatePropertyDesc = "Description for the <b>Auto Rotate</b> property.";
    private const string tryToUseCompassCorrectionPropertyName = "Try To Use Compass Correction";
    private const string tryToUseCompassCorrectionPropertyDesc = "Description for the <b>Try To Use Compass Correction</b> property.";
    private const string useTouchMapPropertyName = "Use Touch Map";
    private const string useTouchMapPropertyDesc = "Description for the <b>Use Touch Map</b> property.";
    private const string useGroupsPropertyName = "Use Groups";
    private const string useGroupsPropertyDesc = "Description for the <b>Use Groups</b> property.";
    private const string scaleMinPropertyName = "Scale Min";
    private const string scaleMinPropertyDesc = "Description for the <b>Scale Min</b> property.";
    private const string scaleMaxPropertyName = "Scale Max";
    private const string scaleMaxPropertyDesc = "Description for the <b>Scale Max</b> property.";
    private const string cameraFOVPropertyName = "Camera FOV";
    private const string cameraFOVPropertyDesc = "Description for the <b>Camera FOV</b> property.";
    private const string renderWidthPropertyName = "Render Width";
    private const string renderWidthPropertyDesc = "Description for the <b>Render Width</b> property.";
    private const string renderHeightPropertyName = "Render Height";
    private const string renderHeightPropertyDesc = "Description for the <b>Render Height</b> property.";
    private const string renderAAPropertyName = "Render AA";
    private const string renderAAPropertyDesc = "Description for the <b>Render AA</b> property.";
    private const string enableVRModeActionName = "Enable VR Mode";
    private const string enableVRModeActionDesc = "Enables/Disables the vr mode.";
    private const string playAllMoviesActionName = "Play All Movies";
    private const string playAllMoviesActionDesc = "Plays the movies of all layers.";
    private const string playMovieActionName = "Play Movie";
    private const string playMovieActionDesc = "Plays the movie of the selected layer (1..N).";
    private const string playMovieActionArg0 = "Layer Index";
    private const string playRotationActionName = "Play Rotation";
    private const string playRotationActionDesc = "Description for the <b>Play Rotation</b> action.";
    private const string stopRotationActionName = "Stop Rotation";
    private const string stopRotationActionDesc = "Description for the <b>Stop Rotation</b> action.";
    private const string playSnapshotTourActionName = "Play Snap Tour";
    private const string playSnapshotTourActionDesc = "Description for the <b>Play Snap Tour</b> action.";
    private const string stopSnapshotTourActionName = "Stop Snap Tour";
    private const string stopSnapshotTourActionDesc = "Description for the <b>Stop Snap Tour</b> action.";
    private const string EnableGyroscopeActionName = "Enable Gyro";
    private const string EnableGyroscopeActionDesc = "Description for the <b>Enable Gyro</b> action.";
    private const string DisableGyroscopeActionName = "Disable Gyro";
    private const string DisableGyroscopeActionDesc = "Description for the <b>Disable Gyro</b> action.";
    private const string enableAimProgressActionName = "Enable Aim Progress";
    private const string enableAimProgressActionDesc = "Enable Aim Progress.";
    private const string enableAimBackgroundActionName = "Enable Aim Background";
    private const string enableAimBackgroundActionDesc = "Enable Aim Background.";
    private const string SetAimProgressSpriteActionName = "Set Aim Progress Sprite";
    private const string SetAimProgressSpriteActionDesc = "Set Aim Progress Sprite.";
    private const string SetAimBackgroundSpriteActionName = "Set Aim Background Sprite";
    private const string SetAimBackgroundSpriteActionDesc = "Set Aim Background Sprite.";
    private const string SetAimProgressColorActionName = "Set Aim Progress Color";
    private const string SetAimProgressColorActionDesc = "Set Aim Progress Color.";
    private const string SetAimBackgroundColorActionName = "Set Aim Background Color";
    private const string SetAimBackgroundColorActionDesc = "Set Aim Background Color.";
    private const string SetAimLoadPeriodActionName = "Set Aim Load Period";
    private const string SetAimLoadPeriodActionDesc = "Set Aim Load Period.";
    private const string SetAimRepeatPeriodActionName = "Set Aim Repeat Period";
    private const string SetAimRepeatPeriodActionDesc = "Set Aim Repeat Period.";
    private const string ClearActiveTargetActionName = "Clear Active Target";
    private const string ClearActiveTargetActionDesc = "Clear Active Target.";
    private const string SetAimRepeatTouchActionName = "Set Aim Repeat Touch";
    private const string SetAimRepeatTouchActionDesc = "Set Aim Repeat Touch.";
    private const string SetUnityVolumeOffsetActionName = "Apply Unity Volume Offset";
    private const string SetUnityVolumeOffsetActionDesc = "Applies a volume offset.";
    private const string SetLayerTextureActionName = "Set Layer Texture";
    private const string SetLayerTextureActionDesc = "If possible, the texture of target layer will be switched. Integer correponds to the layer number (1 - N).";
    private const string onStartedSnapTourEventName = "Started Snap Tour";
    private const string onStartedSnapTourEventDesc = "The snap tour has begun.";
    private const string onStoppedSnapTourEventName = "Stopped Snap Tour";
    private const string onStoppedSnapTourEventDesc = "The snap tour has ended.";
    private const string onAimEnterTargetEventName = "On Aim Enter Target";
    private const string onAimEnterTargetEventDesc = "Event triggered when the VR mode aim enters a target.";
    private const string onAimExitTargetEventName = "On Aim Exit Target";
    private const string onAimExitTargetEventDesc = "Event triggered when the VR mode aim exits a target.";
    private const string onAimTouchTargetEventName = "On Aim Touch Target";
    private const string onAimTouchTargetEventDesc = "Event triggered when the VR mode aim loads on a target. It is triggered only once even if the repeat touch is enabled.";

	[SerializeField]
	[HideInInspector]
	public int                     layerNum;
    /// <summary>
    /// One entry per layer. Index i of this list pairs with SceneGeometry[i], and the public
    /// actions take layer numbers starting at 1, which they decrement before indexing.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public List<LayerDescription>  layers               = new List<LayerDescription>();
	/// <summary>
	/// Holds the face children named Front, Back, Left, Right, Top and Bottom that UpdateCube and
	/// ShowTopBottom look up by name; CreatePreview also reads the position of its first child when
	/// sizing the far clip plane.
	/// </summary>
	[SerializeField]
	public GameObject              cubeVR;
	/// <summary>
	/// Parent of the cylinder or sphere objects built by CreatePreview and of the sprite and video
	/// components created for layers.
	/// </summary>
	[SerializeField]
	public GameObject              geometryContainer;
    /// <summary>
    /// When set, Update re-aims this transform every frame, and FixRotationRecursively leaves it
    /// alone so the two do not fight over its rotation.
    /// </summary>
    public Transform       alignTransformToCamera3D;    // For aligning with preview markers in AR mode

    //******************************** Parte da 360
    public enum State { PLAY, WAIT, STOP}
	/// <summary>
	/// The ordinal indexes _textures, so the order Front, Back, Left, Right, Up, Down is also the
	/// slot order of cubeShaders and of the six touch maps and groups.
	/// </summary>
	public enum VRSide { Front, Back, Left, Right, Up, Down }
	public enum VRType { Cube, Cylinder, Sphere }
    public enum LayerShader { Texture = 0, Transparent = 1, Cutout = 2 }
	/// <summary>
	/// Ordinal n gives a side of 2^(n+4) pixels in UpdateCameraRender: a16 is 0 and gives 16, a512
	/// is 5 and gives 512, a1024 is 6 and gives 1024.
	/// </summary>
	public enum RenderSize { a16 = 0, a32 = 1, a64 = 2, a128 = 3, a256 = 4, a512 = 5, a1024 = 6 }
    /// <summary>
    /// Ordinal n gives 2^n antialiasing samples: a0 gives 1, a2 gives 2 and a4 gives 4.
    /// </summary>
    public enum RenderAA { a0 = 0, a2 = 1, a4 = 2 }
	/// <summary>
	/// Tested as a bit flag in OnPan; with NO a pan neither rotates the view nor pauses auto
	/// rotation while tracking.
	/// </summary>
	public enum DirectionGyro { NO = 0, HORIZONTAL = 1 }
	/// <summary>
	/// BOTH is 3, the union of HORIZONTAL (1) and VERTICAL (2), so the two &amp; tests in OnPan
	/// each pick up their own axis.
	/// </summary>
	public enum DirectionNoGyro { NO = 0, HORIZONTAL = 1, VERTICAL = 2, BOTH = 3 }
    public enum ImageType { Texture = 0, Movie = 1, Sprite = 2 }

	[SerializeField]
	[HideInInspector]
	private VRType _ambientMesh;

	[HideInInspector]
	[SerializeField]
	private DirectionGyro _GyroOnRotation = DirectionGyro.HORIZONTAL;

	[HideInInspector]
	[SerializeField]
	private DirectionNoGyro _GyroOffRotation = DirectionNoGyro.BOTH;
    /// <summary>
    /// Set only at the end of EnableVRModeCoroutine and at the start of DisableVRModeCoroutine;
    /// SetVRMode compares against it to ignore a request for the current mode.
    /// </summary>
    private bool _vrEnabled;

	[HideInInspector]
    [SerializeField]
    private bool                   _useTouchMap;
    /// <summary>
    /// Expected to hold one child per cube side in VRSide order, since SetTouchMapsIdentifiers
    /// reads children 0 to 5 by index.
    /// </summary>
    public  GameObject             touchMaps;

    [HideInInspector]
    [SerializeField]
    private bool                   _useGroups;
    /// <summary>
    /// Six slots in VRSide order. Empty slots are skipped when naming, but HideMeshes uses the
    /// parent of slot 0 as the container for every group.
    /// </summary>
    [SerializeField]
    public  GroupComponent[]      groupsCube;

	[SerializeField]
    [HideInInspector]
	private VRType                 _GeometryType = VRType.Cube;

	[HideInInspector]
    [SerializeField]
	private bool                   _useGyro = false;

	[HideInInspector]
	[SerializeField]
	private bool                   _rotateZ = false;

	[SerializeField]
	[HideInInspector]
	private bool                   _rotateZWhileTracking = false;

	/// <summary>
	/// Read through snapshotsList, which creates the list on first access so callers never see
	/// null.
	/// </summary>
	[SerializeField]
	private List<Snapshot360>     _snapshotsList;

	[HideInInspector]
    [SerializeField]
	private float                 _snapshotsTimeframe;

	/// <summary>
	/// Yaw in degrees applied to cameraNeck by SetupCardboard and OnEnable.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private float                 _initialHorizontalRotation = 0f;

	/// <summary>
	/// Pitch in degrees applied to camera3D only when the cardboard setup is skipped or fails.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private float                 _initialVerticalRotation = 0f;

    private Vector2               parallaxOffset = Vector2.zero;

    [SerializeField]
    [HideInInspector]
	private bool                   _aimRepeatTouch = false;

	[HideInInspector]
	private float               _currentSnapKeyTime = 0;

    [HideInInspector]
	private float               _currentSnapLingerTime = 0;

	#region Render Options
	[SerializeField]
    [HideInInspector]
	private RenderSize            _renderWidth = RenderSize.a512;

	[SerializeField]
    [HideInInspector]
	private RenderSize            _renderHeight = RenderSize.a512;

    [SerializeField]
	[HideInInspector]
	private RenderAA               _renderAA = RenderAA.a0;

	/// <summary>
	/// FOV captured when a tour starts.
	/// </summary>
	[HideInInspector]
	private float                 _originalFoV;

    /// <summary>
    /// Key under which eventsList registers this event and the name passed to RaiseEvent; its text
    /// equals onStartedSnapTourEventName.
    /// </summary>
    public static readonly string evStartedSnapTour = "Started Snap Tour";
    /// <summary>
    /// Backing delegate for the event below; it is passed directly to RaiseEvent, which is why the
    /// event uses explicit add and remove accessors.
    /// </summary>
    private EventHandler<EventArgs> onStartedSnapTourInvoker;

	[SuperTriggerEvent(onStartedSnapTourEventName, onStartedSnapTourEventDesc)]
	public event EventHandler<EventArgs> onStartedSnapTourEvent
    {
        add { onStartedSnapTourInvoker += value; }
        remove { onStartedSnapTourInvoker -= value; }
    }

	public static readonly string evStoppedSnapTour = "Stopped Snap Tour";
    private EventHandler<EventArgs> onStoppedSnapTourInvoker;

	[SuperTriggerEvent(onStoppedSnapTourEventName, onStoppedSnapTourEventDesc)]
	public event EventHandler<EventArgs> onStoppedSnapTourEvent
    {
        add { onStoppedSnapTourInvoker += value; }
        remove { onStoppedSnapTourInvoker -= value; }
    }

    /// <summary>
    /// Same pattern as the tour events, but eventsList registers only the two tour names, so the
    /// aim events are raised only through their invokers.
    /// </summary>
    public static readonly string onAimEnterTarget = "On Aim Enter Target";
    private EventHandler<EventArgs> onAimEnterTargetInvoker;
	[SuperTriggerEvent(onAimEnterTargetEventName, onAimEnterTargetEventDesc)]
	public event EventHandler<EventArgs> onAimEnterTargetEvent
    {
        add { onAimEnterTargetInvoker += value; }
        remove { onAimEnterTargetInvoker -= value; }
    }

    public static readonly string onAimExitTarget = "On Aim Exit Target";
    private EventHandler<EventArgs> onAimExitTargetInvoker;
	[SuperTriggerEvent(onAimExitTargetEventName, onAimExitTargetEventDesc)]
	public event EventHandler<EventArgs> onAimExitTargetEvent
    {
        add { onAimExitTargetInvoker += value; }
        remove { onAimExitTargetInvoker -= value; }
    }

    public static readonly string onAimTouchTarget = "On Aim Touch Target";
    private EventHandler<EventArgs> onAimTouchTargetInvoker;
	/// <summary>
	/// Raised by TriggerTouchOnAimedBaseObject only when the pointer's touched flag is still false.
	/// </summary>
	[SuperTriggerEvent(onAimTouchTargetEventName, onAimTouchTargetEventDesc)]
	public event EventHandler<EventArgs> onAimTouchTargetInvokerEvent
    {
        add { onAimTouchTargetInvoker += value; }
        remove { onAimTouchTargetInvoker -= value; }
    }
    
	/// <summary>
	/// True from SnapshotTour until PostTourReset finishes its return; while true, pan rotation is
	/// ignored, table-mode detection is skipped and the cardboard touch-angle feed switches source.
	/// </summary>
	private bool                   TourActive = false;
    public SpriteAnimationComponent spriteAnimPrefab;
    /// <summary>
    /// Set by StopTour so that pending tween callbacks stop advancing the tour and the final linger
    /// wait is skipped; cleared when PostTourReset completes.
    /// </summary>
    private bool                   tourStoped = false;

	//estados da rotacao
	private State                  state;
	/// <summary>
	/// Written only in Start.
	/// </summary>
	private State                  lastState;

	//metodo de esperar dif do play
	private float                  curWaitTime = 0f;
	/// <summary>
	/// Seconds spent in WAIT before auto rotation resumes, so after a pan ends the view holds still
	/// for 2 s.
	/// </summary>
	private float                  maxWaitTime = 2f;
    /// <summary>
    /// Keeps the tableMode value that a tour or EnableGyroscope overrides to false; it is written
    /// back in PostTourReset and DisableGyroscope.
    /// </summary>
    private bool                   tableModeOriginal;
	
	/// <summary>
	/// Index into snapshotsList of the snapshot being approached during a tour.
	/// </summary>
	private int                    currentSnap = 0;
	
	/// <summary>
	/// Set by a recognized press and cleared when a pan begins or a scale or rotate gesture
	/// changes, so OnRelease only fires a tap when nothing moved.
	/// </summary>
	private bool                   isTap = false;

	/// <summary>
	/// Render-texture coordinates of the press; -Vector2.one marks a press that missed the image
	/// view, and OnRelease checks for that value.
	/// </summary>
	private Vector2                tapTextureCoord = Vector2.zero;
	
	/// <summary>
	/// Camera parent rotation at the moment EndTour ran; PostTourReset lerps away from it.
	/// </summary>
	private Quaternion             lastCameraPos = Quaternion.identity;

	/// <summary>
	/// While true, Update calls PostTourReset every frame.
	/// </summary>
	private bool                   ResetingTour = false;

	/// <summary>
	/// Seconds elapsed in the two-second return lerp.
	/// </summary>
	private float                  LerpTimer = 0f;

	/// <summary>
	/// Time accumulated while the last snapshot's linger elapses before the return lerp starts.
	/// </summary>
	private float                  lastDelay = 0f;

	/// <summary>
	/// Guard that stops GoToSnap from starting a second snap while one is animating.
	/// </summary>
	private bool                   snaping = false;
    #endregion

    #region Event Invokers

    /// <summary>
    /// Destroys any existing layer geometry, creates one cylinder or sphere per layer under
    /// geometryContainer, sizes and textures it, then sets the camera far plane. For VRType.Cube
    /// neither case matches, so only the cleanup and far-plane steps run.
    /// </summary>
    public void CreatePreview()
    {
        PrepareGeometryList();

        switch (GeometryType)
		{

			case VRType.Cylinder:               
				for (int i = 0; i < layers.Count; i++)
				{
					// PrepareGeometryList leaves the list empty, so Count equals i on every pass;
					// the test therefore always creates a new object and Insert(i) appends it.
					if(SceneGeometry.Count <= i || SceneGeometry[i] == null)
                    { 
                        // Movie and Texture layers get the plain prefab; a Sprite layer also hands
                        // the new renderer to its SpriteAnim, which must be set for that layer.
                        switch (layers[i].LayerType)
					    {
						    case ImageType.Movie:
							   SceneGeometry.Insert(i,Instantiate(cylinderPrefab));
							    break;
						    case ImageType.Texture:
							   SceneGeometry.Insert(i,Instantiate(cylinderPrefab));
							    break;
						    case ImageType.Sprite:
							    SceneGeometry.Insert(i,Instantiate<GameObject>(cylinderPrefab));
                                layers[i].SpriteAnim.ThreeSixtyLayerRenderer = SceneGeometry[i].GetComponent<Renderer>();
                                layers[i].SpriteAnim.UpdateSprite();
                                break;
					    }
                    }

					// Parenting under geometryContainer makes the layer follow the per-instance
					// offsets applied to that container.
					SceneGeometry[i].transform.parent = geometryContainer.transform;

					// Fake layer 0 is the only layer camera3D culls to (set in Awake) and the only
					// one the tap and aim raycasts test, so every layer must sit there to be seen
					// or hit.
					SceneGeometry[i].layer = LayerManager.FromFakeToReal(0);
					// Cylinders are raised by the layer's Elevation, while spheres stay centred.
					SceneGeometry[i].transform.localPosition = new Vector3(0, layers[i].Elevation, 0);

					// Radius grows 2000 per layer index plus ten times Distance so later layers
					// enclose earlier ones. Layer 1 with Distance 50 gets 10000 + 2000 + 500 =
					// 12500 on x and z, and its height is 10000 times Height.
					SceneGeometry[i].transform.localScale = new Vector3(10000 + (2000 * i) + (layers[i].Distance * 10), 10000 * layers[i].Height, 10000 + (2000 * i) + (layers[i].Distance * 10));

					// Movie layers get their surface from the video component in PrepareVideos
					// instead of a texture material.
					if (layers[i].LayerType != ImageType.Movie)
					{
						PrepareTextureLayer(i);
					}

                    PrepareParallax(i);
                    // These two walk every layer, so inside the loop they run once per layer.
                    // Layers not yet inserted are skipped by their bounds checks.
                    PrepareSprites();
                    PrepareVideos();
				}

				break;

			case VRType.Sphere:

				for (int i = 0; i < layers.Count; i++)
				{
					if (SceneGeometry.Count <= i || SceneGeometry[i] == null )
					{
                        switch (layers[i].LayerType)
                        {
                            case ImageType.Movie:
                                SceneGeometry.Insert(i, Instantiate(spherePrefab));
                                break;
                            case ImageType.Texture:
                                SceneGeometry.Insert(i, Instantiate(spherePrefab));
                                break;
                            case ImageType.Sprite:
                                SceneGeometry.Insert(i, Instantiate<GameObject>(spherePrefab));
                                layers[i].SpriteAnim.ThreeSixtyLayerRenderer = SceneGeometry[i].GetComponent<Renderer>();
                                layers[i].SpriteAnim.UpdateSprite();
                                break;
                        }
					}

					SceneGeometry[i].transform.parent = geometryContainer.transform;

                    SceneGeometry[i].layer = LayerManager.FromFakeToReal(0);

					SceneGeometry[i].transform.localPosition = Vector3.zero;
					// Spheres use the same radius formula as cylinders on all three axes, so layer
					// 0 with Distance 0 is 10000 wide in every direction.
					SceneGeometry[i].transform.localScale = new Vector3(10000 + (2000 * i) + (layers[i].Distance * 10), 10000 + (2000 * i) + (layers[i].Distance * 10), 10000 + (2000 * i) + (layers[i].Distance * 10));

					if (layers[i].LayerType != ImageType.Movie)
					{
						PrepareTextureLayer(i);
					}

                    PrepareParallax(i);
                    PrepareSprites();
                    PrepareVideos();
				}

				break;
		}

		// Starts at 2500 and keeps the largest layer radius; with two layers of Distance 0 the
		// radii are 10000 and 12000, so it ends at 12000.
		cameraFarPlane = 2500;
		for (int i = 0; i < layers.Count; i++)
		{
			if (cameraFarPlane < (10000 + (2000 * i) + (layers[i].Distance * 10)))
			{
				cameraFarPlane = (10000 + (2000 * i) + (layers[i].Distance * 10));
			}
		}

        // Reach to the cube: hypotenuse of the camera-to-first-child distance and 1000 times the
        // cube's x scale, plus 500 times that scale. A distance of 3000 with scale 1 gives
        // sqrt(9,000,000 + 1,000,000) ≈ 3162, plus 500, so 3662.
        float distRodar = Mathf.Sqrt(Mathf.Pow(Vector3.Distance(this.camera3D.transform.position, cubeVR.transform.GetChild(0).transform.position), 2) + Mathf.Pow(cubeScale.x * 1000, 2)) + (500 * this.cubeScale.x);
		// The far plane becomes the larger candidate: with a layer radius of 12000, 12000 / 10 =
		// 1200 is not above 3662, so the plane becomes 3662 + 1000 = 4662.
		if (cameraFarPlane / 10 > distRodar)
		{
			this.camera3D.farClipPlane = 1000 + cameraFarPlane / 10;
		}
		else
		{
			this.camera3D.farClipPlane = distRodar + 1000;
		}
		// Copies back the value the camera now holds so the serialized field matches it.
		this.cameraFarPlane = this.camera3D.farClipPlane;
    }
    #endregion

    public override string identifier
    {
        get { return _identifier; }
        set
        {
            _identifier = value;
            // An empty identifier falls back to the text of this component's fixed name before
            // ComponentUtils.FormatString produces the GameObject name.
            gameObject.name = ComponentUtils.FormatString(!string.IsNullOrEmpty(value) ? value : TextManager.GetText(name));
            // Touch maps and groups derive their own names from this identifier, so both are
            // renamed whenever it changes; group members are then turned toward the camera again.
            SetTouchMapsIdentifiers();
            SetGroupIdentifiers();
            GroupMembersSetup();
        }
    }

    /// <summary>
    /// Ignores fakeLayer and always pins the component to fake layer 0; the image view goes to
    /// Unity layer 0 while touch maps take the real layer mapped from fake 0.
    /// </summary>
    public override void ChangeLayer(int fakeLayer)
    {
        LayerManager.InsertComponentInLayer(this, 0);
        imageView.gameObject.layer = 0;
        touchMaps.gameObject.layer = LayerManager.FromFakeToReal(0);
        foreach (TouchMapComponent touchMap in touchMaps.GetComponentsInChildren<TouchMapComponent>(true))
        {
            touchMap.layer = LayerManager.FromFakeToReal(0);
        }
    }

    /// <summary>
    /// isRight has no effect, because ChangeLayer ignores its argument and uses fake layer 0.
    /// </summary>
    public override void SnapToLayer(bool isRight)
    {
        ChangeLayer(LayerManager.FromFakeToReal(0));
    }

    #region Touch
    
    /// <summary>
    /// Records where a recognized press lands on the image view, converted from the quad's UV into
    /// render-texture UV through the image view's tiling and offset.
    /// </summary>
    void OnPress(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == TouchScript.Gestures.Gesture.GestureState.Recognized)
		{
			RaycastHit hit = default(RaycastHit);

			isTap = true;

            tapTextureCoord = -Vector2.one;

			Gesture gesture = sender as Gesture;
			
			if (gesture.GetTargetHitResult(out hit))
			{
                // Example: hit UV (0.5, 0.5) with tiling (0.5, 1) and offset (0.25, 0) gives (0.5
                // × 0.5 + 0.25, 0.5) = (0.5, 0.5), the centre of the rendered image.
                tapTextureCoord = Vector2.Scale(hit.textureCoord, imageView.tiling) + imageView.offset;
            }
		}
	}

	/// <summary>
	/// Completes a tap only if the press hit the image view and no pan, scale or rotate cleared
	/// isTap since.
	/// </summary>
	void OnRelease(object sender, GestureStateChangeEventArgs args)
	{
        if (args.State == TouchScript.Gestures.Gesture.GestureState.Recognized && isTap && tapTextureCoord != -Vector2.one)
		{
			RaycastHit hit;
			
			// Only the view's own layer is tested, so objects on other layers cannot catch the
			// tap.
			LayerMask myLayerMask = (1 << LayerManager.FromFakeToReal(0));
			// Scales the stored UV by the render texture's pixel size to obtain a screen point for
			// camera3D; (0.5, 0.5) on a 512 × 512 texture becomes (256, 256).
			Ray ray = this.camera3D.ScreenPointToRay(Vector2.Scale(renderSize, tapTextureCoord));

            if (Physics.Raycast(ray, out hit, float.MaxValue, myLayerMask))
            {
                // Editor-only visual aid that draws the ray in the scene view.
                Debug.DrawRay(ray.origin, ray.direction * float.MaxValue, Color.black, float.MaxValue);

                // One hit can activate several receivers: a SolnonexButtonBase gets the full
                // begin, end and activation sequence, a ButtonComponent gets DoTouch, and a
                // TouchMapComponent on the parent gets a committing touch test.
                SolnonexButtonBase selectedButton = hit.transform.GetComponent<SolnonexButtonBase>();

                if (selectedButton != null)
                {
                    selectedButton.TouchBeginInvoker();
                    selectedButton.TouchEndInvoker();
                    selectedButton.ActivationInvoker();
                }

                ButtonComponent buttonComp = hit.transform.GetComponent<ButtonComponent>();
                if (buttonComp != null)
                {
                    buttonComp.DoTouch();
                }

                // Reads the hit's parent without a null check, so any collider reachable on this
                // layer is expected to have a parent.
                TouchMapComponent tmapComp = hit.transform.parent.GetComponent<TouchMapComponent>();
                if (tmapComp != null)
                {
                    tmapComp.IsTouchInMap(hit, true);
                }
            }
        }
	}
	#endregion

	/// <summary>
	/// Copies the layer's automatic movement, angle speed, head-movement amount and ping-pong
	/// settings onto the geometry's CardboardParallaxBehaviour, if it has one.
	/// </summary>
	void PrepareParallax(int i)
	{
        CardboardParallaxBehaviour movimentComponent = SceneGeometry[i].GetComponent<CardboardParallaxBehaviour>();
		if (movimentComponent != null)
		{
			movimentComponent.automaticMovimentSpeed = layers[i].UVMoveSpeed;
			movimentComponent.automaticAngleMovimentSpeed = layers[i].AngleMoveSpeed;
			movimentComponent.cardboardHeadMovimentAmount = layers[i].HeadMoveAmount;
			movimentComponent.automaticPingPong = layers[i].PingPong;
			movimentComponent.pingPongTime = layers[i].PingPongTime;
		}
	}

    /// <summary>
    /// Turns off head tracking on every geometry's parallax component; unlike PrepareParallax there
    /// is no null check, so each entry must carry the component.
    /// </summary>
    void StopParallax()
    {
        for (int i = 0; i < SceneGeometry.Count; i++)
        {
            CardboardParallaxBehaviour movimentComponent = SceneGeometry[i].GetComponent<CardboardParallaxBehaviour>();
            movimentComponent.DisableHeadTracking();
        }
    }

    /// <summary>
    /// Counterpart of StopParallax with the same requirement that every geometry entry carries a
    /// CardboardParallaxBehaviour.
    /// </summary>
    void StartParallax()
    {
        for (int i = 0; i < SceneGeometry.Count; i++)
        {
            CardboardParallaxBehaviour movimentComponent = SceneGeometry[i].GetComponent<CardboardParallaxBehaviour>();
            movimentComponent.EnableHeadTracking();
        }
    }

    /// <summary>
    /// Pushes each sprite layer's tiling and offset into its SpriteAnim and refreshes it; layers
    /// without geometry at their index or without a SpriteAnim are skipped.
    /// </summary>
    void PrepareSprites()
    {
        for (int i = 0; i < layers.Count; i++)
        {
            if (layers[i].LayerType == ImageType.Sprite && i < SceneGeometry.Count && SceneGeometry[i] != null && layers[i].SpriteAnim != null)
            {
                // Without a custom tiling the flag is cleared, so the SpriteAnim falls back to its
                // own mapping.
                if (layers[i].customTilingOffset)
                {
                    layers[i].SpriteAnim.useCustomTilingAndOffset = true;
                    layers[i].SpriteAnim.tiling360 = this.layers[i].tiling;
                    layers[i].SpriteAnim.offset360 = this.layers[i].offset;
                }
                else
                {
                    layers[i].SpriteAnim.useCustomTilingAndOffset = false;
                }
                layers[i].SpriteAnim.UpdateSprite();
            }
        }
    }

    /// <summary>
    /// Hands each movie layer's geometry renderer to its video component, skipping indexes where no
    /// geometry exists yet.
    /// </summary>
    void PrepareVideos()
    {
        for (int i = 0; i < layers.Count; i++)
        {
            if (layers[i].LayerType == ImageType.Movie && i < SceneGeometry.Count && SceneGeometry[i] != null)
            {
                PrepareVideoLayer(i);
            }
        }
    }
    
    /// <summary>
    /// Re-applies texture materials to all non-movie layers; it indexes SceneGeometry directly, so
    /// it needs at least as many geometry entries as layers.
    /// </summary>
    void PrepareTextures()
	{
        for (int i = 0; i < layers.Count; i++)
        {
			if (layers[i].LayerType != ImageType.Movie && SceneGeometry[i] != null)
			{
				PrepareTextureLayer(i);
            }

        }
    }

	/// <summary>
	/// Only Texture layers receive a material here; Sprite layers pass through unchanged because
	/// their SpriteAnim drives the renderer. Each call creates a new Material.
	/// </summary>
	void PrepareTextureLayer(int i)
	{
		if (layers[i].LayerType == ImageType.Texture)
		{
			switch (layers[i].alphaShader)
			{
				case LayerShader.Cutout:
					SceneGeometry[i].GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent Cutout"));
					break;
				case LayerShader.Transparent:
					SceneGeometry[i].GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
					break;
				case LayerShader.Texture:
					SceneGeometry[i].GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
					break;
			}
			
			// Reading material after setting sharedMaterial gives this renderer its own instance,
			// and texture, tiling and offset are then set on that instance.
			SceneGeometry[i].GetComponent<Renderer>().material.mainTexture = layers[i].layerTexture;
			SceneGeometry[i].GetComponent<Renderer>().material.SetTextureScale("_MainTex", layers[i].tiling);
			SceneGeometry[i].GetComponent<Renderer>().material.SetTextureOffset("_MainTex", layers[i].offset);
			
			// _Cutoff is the alpha threshold of the cutout shader, so it is set only when that
			// shader was chosen.
			if (layers[i].alphaShader == LayerShader.Cutout)
			{
				SceneGeometry[i].GetComponent<Renderer>().material.SetFloat("_Cutoff", layers[i].alphaCutoff);
			}
		}
	}

    /// <summary>
    /// Points the layer's video component at the geometry renderer and hides the component's own
    /// view, so the video appears only on the 360 surface.
    /// </summary>
    void PrepareVideoLayer(int i)
    {
        Renderer render = SceneGeometry[i].GetComponent<Renderer>();

        UIVideoComponent videoComp = layers[i].uiVideoComponent;

        if(videoComp == null)
        {
            return;
        }

        videoComp.SetRenderObject(render);
        videoComp.visibleSelf = false;
    }

    void PrepareMediaPlayers()
    {
    }

    /// <summary>
    /// Makes sure SceneGeometry exists and is empty. DestroyImmediate removes old objects at once,
    /// so new ones can be created in the same call.
    /// </summary>
    void PrepareGeometryList()
    {
        if (SceneGeometry == null)
        {
            SceneGeometry = new List<GameObject>();
            return;
        }

        foreach (var item in SceneGeometry)
        {
            DestroyImmediate(item);
        }

        SceneGeometry.Clear();
    }
    
    /// <summary>
    /// Same cleanup as PrepareGeometryList but leaves a null list as null.
    /// </summary>
    public void ClearGeometry()
    {
        if (SceneGeometry != null)
        {
            foreach (var item in SceneGeometry)
            {
                DestroyImmediate(item);
            }

            SceneGeometry.Clear();
        }
    }

    public void HideCube()
	{
		cubeVR.SetActive(false);
	}

	/// <summary>
	/// Re-enables every child face as well, which undoes ShowTopBottom.
	/// </summary>
	public void ShowCube()
	{
		cubeVR.SetActive(true);
        for (int i = 0; i < cubeVR.transform.childCount; i++)
        {
            cubeVR.transform.GetChild(i).gameObject.SetActive(true);
        }
	}
	
	/// <summary>
	/// Hides only the four side faces; Top and Bottom keep whatever active state they had.
	/// </summary>
	public void ShowTopBottom()
	{
		cubeVR.SetActive(true);
		cubeVR.transform.FindChild("Front").gameObject.SetActive(false);
		cubeVR.transform.FindChild("Back").gameObject.SetActive(false);
		cubeVR.transform.FindChild("Right").gameObject.SetActive(false);
		cubeVR.transform.FindChild("Left").gameObject.SetActive(false);
	}
	
	/// <summary>
	/// True when the physical device is held in the other family from the screen, such as a
	/// LandscapeLeft screen with a Portrait device. Flat, unknown and editor cases return false.
	/// OnPan swaps its x and y deltas when this is true.
	/// </summary>
	bool IsDeviceTilted()
	{

		if (Input.deviceOrientation == DeviceOrientation.FaceDown ||
		    Input.deviceOrientation == DeviceOrientation.FaceUp ||
		    Input.deviceOrientation == DeviceOrientation.Unknown ||
		    Application.isEditor)
		{
			return false;
		}

		switch(Screen.orientation)
		{
			case ScreenOrientation.LandscapeLeft:
			case ScreenOrientation.LandscapeRight:
				if (Input.deviceOrientation != DeviceOrientation.LandscapeRight &&
				    Input.deviceOrientation != DeviceOrientation.LandscapeLeft)
				{
					return true;
				}
				break;
			case ScreenOrientation.Portrait:
			case ScreenOrientation.PortraitUpsideDown:
				if (Input.deviceOrientation != DeviceOrientation.Portrait &&
				    Input.deviceOrientation != DeviceOrientation.PortraitUpsideDown)
				{
					return true;
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// Returns true for a LandscapeRight screen with the device in PortraitUpsideDown,
	/// LandscapeLeft or Portrait, for a Portrait screen with a LandscapeRight device, and for a
	/// PortraitUpsideDown screen with a LandscapeLeft device. OnPan then negates the yaw delta.
	/// </summary>
	bool isHorizontalInverted()
	{

		if (Input.deviceOrientation == DeviceOrientation.FaceDown ||
		    Input.deviceOrientation == DeviceOrientation.FaceUp ||
		    Input.deviceOrientation == DeviceOrientation.Unknown ||
		    Application.isEditor)
		{
			return false;
		}

		if (Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown ||
			    Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||
			    Input.deviceOrientation == DeviceOrientation.Portrait)
			{
				return true;
			}
		}

		if (Screen.orientation == ScreenOrientation.Portrait &&
		    Input.deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			return true;
		}
		
		if (Screen.orientation == ScreenOrientation.PortraitUpsideDown &&
		    Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true for a Portrait screen with a LandscapeLeft device, a PortraitUpsideDown screen
	/// with a LandscapeRight device, or a LandscapeLeft screen with a PortraitUpsideDown device;
	/// otherwise false.
	/// </summary>
	bool isVerticalInverted()
	{

		if (Input.deviceOrientation == DeviceOrientation.FaceDown ||
		    Input.deviceOrientation == DeviceOrientation.FaceUp ||
		    Input.deviceOrientation == DeviceOrientation.Unknown ||
		    Application.isEditor)
		{
			return false;
		}

		if (Screen.orientation == ScreenOrientation.Portrait &&
		    Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			return true;
		}

		if (Screen.orientation == ScreenOrientation.PortraitUpsideDown &&
		    Input.deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			return true;
		}

		if (Screen.orientation == ScreenOrientation.LandscapeLeft &&
		    Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Began pauses auto rotation when the active mode allows panning, Changed turns the view, and
	/// Ended moves STOP to WAIT so auto rotation resumes after maxWaitTime.
	/// </summary>
	void OnPan(object sender, GestureStateChangeEventArgs args)
	{
		switch (args.State)
		{
			case TouchScript.Gestures.Gesture.GestureState.Began:

				// With the gyroscope tracking, GyroOnRotation decides whether panning applies; NO
				// (0) leaves auto rotation running.
				if (tracking)
				{
					if (GyroOnRotation != 0)
					{
						state = State.STOP;
					}
				}
				else
				{
                    if (GyroOffRotation != 0)
					{
						state = State.STOP;
					}
				}

				// Any pan cancels a pending tap, so a drag that ends on a button does not press
				// it.
				isTap = false;

				break;

			case TouchScript.Gestures.Gesture.GestureState.Changed:

                // Pans are ignored during a tour so they cannot fight its tweens.
                if (TourActive)
                {
                    return;
                }
            
                var gesture = (sender as PanGesture);

				if (gesture.LocalDeltaPosition != Vector3.zero)
				{

					// Horizontal finger motion becomes yaw (around y) and vertical motion becomes
					// pitch (around x, negated).
					Vector3 delta = Vector3.zero;
					delta.y = gesture.LocalDeltaPosition.x;
					delta.x = -gesture.LocalDeltaPosition.y;

					// When the device is held across the screen's orientation, the axes are
					// swapped so finger motion still matches what the user sees.
					if (IsDeviceTilted())
					{
						float temp = delta.x;
						delta.x = delta.y;
						delta.y = temp;
					}

					if (isHorizontalInverted())
					{
						delta.y = -delta.y;
					}
					
					if (tracking)
					{
						// With tracking, only yaw is allowed. It turns the parent of the cardboard
						// instance or camera in world space, so yaw stays around global up. With
						// speed 1, a 10-unit delta turns 1 degree.
						if ((GyroOnRotation & DirectionGyro.HORIZONTAL) != 0)
						{
							Vector3 direction = new Vector3(0, delta.y, 0);
							if (usingCb)
								CardboardManager.CardboardMainInstance.transform.parent.Rotate(-direction * 0.1f *speed, Space.World);
							else
								camera3D.transform.parent.Rotate(-direction * 0.1f * speed, Space.World);

						}
					}
					else
					{
						if ((GyroOffRotation & DirectionNoGyro.HORIZONTAL) != 0)
						{
							Vector3 direction = new Vector3(0, delta.y, 0);
							if (usingCb)
								CardboardManager.CardboardMainInstance.transform.parent.Rotate(-direction * 0.1f * speed, Space.World);                         
							else
								camera3D.transform.parent.Rotate(-direction * 0.1f * speed, Space.World);             
						}

						// Pitch is applied only without tracking and is clamped to ±85 degrees so
						// the view cannot flip over the poles.
						if ((GyroOffRotation & DirectionNoGyro.VERTICAL) != 0)
						{

							Vector3 direction = new Vector3(delta.x, 0, 0);
							//check if the actual parent RotX is more than (90 - 5)
							if (usingCb)
							{
                                // Euler x runs from 0 to 360, so values above 180 are shifted down
                                // to -180..180 before the ±85 comparison; 350 becomes -10.
                                float actualAngle = CardboardManager.CardboardMainInstance.transform.localRotation.eulerAngles.x > 180 ? CardboardManager.CardboardMainInstance.transform.localRotation.eulerAngles.x - 360 : CardboardManager.CardboardMainInstance.transform.localRotation.eulerAngles.x;
								// The new pitch is actualAngle - direction.x × 0.1 × speed. At 80
								// degrees with speed 1 and delta.x -100 it would reach 90, so
								// direction.x is rescaled to -(85 - 80) / 0.1 = -50 and the pitch
								// lands exactly on 85.
								if (actualAngle - direction.x * 0.1f * speed > 85)
								{
									direction = new Vector3(-Mathf.Max(85 - actualAngle, 0.0f) / (0.1f * speed), 0, 0);
								}
								// Mirror of the upper clamp: at -80 with delta.x 100 the result
								// would be -90, so direction.x becomes -min(-5, 0) / 0.1 = 50 and
								// the pitch stops at -85.
								if (actualAngle - direction.x * 0.1f * speed < -85)
								{
                                    direction = new Vector3(-Mathf.Min((-85 - actualAngle), 0.0f) / (0.1f * speed), 0, 0);
								}

                                // Pitch turns in the object's own space, so it applies after the
                                // parent's yaw.
                                CardboardManager.CardboardMainInstance.transform.Rotate(-direction * 0.1f * speed, Space.Self);
							}
							else
							{
                                float actualAngle = camera3D.transform.localRotation.eulerAngles.x > 180 ? camera3D.transform.localRotation.eulerAngles.x - 360 : camera3D.transform.localRotation.eulerAngles.x;
								if (actualAngle - direction.x * 0.1f * speed > 85)
								{
									direction = new Vector3(-Mathf.Max(85 - actualAngle, 0.0f) / (0.1f * speed), 0, 0);
								}
								if (actualAngle - direction.x * 0.1f * speed < -85)
								{
                                    direction = new Vector3(-Mathf.Min((-85 - actualAngle), 0.0f) / (0.1f * speed), 0, 0);
								}
                                camera3D.transform.Rotate(-direction * 0.1f * speed, Space.Self);
							}
						}
					}
				}

				break;

			case TouchScript.Gestures.Gesture.GestureState.Ended:
                
				// Only a pan that actually stopped auto rotation moves it to WAIT; a pan that left
				// PLAY running changes nothing.
				if (state == State.STOP)
                {
					state = State.WAIT;
				}
                
				break;
		}
	}

	/// <summary>
	/// Divides the FOV by the pinch factor, so spreading the fingers (factor above 1) narrows the
	/// FOV and zooms in: 60 / 1.2 = 50.
	/// </summary>
	void OnScale(object sender, GestureStateChangeEventArgs args)
	{

		if (args.State == TouchScript.Gestures.Gesture.GestureState.Changed)
		{
			isTap = false;
			var gesture = (sender as ScaleGesture);
			
			if (Mathf.Abs(gesture.LocalDeltaScale - 1) > 0f)
			{
				float newFov = camera3D.fieldOfView / gesture.LocalDeltaScale;
				
				// A result outside scaleMin..scaleMax is dropped rather than clamped, so that
				// frame's zoom step is lost entirely.
				if (newFov >= scaleMin && newFov <= scaleMax)
				{
					camera3D.fieldOfView = newFov;
				}
			}
		}

	}
	
	void OnRotate(object sender, GestureStateChangeEventArgs args)
	{
		// Twisting is allowed only when rotateZ is on, and while tracking only if
		// rotateZWhileTracking is also on.
		if (rotateZ == false || (tracking && rotateZWhileTracking == false))
			return;

		if (args.State == TouchScript.Gestures.Gesture.GestureState.Changed)
		{
			isTap = false;
			var gesture = (sender as RotateGesture);
			
			// Changes of 0.01 degrees or less are ignored; larger ones roll the camera around its
			// own forward axis.
			if (Mathf.Abs(gesture.LocalDeltaRotation) > 0.01f)
			{
                camera3D.transform.Rotate(new Vector3(0,0, -gesture.LocalDeltaRotation), Space.Self);
            }
		}
	}
	#region Camera movimentation

	/// <summary>
	/// Without a cardboard setup it only logs a warning and still starts entering VR mode.
	/// </summary>
	public void EnableVRMode()
	{
        if (!usingCb)
        {
            UnifyDebugger.LogWarning("Can not enter VR mode since Gyroscope is not enabled.");
        }

        StartCoroutine(EnableVRModeCoroutine());
    }

    public void DisableVRMode()
    {
        StartCoroutine(DisableVRModeCoroutine());
    }

    /// <summary>
    /// PLAY makes Update apply autoRotate every frame.
    /// </summary>
    [SuperTriggerAction("Play Rotation", "Description for the <b>Play Rotation</b> action.")]
	public void PlayRotation()
	{
		state = State.PLAY;
	}

	[SuperTriggerAction("Stop Rotation", "Description for the <b>Stop Rotation</b> action.")]
	public void StopRotation()
	{
		state = State.STOP;
	}

	/// <summary>
	/// Starts a tour only when none is active. With an empty snapshot list only the flag and the
	/// started events change.
	/// </summary>
	[SuperTriggerAction("Play Snap Tour", "Description for the <b>Play Snap Tour</b> action.")]
	public void SnapshotTour()
	{
		if (!TourActive)
		{
            TourActive = true;           
			// Raised both by registered name and through the invoker, so listeners registered
			// through eventsList and through the event field are both reached.
			RaiseEvent(evStartedSnapTour);
			RaiseEvent(this.onStartedSnapTourInvoker);

            if (snapshotsList.Count > 0)
			{
				currentSnap = 0;
				_originalFoV = camera3D.fieldOfView;

				// Tween that brings the camera parent's local rotation to zero over the first
				// snapshot's KeyTime.
				Hashtable parametersCameraParent = new Hashtable();
				parametersCameraParent.Add("name", "CardboardReset");
				parametersCameraParent.Add("rotation", Vector3.zero);
				parametersCameraParent.Add("islocal", true);
				parametersCameraParent.Add("time", snapshotsList[currentSnap].KeyTime);
				parametersCameraParent.Add("easetype", (iTween.EaseType)snapTourEaseType);
				
				// Tween that turns to the first snapshot over the same KeyTime; on completion it
				// calls LingerAndGotoNext on this GameObject, which chains every later step.
				Hashtable paramtersCamera3D = new Hashtable();
				paramtersCamera3D.Add("name", "CardboardReset2");
				paramtersCamera3D.Add("rotation", snapshotsList[currentSnap].camera3DRotation);
				paramtersCamera3D.Add("islocal", true);
				paramtersCamera3D.Add("time", snapshotsList[currentSnap].KeyTime);
				paramtersCamera3D.Add("easetype", (iTween.EaseType)snapTourEaseType);
				paramtersCamera3D.Add("oncomplete", "LingerAndGotoNext");
				paramtersCamera3D.Add("oncompletetarget", gameObject);
				
				// While the gyroscope is tracking, tracking is suspended, table mode is saved and
				// forced off, and the camera parent is also zeroed.
				if (tracking)
				{
					CardboardManager.DisableTracking();
					if (!useParallax)
						StopParallax();

					tracking = false;
					tableModeOriginal = tableMode;
					tableMode = false;
					iTween.RotateTo(camera3D.transform.parent.gameObject, parametersCameraParent);
				}
				
				// usingCb is set only where camera3D becomes the cardboard camera, so here the
				// cardboard instance and its parent are zeroed while camera3D's parent takes the
				// snapshot rotation.
				if (usingCb)
				{
					iTween.RotateTo(CardboardManager.CardboardMainInstance.transform.parent.gameObject, parametersCameraParent);
					iTween.RotateTo(CardboardManager.CardboardMainInstance.gameObject, parametersCameraParent);
					
					iTween.RotateTo(camera3D.transform.parent.gameObject, paramtersCamera3D);
                }
				else
				{
					// Without cardboard the camera parent is zeroed and the camera itself turns to
					// the first snapshot.
					if (!useParallax)
						StopParallax();
					iTween.RotateTo(camera3D.transform.parent.gameObject, parametersCameraParent);
					iTween.RotateTo(camera3D.gameObject, paramtersCamera3D);
				}

                //reset parallax
                if(!useParallax)
                    CardboardParallaxBehaviour.ResetParallaxes();
                
            }
			
		}
	}

    /// <summary>
    /// Advances the tour one snapshot after the previous one lingers. The transition lasts
    /// KeyTime[n] - (Linger[n-1] + KeyTime[n-1]), so KeyTime acts as the arrival time from the tour
    /// start: previous KeyTime 2 with Linger 1 and current KeyTime 6 gives a 1 s delay, then a 3 s
    /// move that arrives at 6.
    /// </summary>
    public void LingerAndGotoNext()
    {
        if (!tourStoped && TourActive)
        {
            currentSnap++;

            if (currentSnap < snapshotsList.Count)
            {
                Hashtable parametersCameraParent = new Hashtable();
                parametersCameraParent.Add("name", "360SnapTourRot" + currentSnap);
                parametersCameraParent.Add("rotation", snapshotsList[currentSnap].camera3DRotation);
                parametersCameraParent.Add("islocal", true);
                parametersCameraParent.Add("time", snapshotsList[currentSnap].KeyTime - (snapshotsList[currentSnap - 1].LingerTime + snapshotsList[currentSnap - 1].KeyTime));
                parametersCameraParent.Add("easetype", (iTween.EaseType)snapTourEaseType);
                parametersCameraParent.Add("delay", snapshotsList[currentSnap - 1].LingerTime);

                // Rotation and FOV tweens share the same delay and duration. Only the FOV tween
                // carries oncomplete, so it drives the chain.
                iTween.RotateTo(camera3D.transform.parent.gameObject, parametersCameraParent);

                Hashtable parametersCamera3D = new Hashtable();
                parametersCamera3D.Add("name", "360SnapTourFoV" + currentSnap);
                parametersCamera3D.Add("from", camera3D.fieldOfView);
                parametersCamera3D.Add("to", snapshotsList[currentSnap].cameraFOV);
                parametersCamera3D.Add("time", snapshotsList[currentSnap].KeyTime - (snapshotsList[currentSnap - 1].LingerTime + snapshotsList[currentSnap - 1].KeyTime));
                parametersCamera3D.Add("easetype", (iTween.EaseType)snapTourEaseType);
                parametersCamera3D.Add("onupdate", "CameraFoVUpdate");
                parametersCamera3D.Add("onupdatetarget", this.gameObject);
                parametersCamera3D.Add("oncomplete", "LingerAndGotoNext");
                parametersCamera3D.Add("delay", snapshotsList[currentSnap - 1].LingerTime);
                parametersCamera3D.Add("oncompletetarget", gameObject);
                                
                // Each step's tween name includes the snapshot index, so steps are told apart by
                // name.
                iTween.ValueTo(camera3D.gameObject, parametersCamera3D);
            }
            else
            {
                // After the last snapshot, EndTour arms the return, and PostTourReset first waits
                // out that snapshot's LingerTime.
                EndTour();
            }
        }
    }

    /// <summary>
    /// Tween update callback; once tourStoped is set, late updates no longer change the FOV.
    /// </summary>
    public void CameraFoVUpdate(float newValue)
    {
        if (!tourStoped)
        {
            camera3D.fieldOfView = newValue;
        }
    }

    /// <summary>
    /// Sets the FOV without the tourStoped check that CameraFoVUpdate applies.
    /// </summary>
    public void CameraFoVReset(float newValue)
    {
        camera3D.fieldOfView = newValue;
    }

    /// <summary>
    /// Stops both camera tweens at once and goes straight to the return; tourStoped makes
    /// PostTourReset skip the final linger wait.
    /// </summary>
    [SuperTriggerAction("Stop Snap Tour", "Description for the <b>Stop Snap Tour</b> action.")]
	public void StopTour()
	{
		if (TourActive && !tourStoped)
		{
			tourStoped = true;
			iTween.Stop(camera3D.gameObject);
			// A snap's tween stopped here never calls EndGotoSnap.
			snaping = false;
			iTween.Stop(camera3D.transform.parent.gameObject);
            
            EndTour();
            
        }
	}

    /// <summary>
    /// Records the start rotation and arms the per-frame return handled by PostTourReset.
    /// </summary>
    public void EndTour()
    {
        LerpTimer = 0;
        lastDelay = 0;
        lastCameraPos = camera3D.transform.parent.localRotation;
        ResetingTour = true;
    }
    
	/// <summary>
	/// Called each frame while ResetingTour is set. It waits out the last linger on a natural end,
	/// lerps the camera parent from its rotation at EndTour to the parallax quaternion over 2 s,
	/// then clears tour state.
	/// </summary>
	public void PostTourReset()
	{
        if (TourActive && !tourStoped)
        {
            // On a natural end at least one snapshot has been reached, so the last index exists.
            if (lastDelay < snapshotsList[snapshotsList.Count - 1].LingerTime)
            {
                lastDelay += Time.deltaTime;
                return;
            }
        }

        LerpTimer += Time.deltaTime;
		// After 0.5 s the blend factor is 0.25. Quaternion.Lerp clamps the factor at 1, so the
		// final frames hold the target.
		camera3D.transform.parent.localRotation = Quaternion.Lerp(lastCameraPos, CardboardParallaxBehaviour.cardboardQuaternion, LerpTimer / (2.0f));
		
		if (LerpTimer >= 2.0f)
		{
            // The stopped events are raised only when a tour was active.
            if (TourActive)
            {
                RaiseEvent(evStoppedSnapTour);
                RaiseEvent(this.onStoppedSnapTourInvoker);
            }
            
            ResetingTour = false;
            TourActive = false;
            tourStoped = false;
			// Restores the table mode saved when the tour began, then resumes gyroscope tracking
			// and parallax if the tour stopped them.
			tableMode = tableModeOriginal;
			if (usingCb)
			{
                tracking = true;
                CardboardManager.EnableTracking();
            }
            if (!useParallax)
                StartParallax();
        }
	}
	
	/// <summary>
	/// Zeroes the manual yaw held by the cardboard instance's parent, or by the camera parent
	/// without cardboard.
	/// </summary>
	public void ResetManualRotation()
	{
		if (usingCb)
			CardboardManager.CardboardMainInstance.transform.parent.localEulerAngles = Vector3.zero;
		else
			camera3D.transform.parent.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Animates to snapshot i over 1 s in rotation and FOV. An index beyond the list, or a snap
	/// still running, skips that animation, but with cardboard the reset of the manual rotation
	/// below still runs.
	/// </summary>
	public void GoToSnap(int i)
	{
		bool startSnap = i < snapshotsList.Count && !snaping;
		if (usingCb && startSnap)
		{
			CardboardManager.DisableTracking();
			
		}

        if (!useParallax && startSnap)
            StopParallax();
        // The snaping flag blocks a new snap until EndGotoSnap, or a stop of its tween, clears it.
        if (startSnap)
		{
			snaping = true;
			Hashtable parametersCameraParent = new Hashtable();
			parametersCameraParent.Add("name", "360Snapshot" + i);
			parametersCameraParent.Add("rotation", snapshotsList[i].camera3DRotation);
			parametersCameraParent.Add("islocal", true);
			parametersCameraParent.Add("time", 1.0f);
			parametersCameraParent.Add("easetype", (iTween.EaseType)snapTourEaseType);
			
			// With cardboard the parent carries the snapshot rotation; without it the camera
			// itself does.
			if (usingCb)
				iTween.RotateTo(camera3D.transform.parent.gameObject, parametersCameraParent);
			else
				iTween.RotateTo(camera3D.gameObject, parametersCameraParent);
		
			// This FOV tween is unnamed, and its completion calls EndGotoSnap, which clears the
			// snaping guard.
			Hashtable parametersCamera3D = new Hashtable();
			parametersCamera3D.Add("from", camera3D.fieldOfView);
			parametersCamera3D.Add("to", snapshotsList[i].cameraFOV);
			parametersCamera3D.Add("time", 1.0f);
			parametersCamera3D.Add("easetype", (iTween.EaseType)snapTourEaseType);
			parametersCamera3D.Add("onupdate", "CameraFoVUpdate");
			parametersCamera3D.Add("onupdatetarget", this.gameObject);
			parametersCamera3D.Add("oncomplete", "EndGotoSnap");
			parametersCamera3D.Add("oncompletetarget", gameObject);

			iTween.ValueTo(camera3D.gameObject, parametersCamera3D);
		}
		
		// The cardboard instance and its parent are zeroed over the same 1 s, so manual yaw does
		// not add onto the snapshot view.
		if (usingCb)
		{
			Hashtable parametersCameraParent = new Hashtable();
			parametersCameraParent.Add("name", "ManReset");
			parametersCameraParent.Add("rotation", Vector3.zero);
			parametersCameraParent.Add("islocal", true);
			parametersCameraParent.Add("time", 1.0f);
            parametersCameraParent.Add("easetype", (iTween.EaseType)snapTourEaseType);

            iTween.RotateTo(CardboardManager.CardboardMainInstance.transform.parent.gameObject, parametersCameraParent);
            iTween.RotateTo(CardboardManager.CardboardMainInstance.gameObject, parametersCameraParent);
		}
		
		
	}
    /// <summary>
    /// Runs when the snap FOV tween completes. Tracking is resumed only if the tracking flag is
    /// still set, since GoToSnap suspended it without clearing the flag.
    /// </summary>
    public void EndGotoSnap()
    {
        snaping = false;
        if (usingCb && tracking)
        {
            CardboardManager.EnableTracking();
        }
        // The parallax GoToSnap stopped restarts too, except on a cardboard that is not tracking.
        if (!useParallax && (tracking || !usingCb))
            StartParallax();
    }
    #endregion
    #region Skybox

    /// <summary>
    /// Looked up by name on every access rather than cached.
    /// </summary>
    Shader shaderSkybox { get { return Shader.Find("Mobile/Skybox"); } }
    Skybox skybox { get { return camera3D.GetComponent<Skybox>(); } }
    /// <summary>
    /// Pixel size of camera3D's render target; it needs a target, which VR mode removes while
    /// active.
    /// </summary>
    Vector2 renderSize { get { return new Vector2(camera3D.targetTexture.width, camera3D.targetTexture.height); } }

	/// <summary>
	/// Slot order follows VRSide, so the array must keep six entries.
	/// </summary>
	public Texture GetTexture(VRSide side)
	{
		return _textures[(int)side];
	}

	public void SetTexture(VRSide side, Texture tex)
	{
		_textures[(int)side] = tex;
	}

    /// <summary>
    /// Crops the square or wide render texture to the window's aspect by shrinking tiling on the
    /// longer render axis and centring it with offset.
    /// </summary>
    private void UpdateWindow()
    {
        imageView.currentSize = windowSize;

        Vector2 tiling = Vector2.one;
        Vector2 offset = Vector2.zero;
        float windowAspect = imageView.currentSize.x / imageView.currentSize.y;
        float renderAspect = (float)camera3D.targetTexture.width / camera3D.targetTexture.height;
        // Example: a 256 × 512 window (0.5) on a 512 × 512 texture (1.0) takes this branch, giving
        // tiling x 0.5 and offset x 0.25.
        if (windowAspect <= renderAspect)
        {
            tiling.x = windowAspect / renderAspect;
            offset.x = (1 - tiling.x) / 2;
        }
        else
        {
            // Example: a 512 × 256 window (2.0) on 512 × 512 uses inverted ratios 0.5 and 1.0, so
            // tiling y is 0.5 and offset y is 0.25.
            windowAspect = imageView.currentSize.y / imageView.currentSize.x;
            renderAspect = (float)camera3D.targetTexture.height / camera3D.targetTexture.width;
            
            tiling.y = windowAspect / renderAspect;
            offset.y = (1 - tiling.y) / 2;
        }

        imageView.tiling = tiling;
        imageView.offset = offset;
    }
    /// <summary>
    /// Replaces camera3D's render texture with a new one sized from the render enums. checkDelete
    /// true destroys the old texture asset, while false only detaches it.
    /// </summary>
    private void UpdateCameraRender(bool checkDelete)
	{
		if (camera3D.targetTexture != null)
		{
			if (checkDelete)
				GameObject.DestroyImmediate(camera3D.targetTexture, true);
			else
				camera3D.targetTexture = null;
		}
		// The 512 × 512 size given to the constructor is overwritten before Create allocates the
		// texture.
		RenderTexture tex = new RenderTexture(512,512, 24);
		// renderWidth a512 (5) gives 2^9 = 512 pixels; renderAA a2 (1) gives 2 samples.
		tex.width = (int)Mathf.Pow(2, (int)renderWidth + 4);
		tex.height = (int)Mathf.Pow(2, (int)renderHeight + 4);
		tex.antiAliasing = (int)Mathf.Pow(2, (int)renderAA);
		tex.filterMode = FilterMode.Bilinear;
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.name = "MemoryRenderTexture";
		// The same texture goes to the camera and the image view, which is what puts the 3D view
		// on the page.
		camera3D.targetTexture = tex;
		imageView.texture = tex;
		tex.Create();
		imageView.Reset();
		camera3D.enabled = false;
		camera3D.enabled = true; 
	}
    /// <summary>
    /// Gives each cube face a new material from cubeShaders, read in VRSide order, plus that face's
    /// texture; faces using the cutout shader also get cubeCutoff.
    /// </summary>
    public void UpdateCube(LayerShader shader)
    {
        // Unlit/Texture is the fallback when an entry holds none of the three shader values.
        var shaderToFind = Shader.Find("Unlit/Texture");
        switch (cubeShaders[0])
        {
                case LayerShader.Cutout:
                    shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                    break;
                case LayerShader.Transparent:
                    shaderToFind = Shader.Find("Unlit/Transparent");
                    break;
                case LayerShader.Texture:
                    shaderToFind = Shader.Find("Unlit/Texture");
                    break;
        }
        cubeVR.transform.FindChild("Front").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Front").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Front);
        if (cubeShaders[0] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Front").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);
        
        // Indexes follow VRSide: 1 is Back, 2 is Left, 3 is Right, 4 is Up (the Top child) and 5
        // is Down (the Bottom child).
        switch (cubeShaders[1])
        {
            case LayerShader.Cutout:
                shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                break;
            case LayerShader.Transparent:
                shaderToFind = Shader.Find("Unlit/Transparent");
                break;
            case LayerShader.Texture:
                shaderToFind = Shader.Find("Unlit/Texture");
                break;
        }
        cubeVR.transform.FindChild("Back").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Back").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Back);
        if (cubeShaders[1] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Back").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);

        switch (cubeShaders[3])
        {
            case LayerShader.Cutout:
                shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                break;
            case LayerShader.Transparent:
                shaderToFind = Shader.Find("Unlit/Transparent");
                break;
            case LayerShader.Texture:
                shaderToFind = Shader.Find("Unlit/Texture");
                break;
        }
        cubeVR.transform.FindChild("Right").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Right").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Right);
        if (cubeShaders[3] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Right").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);

        switch (cubeShaders[2])
        {
            case LayerShader.Cutout:
                shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                break;
            case LayerShader.Transparent:
                shaderToFind = Shader.Find("Unlit/Transparent");
                break;
            case LayerShader.Texture:
                shaderToFind = Shader.Find("Unlit/Texture");
                break;
        }
        cubeVR.transform.FindChild("Left").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Left").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Left);
        if (cubeShaders[2] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Left").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);

        switch (cubeShaders[4])
        {
            case LayerShader.Cutout:
                shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                break;
            case LayerShader.Transparent:
                shaderToFind = Shader.Find("Unlit/Transparent");
                break;
            case LayerShader.Texture:
                shaderToFind = Shader.Find("Unlit/Texture");
                break;
        }
        cubeVR.transform.FindChild("Top").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Top").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Up);
        if (cubeShaders[4] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Top").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);

        switch (cubeShaders[5])
        {
            case LayerShader.Cutout:
                shaderToFind = Shader.Find("Unlit/Transparent Cutout");
                break;
            case LayerShader.Transparent:
                shaderToFind = Shader.Find("Unlit/Transparent");
                break;
            case LayerShader.Texture:
                shaderToFind = Shader.Find("Unlit/Texture");
                break;
        }
        cubeVR.transform.FindChild("Bottom").gameObject.GetComponent<Renderer>().sharedMaterial = new Material(shaderToFind);
        cubeVR.transform.FindChild("Bottom").gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = GetTexture(VRSide.Down);
        if (cubeShaders[5] == LayerShader.Cutout)
            cubeVR.transform.FindChild("Bottom").gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Cutoff", cubeCutoff);

    }
    #endregion

    /// <summary>
    /// Creates a sprite animation that draws only on 360 geometry: it is hidden as a standalone
    /// view and parented under geometryContainer so it moves with this instance.
    /// </summary>
    public SpriteAnimationComponent GetNewSpriteComponent()
    {
        SpriteAnimationComponent sprAnim = Instantiate(spriteAnimPrefab);
        sprAnim.transform.parent = geometryContainer.transform;
        sprAnim.visibleSelf = false;
        sprAnim.isThreeSixty = true;
        return sprAnim;
    }
    /// <summary>
    /// Turns the layer into a movie layer and prepares the video component to draw only through the
    /// layer geometry.
    /// </summary>
    public void SetupNewVideoComponent(LayerDescription item,UIVideoComponent uiVideoComponent)
    {
        item.LayerType = ImageType.Movie;
        item.uiVideoComponent = uiVideoComponent;
        uiVideoComponent.transform.parent = geometryContainer.transform;
        uiVideoComponent.isThreeSixty = true;
        uiVideoComponent.visibleSelf = false;
        uiVideoComponent.isRestrict = true;
    }

	/// <summary>
	/// Creates the skybox material once, when the camera's Skybox has none, then copies all six
	/// face textures into the matching shader slots.
	/// </summary>
	private void UpdateSkybox()
	{
		if (this.skybox.material == null)
		{
			this.skybox.material = new Material(this.shaderSkybox);
			this.skybox.material.name = "MemorySkyboxMaterial";
		}
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Front), GetTexture(VRSide.Front));
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Back), GetTexture(VRSide.Back));
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Left), GetTexture(VRSide.Left));
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Right), GetTexture(VRSide.Right));
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Up), GetTexture(VRSide.Up));
		this.skybox.material.SetTexture(GetShaderTexName(VRSide.Down), GetTexture(VRSide.Down));
	}
	/// <summary>
	/// Maps a side to the texture property name used by the skybox shader; any other value yields
	/// null.
	/// </summary>
	private string GetShaderTexName(VRSide side)
	{
		string texName = null;
		switch (side)
		{
				case VRSide.Front:
							texName = "_FrontTex";
							break;
				case VRSide.Back:
							texName = "_BackTex";
							break;
				case VRSide.Left:
							texName = "_LeftTex";
							break;
				case VRSide.Right:
							texName = "_RightTex";
							break;
				case VRSide.Up:
							texName = "_UpTex";
							break;
				case VRSide.Down:
							texName = "_DownTex";
							break;
		}
		return texName;
	}

    /// <summary>
    /// Names the six touch maps after this view's identifier, with the side label in brackets, and
    /// renames their GameObjects with the index first; for example, child 0 is named with "0_"
    /// followed by the formatted identifier.
    /// </summary>
    private void SetTouchMapsIdentifiers()
    {
        // Side labels follow VRSide order but use "Behind" for the Back side.
        string[] sideNames = new string[] { "Front", "Behind", "Left", "Right", "Up", "Down" };
        for (int i = 0; i < 6; i++)
        {
            TouchMapComponent touchMap = touchMaps.transform.GetChild(i).GetComponent<TouchMapComponent>();
            if (touchMap != null)
            {
                touchMap.identifier = string.Format("{0} [{1}-{2}]", string.IsNullOrEmpty(identifier) ? TextManager.GetText(name) : identifier, TextManager.GetText("Touch Map"), TextManager.GetText(sideNames[i]));
                touchMap.gameObject.name = i + "_" + ComponentUtils.FormatString(touchMap.identifier);
            }
        }
    }

    /// <summary>
    /// Same naming scheme as the touch maps; groupsCube must have at least six slots, since all six
    /// are read by index.
    /// </summary>
    private void SetGroupIdentifiers()
    {
        string[] sideNames = new string[] { "Front", "Behind", "Left", "Right", "Up", "Down" };
        for (int i = 0; i < 6; i++)
        {
            GroupComponent group = groupsCube[i];
            if (group != null)
            {
                group.identifier = string.Format("{0} [{1}-{2}]", string.IsNullOrEmpty(identifier) ? TextManager.GetText(name) : identifier, TextManager.GetText("Group"), TextManager.GetText(sideNames[i]));
                group.gameObject.name = i + "_" + ComponentUtils.FormatString(group.identifier);
            }
        }
    }

    private void GroupMembersSetup()
    {
        foreach (GroupComponent group in groupsCube)
        {
            if (group != null)
            {
                FixRotationRecursively(group);
            }
        }
    }

    /// <summary>
    /// Turns every member so its forward points from camera3D toward the member, so content on the
    /// cube faces looks at the viewer. Only exact GroupComponent members are recursed into, and
    /// alignTransformToCamera3D is skipped because Update aims it.
    /// </summary>
    private void FixRotationRecursively(GroupComponent groupComponent)
    {
        foreach (BaseComponent member in groupComponent.listObjects)
        {
            if (alignTransformToCamera3D != null && member.gameObject == alignTransformToCamera3D.gameObject)
            {
                continue;
            }

            member.transform.rotation = Quaternion.LookRotation(member.transform.position - camera3D.transform.position);
            if (member.GetType() == typeof(GroupComponent))
            {
                FixRotationRecursively((GroupComponent)member);
            }
        }
    }
    //******************************** Parte da 360

    #region Cardboard Stuff
    public enum MyEaseTypes //copiado do iTween por questao de inspector
    {
        /// <summary>
        /// These numbers are cast straight to iTween.EaseType wherever tweens are built, so each
        /// must equal the matching iTween entry.
        /// </summary>
        Circ = 20,
        Quad = 2,
        Sine = 14
    }


    /// <summary>
    /// Replaced by the cardboard camera when SetupCardboard succeeds, and the original camera
    /// object is then deactivated.
    /// </summary>
    public  Camera             camera3D;
    /// <summary>
    /// Holds the initial yaw set in SetupCardboard and OnEnable.
    /// </summary>
    public  Transform          cameraNeck;
    public  Image3D            imageView;
    /// <summary>
    /// Exists only while VR mode is on; the aim setters check it for null and otherwise only store
    /// their values.
    /// </summary>
    private VRModePointer      vrModePointer;
    public  RectTransform      vrCanvasPrefab;
    public  VRModePointer      vrModePointerPrefab;
    public  Vector2            buttonSize = new Vector2(80f, 41f);
    public  RectTransform      uiButtonCanvas;
    public  Button             exitVRModeButton;
    public  Sprite             buttonSprite;
    public  bool               showVRModeButtonText = true;
    public  string             exitVRModeButtonText = "Exit";
    public  Color              VRModeButtonTextColor = Color.white;
    public  int                VRModeButtonTextSize = 18;
    public  FontStyle          VRModeButtonTextStyle;
    /// <summary>
    /// Set only by a successful SetupCardboard; it selects the cardboard branches throughout the
    /// class.
    /// </summary>
    private bool               usingCb = false;
    /// <summary>
    /// True while gyroscope tracking runs; table mode, tours and snaps clear it and later restore
    /// it.
    /// </summary>
    private bool               tracking = false;
    private GyroscopeCompassController gyroscopeService;
    /// <summary>
    /// Screen orientation saved when VR mode starts and restored when it ends on a device.
    /// </summary>
    private ScreenOrientation  lastOrientation;
    private DeviceOrientation  previousOrientation;

    /// <summary>
    /// One shader choice per cube face in VRSide order, read by UpdateCube.
    /// </summary>
    [SerializeField]
    public LayerShader[]       cubeShaders = new LayerShader[] { LayerShader.Cutout, LayerShader.Cutout, LayerShader.Cutout, LayerShader.Cutout, LayerShader.Cutout, LayerShader.Cutout };  
    [SerializeField]
    [HideInInspector]
    public LayerShader         cubeShader = LayerShader.Transparent;
    
    [SerializeField]
    [HideInInspector]
    public float               cubeCutoff = 0.5f;
    /// <summary>
    /// Stays -1 until OnInstantiate picks the lowest index not already used by another view of the
    /// same page kind.
    /// </summary>
    public int                 positionIndex = -1;
	
	[SerializeField]
    [HideInInspector]
	private bool                   _useParallax = true;

	/// <summary>
	/// Seconds the device has held a steady pose: above TrackLockTime (2 s) face up it enters table
	/// mode, and above half of that after a tilt it leaves.
	/// </summary>
	private float               TrackLockCounter = 0;

	private float               TrackLockTime = 2f;

    [HideInInspector]
	[SerializeField]
	private MyEaseTypes         _snapTourEaseType   = MyEaseTypes.Quad;

    /// <summary>
    /// FOV read in Awake from the original camera and copied onto the cardboard camera after the
    /// swap.
    /// </summary>
    private float               originalFOV;

    [HideInInspector]
    [SerializeField]
    private float               cameraFarPlane = 10000f;

    // aim and touch stuff
    [SerializeField]
    [HideInInspector]
    private bool _showAimBackground = true;
    [SerializeField]
    [HideInInspector]
    private bool _showAimProgress = true;
    [SerializeField]
    [HideInInspector]
    private Color _aimBackgroundColor = new Color32(208, 208, 208, 255);
    [SerializeField]
    [HideInInspector]
    private Color _aimProgressColor = new Color32(170, 238, 255, 255);
    /// <summary>
    /// Seconds the aim may stay off every target before the active target is cleared.
    /// </summary>
    public  float vrAimDismissPeriod = 1f;
    /// <summary>
    /// While nothing is aimed, the aim raycast runs at most once per this many seconds; while a
    /// target is aimed it runs every frame.
    /// </summary>
    public  float vrAimRayUpdatePeriod = 0.35f;
    /// <summary>
    /// Seconds between repeated touches while the aim stays on a target that has already been
    /// touched.
    /// </summary>
    public  float vrAimRepeatTouchPeriod = 0.2f;
    [SerializeField]
    [HideInInspector]
    private float _aimLoadPeriod = 1.25f;
    private string _aimedActiveTargetName = string.Empty;
    public  Sprite _aimBackgroundSprite;
    public  Sprite _aimProgressSprite;
    /// <summary>
    /// Colour index of the aimed touch-map region, or -1 when no touch-map region is aimed.
    /// </summary>
    private int touchMapColorIndex = -1;

    public  GameObject         cardboardManagerPrefab;
    public  UIVideoComponent   uiVideoComponentPrefab;
    public  CardboardEventHandlerBase  cardboardEventHandlerBase;
    public  GameObject         cylinderPrefab;
    public  GameObject         spherePrefab;
    [SerializeField]
    [HideInInspector]
	private List<GameObject>   SceneGeometry;
    /// <summary>
    /// Mirrors _vrEnabled; Update and the aim methods read this copy.
    /// </summary>
    private bool               vrModeEnabled = false;
    private BaseComponent      aimedBaseComponent;
    private float              aimRayTimer = 0f;
    private float              aimDismissTimer = 0f;
    private float              aimRepeatTouchTimer = 0f;
    /// <summary>
    /// Reference gravity for table-mode detection; zero means no reference has been taken yet.
    /// </summary>
    private Vector3            lastGravityDirection = Vector3.zero;
#endregion
    
    public bool vrEnabled
    {
        get { return _vrEnabled; }
    }

    /// <summary>
    /// Read in OnEnable and SetupCardboard, so a change takes effect on the next of those calls.
    /// </summary>
    public float initialHorizontalRotation
    {
        get { return _initialHorizontalRotation; }
        set { _initialHorizontalRotation = value; }
    }

    public float initialVerticalRotation
    {
        get { return _initialVerticalRotation; }
        set { _initialVerticalRotation = value; }
    }
    
    [SuperTriggerProperty("Snap Tour Ease Type", "Description for the <b>Snap Tour Ease Type</b> property.")]
	public MyEaseTypes snapTourEaseType
	{
		get{ return _snapTourEaseType;}
		set{_snapTourEaseType = value;}
    }

    [SuperTriggerProperty("Snapshots Time Frame","Description for the <b>Snapshots Time Frame</b> property.")]	
	public float snapshotsTimeFrame
	{
		get { return _snapshotsTimeframe ; }
		set { _snapshotsTimeframe = value; }
    }

    [SuperTriggerProperty("Current Snap Key Time", "Description for the <b>Current Snap Key Time</b> property.")]
    public float currentSnapKeyTime
    {
        get { return _currentSnapKeyTime; }
        set { _currentSnapKeyTime = value; }
    }

    [SuperTriggerProperty("Current Snap Linger Time", "Description for the <b>Current Snap Linger Time</b> property.")]
    public float currentSnapLingerTime
    {
        get { return _currentSnapLingerTime; }
        set { _currentSnapLingerTime = value; }
    }

	[SuperTriggerProperty("Use Gyro", "Description for the <b>Use Gyro</b> property.")]	
	public bool useGyro
	{
		get{ return _useGyro;}
		// Only stores the value; it takes effect the next time SetupCardboard runs.
		set{
			if (value != _useGyro)
			{
				_useGyro = value;
			}
		}
	}

	[SuperTriggerProperty("Use Parallax","Description for the <b>Use Parallax</b> property.")]
	public bool useParallax
	{
		get { return _useParallax;}
		set { _useParallax = value; }
    }

	[SuperTriggerProperty("Table Mode", "Description for the <b>Table Mode</b> property.")]
	public bool tableMode
	{

		get { return _tableMode; }
		set { _tableMode = value; }
	}

	/// <summary>
	/// When on, lying the device flat face up switches to table mode, which stops tracking and
	/// levels the view.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private bool _tableMode = true;

    [SuperTriggerProperty("Exit VR Button Position", "Contains the position that the exit VR mode button will be displayed")]
	public CoverBackButton.Position exitVRButtonPosition
	{
		get { return _exitVRButtonPosition; }
		set { _exitVRButtonPosition = value; }
    }
	[SerializeField]
	[HideInInspector]
	private CoverBackButton.Position _exitVRButtonPosition = CoverBackButton.Position.CENTER;

	public Vector2 exitVRButtonPositionOffset
	{
		get { return _exitVRButtonPositionOffset; }
		set { _exitVRButtonPositionOffset = value; }
	}
	[SerializeField]
	[HideInInspector]
	private Vector2 _exitVRButtonPositionOffset = Vector2.zero;

    [SuperTriggerProperty("Snapshots List","Description for the <b>Snapshots List</b> property.")]
	public List<Snapshot360> snapshotsList
	{
		// Created on first read, so the tour and action code can count it without a null check.
		get
		{
			if(_snapshotsList == null)
			{
					_snapshotsList = new List<Snapshot360>();
			}
			return _snapshotsList;
		}
	}
	[SuperTriggerProperty("Camera Rotation", "Description for the <b>Camera Rotation</b> property.")]
	public Vector3 cameraRotation
	{
		// Reads and writes camera3D, which is the cardboard camera after a successful cardboard
		// setup.
		get { return camera3D.transform.localEulerAngles; }
		set { camera3D.transform.localEulerAngles = value; }
    }

	[SuperTriggerProperty("Rotate Z", "Description for the <b>Rotate Z</b> property.")]
	public bool rotateZ
	{
		get {return _rotateZ; }
		set {_rotateZ = value; }
	}

	[SuperTriggerProperty("Rotate Z while using gyroscope","User can rotate view while using the gyroscope.")]
	public bool rotateZWhileTracking
	{
		get { return _rotateZWhileTracking; }
		set { _rotateZWhileTracking = value; }
    }

	[SuperTriggerProperty("Geometry Type","Description for the <b>Geometry Type</b> property.")]
	public VRType GeometryType
	{
		get{return _GeometryType;}
		set{_GeometryType = value;}
	}

	[SuperTriggerProperty("Window Size","Description for the <b>Window Size</b> property.")]
	public Vector2 windowSize
	{
		get { return _windowSize; }
		// Recomputes the image view's crop whenever the window size changes.
		set {
            _windowSize = value;
            UpdateWindow();
        }
	}

	[SerializeField]
	[HideInInspector]
	private Vector2 _windowSize = new Vector2(512f, 512f);

	[SuperTriggerProperty("Cube Scale", "Description for the <b>Cube Scale</b> property.")]
	public Vector3 cubeScale
	{
		get { return _cubeScale; }
		// Applied to cubeVR at once; CreatePreview also reads its x to size the far clip plane.
		set { _cubeScale = value; cubeVR.transform.localScale = _cubeScale; }
    }
	[SerializeField]
	[HideInInspector]
	private Vector3 _cubeScale = Vector3.one;

	[SuperTriggerProperty("Gyro Off Rotation", "Description for the <b>Gyro Off Rotation</b> property.")]
	public DirectionNoGyro GyroOffRotation
	{
		get { return _GyroOffRotation; }
		set { _GyroOffRotation = value; }
	}

	[SuperTriggerProperty("Gyro On Rotation","Description for the <b>Gyro On Rotation</b> property.")]
	public DirectionGyro GyroOnRotation
	{
		get { return _GyroOnRotation; }
		set { _GyroOnRotation = value; }
	}

	[SuperTriggerProperty("Speed", "Description for the <b>Speed</b> property.")]
	public float speed
	{
		get { return _speed;}
		set { _speed = value;}
	}

	[HideInInspector]
	[SerializeField]
	private float _speed = 1.0f;

	[SuperTriggerProperty("Auto Rotate", "Description for the <b>Auto Rotate</b> property.")]
	public Vector3 autoRotate
	{
		get { return _autoRotate; }
		set { _autoRotate = value; }
    }
	[SerializeField]
	[HideInInspector]
	private Vector3 _autoRotate = new Vector3(0f, 0.1f, 0f);

	[SuperTriggerProperty("Try To Use Compass Correction","Description for the <b>Try To Use Compass Correction</b> property.")]
	public bool tryToUseCompassCorrection
	{
		get { return _tryToUseCompassCorrection; }
		set { _tryToUseCompassCorrection = value; }
    }

	[SerializeField]
	[HideInInspector]
	private bool _tryToUseCompassCorrection = false;

	[SuperTriggerProperty("Use Touch Map", "Description for the <b>Use Touch Map</b> property.")]
	public bool useTouchMap
	{
		get { return _useTouchMap; }
		set { _useTouchMap = value; }
    }


	[SuperTriggerProperty("Use Groups", "Description for the <b>Use Groups</b> property.")]
	public bool useGroups
	{
		get { return _useGroups; }
		set { _useGroups = value; }
    }

	[SuperTriggerProperty("Scale Min", "Description for the <b>Scale Min</b> property.")]
	public float scaleMin
	{
		get { return _scaleLimit[0]; }
		// Raising the minimum pulls the current FOV up to it: with FOV 30, setting 40 makes the
		// FOV 40.
		set { _scaleLimit[0] = value; cameraFOV = Mathf.Max(value, cameraFOV); }
	}

	[SerializeField]
	[HideInInspector]
	private float[] _scaleLimit = new float[] { 1.0f, 90.0f };

	[SuperTriggerProperty("Scale Max","Description for the <b>Scale Max</b> property.")]
	public float scaleMax
	{
		get { return _scaleLimit[1]; }
		// Lowering the maximum pulls the current FOV down: with FOV 60, setting 45 makes it 45.
		set { _scaleLimit[1] = value; cameraFOV = Mathf.Min(value, cameraFOV); }
	}

	[SuperTriggerProperty("Camera FOV", "Description for the <b>Camera FOV</b> property.")]
	public float cameraFOV
	{
		get { return camera3D.fieldOfView; }
		set { camera3D.fieldOfView = value; }
	}

	/// <summary>
	/// One texture per face in VRSide order, read by UpdateCube and UpdateSkybox.
	/// </summary>
	[SerializeField]
	private Texture[] _textures = new Texture[6];

	[SuperTriggerProperty("Render Width","Description for the <b>Render Width</b> property.")]
	public RenderSize renderWidth
	{
		get { return _renderWidth; }
		set
		{
			// The render texture is rebuilt, and the old asset destroyed, only when the value
			// actually changes.
			if (value != _renderWidth)
			{
				_renderWidth = value;
                UpdateCameraRender(true);
            }
		}
	}

	[SuperTriggerProperty("Render Height", "Description for the <b>Render Height</b> property.")]
	public RenderSize renderHeight
	{
		get { return _renderHeight; }
		set
		{
			if (value != _renderHeight)
			{
				_renderHeight = value;
			    UpdateCameraRender(true);
			}
		}
	}

    [SuperTriggerProperty("Render AA", "Description for the <b>Render AA</b> property.")]
    public RenderAA renderAA
	{
		get { return _renderAA; }
		set
		{
			if (value != _renderAA)
			{
				_renderAA = value;
			    UpdateCameraRender(true);
			}
		}
    }

    [SuperTriggerProperty("Show Aim Background","Show the aim background when on VR mode (always appear).")]
    public bool showAimBackground
    {
        get { return _showAimBackground; }
        set { _showAimBackground = value; }
    }

    [SuperTriggerProperty("Show Aim Progress", "Show the aim progress when on VR mode.")]
    public bool showAimProgress
    {
        get { return _showAimProgress; }
        set { _showAimProgress = value; }
    }

    [SuperTriggerProperty("Aim Background Color", "Color of the background aim on VR mode.")]
    public Color aimBackgroundColor
    {
        get { return _aimBackgroundColor; }
        set { _aimBackgroundColor = value; }
    }

    [SuperTriggerProperty("Aim Progress Color", "Color of the progress showed on the aim on VR mode.")]
    public Color aimProgressColor
    {
        get { return _aimProgressColor; }
        set { _aimProgressColor = value; }
    }

    [SuperTriggerProperty("Aim Load Period", "Time to trigger touch.")]
    public float aimLoadPeriod
    {
        get { return _aimLoadPeriod; }
        set { _aimLoadPeriod = value; }
    }

    [SuperTriggerProperty("Aim Repeat Touch", "Aim Repeat Touch.")]
    public bool aimRepeatTouch
    {
        get { return _aimRepeatTouch; }
        set { _aimRepeatTouch = value; }
    }

    [SuperTriggerProperty("Aim Background Sprite","Aim Background Sprite.")]
    public Sprite aimBackgroundSprite
    {
        get { return _aimBackgroundSprite; }
        set { _aimBackgroundSprite = value; }
    }

    [SuperTriggerProperty("Aim Progress Sprite", "Aim Progress Sprite.")]
    public Sprite aimProgressSprite
    {
        get { return _aimProgressSprite; }
        set { _aimProgressSprite = value; }
    }

    [SuperTriggerProperty("Aimed Active Target Name", "Once the aim enters a target region, this property will contain it's name.")]
    public string aimedActiveTargetName
    {
        get { return _aimedActiveTargetName; }
        set { _aimedActiveTargetName = value; }
    }

    /// <summary>
    /// Reports AudioListener.volume, the process-wide volume that ApplyUnityVolumeOffset changes.
    /// </summary>
    [SuperTriggerProperty("Global Volume", "Returns the global volume.")]
    public float globalVolume { get { return AudioListener.volume; } }

    #region Actions
    [SuperTriggerAction("Set Layer Texture", "If possible, the texture of target layer will be switched. Integer correponds to the layer number (1 - N).")]
    public void SetLayerTexture(int targetLayer, Texture targetTexture)
    {
        // Layer numbers start at 1, so 1 addresses index 0. Out-of-range numbers and movie layers
        // are ignored.
        --targetLayer;
        if (targetLayer >= 0 && targetLayer < layers.Count && layers[targetLayer].LayerType != ImageType.Movie)
        {
            layers[targetLayer].layerTexture = targetTexture;
            PrepareTextureLayer(targetLayer);
        }
    }

    [SuperTriggerAction("Enable Aim Progress", "Enable Aim Progress.")]
    public void EnableAimProgress(bool setTo)
    {
        showAimProgress = setTo;
        // The flag is stored even outside VR mode, so the next pointer created in
        // EnableVRModeCoroutine picks it up.
        if (vrModePointer != null)
        {
            vrModePointer.aimProgressImage.enabled = showAimProgress;
        }
    }

    [SuperTriggerAction("Enable Aim Background", "Enable Aim Background.")]
    public void EnableAimBackground(bool setTo)
    {
        showAimBackground = setTo;
        if (vrModePointer != null)
        {
            vrModePointer.aimBackgroundImage.enabled = showAimBackground;
        }
    }

    [SuperTriggerAction("Apply Unity Volume Offset","Applies a volume offset.")]
    public void ApplyUnityVolumeOffset(float volumeOffset)
    {
        // Keeps the volume within 0..1: 0.9 plus 0.3 becomes 1, and 0.1 minus 0.3 becomes 0.
        AudioListener.volume += volumeOffset;
        if (AudioListener.volume > 1)
        {
            AudioListener.volume = 1;
        }
        else if (AudioListener.volume < 0)
        {
            AudioListener.volume = 0; 
        }
    }

    [SuperTriggerAction("Set Aim Repeat Touch", "Set Aim Repeat Touch.")]
    public void SetAimRepeatTouch(bool repeat)
    {
        // Unlike the other aim setters, the value is stored only while the pointer exists, so
        // outside VR mode the call has no effect.
        if (vrModePointer != null)
        {
            aimRepeatTouch = repeat;
            vrModePointer.UpdateRepeatTouch(repeat);
        }
    }

    [SuperTriggerAction("Clear Active Target", "Clear Active Target.")]
    public void ClearActiveAimTarget()
    {
        // Clears both kinds of target at once and raises the exit event even if nothing was aimed;
        // it works only while the pointer exists.
        if (vrModePointer != null)
        {
            aimedBaseComponent = null;
            touchMapColorIndex = -1;
            aimedActiveTargetName = string.Empty;
            RaiseEvent(this.onAimExitTargetInvoker);
            aimDismissTimer = 0;
            vrModePointer.ResetTarget();
        }
    }

    [SuperTriggerAction("Set Aim Repeat Period", "Set Aim Repeat Period.")]
    public void SetAimRepeatPeriod(float newPeriod)
    {
        vrAimRepeatTouchPeriod = newPeriod;
    }

    /// <summary>
    /// The new period also reaches a live pointer, whose animation speed is then adjusted to match.
    /// </summary>
    [SuperTriggerAction("Set Aim Load Period", "Set Aim Load Period.")]
    public void SetAimLoadPeriod(float newPeriod)
    {
        aimLoadPeriod = newPeriod;
        if (vrModePointer != null)
        {
            vrModePointer.loadingPeriod = aimLoadPeriod;
            vrModePointer.AdjustAnimationSpeed();
        }
    }

    [SuperTriggerAction("Set Aim Progress Color", "Set Aim Progress Color.")]
    public void SetAimProgressColor(Color newColor)
    {
        aimProgressColor = newColor;
        if (vrModePointer != null)
        {
            vrModePointer.aimProgressImage.color = newColor;
        }
    }

    [SuperTriggerAction("Set Aim Background Color", "Set Aim Background Color.")]
    public void SetAimBackgroundColor(Color newColor)
    {
        aimBackgroundColor = newColor;
        if (vrModePointer != null)
        {
            vrModePointer.aimBackgroundImage.color = aimBackgroundColor;
        }
    }

    [SuperTriggerAction("Set Aim Progress Sprite","Set Aim Progress Sprite.")]
    public void SetAimProgressSprite(Sprite newSprite)
    {
        // A null sprite is rejected with an error and nothing changes.
        if(newSprite == null)
        {
            UnifyDebugger.LogError("Received a null sprite");
            return;
        }

        aimProgressSprite = newSprite;
        if (vrModePointer != null)
        {
            vrModePointer.aimProgressImage.sprite = aimProgressSprite;
        }
    }

    [SuperTriggerAction("Set Aim Background Sprite", "Set Aim Background Sprite.")]
    public void SetAimBackgroundSprite(Sprite newSprite)
    {
        if (newSprite == null)
        {
            UnifyDebugger.LogError("Received a null sprite");
            return;
        }

        aimBackgroundSprite = newSprite;
        if (vrModePointer != null)
        {
            vrModePointer.aimBackgroundImage.sprite = aimBackgroundSprite;
        }
    }

    [SuperTriggerAction("Enable VR Mode", "Enables/Disables the vr mode.")]
    public void SetVRMode(bool activate)
    {
        // Requests for the mode already in effect are ignored.
        if (vrEnabled == activate)
        {
            return;
        }
        if (activate)
        {
            EnableVRMode();
        }
        else
        {
            DisableVRMode();
        }
    }

    [SuperTriggerAction("Play All Movies", "Plays the movies of all layers.")]
    public void PlayAllMovies()
    {
        for(int i =0; i < layers.Count; ++i)
        {
            // PlayMovie expects layer numbers starting at 1, hence the i + 1.
            PlayMovie(i + 1);
        }
    }

    [SuperTriggerAction("Play Movie", "Plays the movie of the selected layer (1..N).", new string[] { "Layer Index" })]
    public void PlayMovie(int index)
    {  
        // Callers pass a layer number from 1 to N. It is converted to a list index.
        --index;
        if(index < 0 || index >= layers.Count)
        {
            return;
        }

        if(layers[index].uiVideoComponent != null)
        {
            // The video is rebound to the layer's current geometry renderer before playing;
            // SceneGeometry must hold an entry at that index.
            layers[index].uiVideoComponent.SetRenderObject(SceneGeometry[index].GetComponent<Renderer>());
            layers[index].uiVideoComponent.PlayVideo();
        }
    }
    
    /// <summary>
    /// Builds the VR overlay canvas and styles its exit button from the button fields;
    /// EnableVRModeCoroutine calls it once when no canvas exists yet.
    /// </summary>
    public void DeployVRCanvas()
    {
        uiButtonCanvas = Instantiate(vrCanvasPrefab);
        exitVRModeButton = uiButtonCanvas.GetComponentInChildren<Button>();
        exitVRModeButton.transform.localPosition = Vector3.zero;
        exitVRModeButton.image.sprite = buttonSprite;
        exitVRModeButton.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize.x);
        exitVRModeButton.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize.y);
        
        Text t = exitVRModeButton.GetComponentInChildren<Text>();
        t.text = exitVRModeButtonText;
        t.enabled = showVRModeButtonText;
        t.fontSize = VRModeButtonTextSize;
        t.fontStyle = VRModeButtonTextStyle;
        t.color = VRModeButtonTextColor;
    }

    /// <summary>
    /// Enters VR mode. It disables the main page camera, forces landscape, waits a frame, shows the
    /// exit button, switches CardboardManager to VR and places an aim pointer under camera3D. Both
    /// VR flags turn on only at the end.
    /// </summary>
    private IEnumerator EnableVRModeCoroutine()
    {
        // Portrait pages only get a warning; the switch to VR still proceeds.
        if(isHPage)
        {
            UnifyDebugger.LogWarning("VR Mode is available only on landscape orientation.");
        }
        AppController.mainCameraInUse.enabled = false;
        lastOrientation = Screen.orientation;

        if (AppController.instance != null)
        {
            AppController.instance.EnableBackButton(false, false);
        }
        AppController.ForceDeviceOrientation(ScreenOrientation.Landscape);

        // give it a frame to resolve
        yield return null;

        // Without a target texture camera3D renders to the screen, which is what VR mode shows.
        camera3D.targetTexture = null;

        if (uiButtonCanvas == null)
            DeployVRCanvas();

        if(!uiButtonCanvas.gameObject.activeSelf)
            uiButtonCanvas.gameObject.SetActive(true);

        // A listener is added on each entry, and DisableVRModeCoroutine removes all listeners on
        // exit, so they do not pile up.
        exitVRModeButton.onClick.AddListener(DisableVRMode);

        exitVRModeButton.transform.localPosition = Vector3.zero;
        CoverBackButton.AdjustRectPosition(exitVRModeButton.GetComponent<RectTransform>(), exitVRButtonPosition, exitVRButtonPositionOffset);

        CardboardManager.EnableVRMode();

        // Parenting with worldPositionStays false keeps the pointer's prefab-local pose relative
        // to the camera.
        vrModePointer = Instantiate(vrModePointerPrefab);
        vrModePointer.threeSixtyViewComponent = this;
        vrModePointer.transform.SetParent(camera3D.transform, false);
        vrModePointer.aimBackgroundImage.sprite = aimBackgroundSprite;
        vrModePointer.aimProgressImage.sprite = aimProgressSprite;
        vrModePointer.aimBackgroundImage.color = aimBackgroundColor;
        vrModePointer.aimProgressImage.color = aimProgressColor;
        vrModePointer.aimBackgroundImage.enabled = showAimBackground;
        vrModePointer.aimProgressImage.enabled = showAimProgress;
        vrModePointer.UpdateRepeatTouch(aimRepeatTouch);
        vrModePointer.loadingPeriod = aimLoadPeriod;

        vrModeEnabled = true;
        _vrEnabled = true;
    }

    /// <summary>
    /// Leaves VR mode. It assumes entry completed, since it uses the pointer, canvas and button
    /// without checks. A new render texture restores the in-page view, and on a device the saved
    /// orientation is restored one frame before the forced orientation is released.
    /// </summary>
    private IEnumerator DisableVRModeCoroutine()
    {
        vrModeEnabled = false;
        _vrEnabled = false;

        Destroy(vrModePointer.gameObject);

        AppController.mainCameraInUse.enabled = true;
        exitVRModeButton.onClick.RemoveAllListeners();

        if (uiButtonCanvas.gameObject.activeSelf)
            uiButtonCanvas.gameObject.SetActive(false);

        CardboardManager.DisableVRMode();

        // The target texture is already null from VR entry, so false only builds and assigns a
        // fresh texture.
        UpdateCameraRender(false);

        if (!Application.isEditor && AppController.instance != null)
        {
            Screen.orientation = lastOrientation;

            yield return null;

            AppController.ResetDeviceOrientation();
            if (AppController.instance != null)
            {
                AppController.instance.EnableBackButton(MasterData.BackNavigationActive, false);
            }
        }
    }
    
	[SuperTriggerAction("Enable Gyro", "Description for the <b>Enable Gyro</b> action.")]
	public void EnableGyroscope()
	{
		// Already tracking, so nothing to do; without cardboard only a log line is written.
		if (tracking)
		{
			return;
        }
		if (usingCb)
        {

            CardboardManager.EnableTracking();
			StartParallax();
			tracking = true;
            // Table mode is saved and forced off while tracking, and DisableGyroscope restores it.
            tableModeOriginal = tableMode;
			tableMode = false;
            
		}
        else
            UnifyDebugger.Log("ThreeSixtyViewComponent coudnt EnableGyroscope: usingCb=false");
    }

	[SuperTriggerAction("Disable Gyro", "Description for the <b>Disable Gyro</b> action.")]
	public void DisableGyroscope()
	{
		if (!tracking)
		{
			return;
        }
		if (usingCb)
        {
            CardboardManager.DisableTracking();
            StopParallax();
            tracking = false;
            tableMode = tableModeOriginal;

        }
        else
            UnifyDebugger.Log("ThreeSixtyViewComponent coudnt DisableGyroscope: usingCb=false");

    }
	#endregion

	#region Cardboard Actions
	/// <summary>
	/// true levels the view: it moves the camera parent to its parent's position, zeroes its
	/// rotation and the cardboard instance's over 0.5 s, and stops tracking and parallax. false
	/// resumes tracking and parallax and, unless twisting while tracking is allowed, zeroes the
	/// camera's own rotation.
	/// </summary>
	void ActivateTableMode(bool activate)
	{
		if (activate)
		{
			iTween.MoveTo(camera3D.transform.parent.gameObject, camera3D.transform.parent.parent.position, 0.5f);
			iTween.RotateTo(camera3D.transform.parent.gameObject, Vector3.zero, 0.5f);
			
			if (usingCb)
				iTween.RotateTo(CardboardManager.CardboardMainInstance, Vector3.zero, 0.5f);
			
			CardboardManager.DisableTracking();
			
			StopParallax();
			tracking = false;
		}
		else
		{
			CardboardManager.EnableTracking();

            StartParallax();
            if (usingCb)
			{
				tracking = true;
				iTween.RotateTo(CardboardManager.CardboardMainInstance, new Vector3(0, 0, 0), 0.5f);
			}
			
			if (!rotateZWhileTracking)
			{
				// Stopping camera tweens can end a snap's FOV tween before EndGotoSnap runs, so
				// the snap guard is cleared here.
				iTween.Stop(camera3D.gameObject);
				snaping = false;
				Hashtable parameters = iTween.Hash("rotation", new Vector3(0, 0, 0), "islocal", true, "time", 0.5f);
				iTween.RotateTo(camera3D.gameObject, parameters);
			}
		}
	}

	/// <summary>
	/// Switches to the cardboard camera when useGyro is on and CardboardManager accepts cameraNeck;
	/// otherwise it applies the initial pitch to the existing camera. The initial yaw goes on the
	/// neck in both cases.
	/// </summary>
	void SetupCardboard()
	{
		if (_useGyro && CardboardManager.SetupCardboard(cameraNeck))
		{
			// The old camera is hidden only when it is not already the cardboard camera.
			if (camera3D != CardboardManager.cardboardCamera)
												camera3D.gameObject.SetActive(false);
			
			camera3D = CardboardManager.cardboardCamera;
			
			usingCb = true;
			tracking = true;
			
			// The render texture is rebuilt for the new camera, and the FOV read in Awake is
			// carried over.
			UpdateCameraRender(true);
            camera3D.fieldOfView = this.originalFOV;
            EnableGyroscope();
            camera3D.transform.localEulerAngles = Vector3.zero;

            if (tableMode)
			{
				// Input.acceleration.z near -1 means the device lies face up, so starting flat on
				// a table enters table mode at once.
				if (Input.acceleration.z <= -0.91f)
				{
					ActivateTableMode(true);
				}
			}
		}
		else
		{
			camera3D.transform.localEulerAngles = new Vector3(initialVerticalRotation, 0f, 0f);
		}
        cameraNeck.transform.localEulerAngles = new Vector3(0, initialHorizontalRotation, 0);
	}

    /// <summary>
    /// Raycasts from the view centre and tracks which target the aim is on, loading, pausing,
    /// dismissing or repeating the pointer's touch. Touch-map regions are tracked by colour index
    /// and other content by its nearest BaseComponent.
    /// </summary>
    void CastRayToUpdateVRAimedObject()
    {
        if (vrModeEnabled)
        {
            RaycastHit hit;
            LayerMask myLayerMask = (1 << LayerManager.FromFakeToReal(0));
            Ray ray = camera3D.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            if (Physics.Raycast(ray, out hit, float.MaxValue, myLayerMask))
            {
                BaseComponent attachedBase = null;

                TouchMapComponent tmapComp = hit.transform.parent.GetComponent<TouchMapComponent>();

                bool tmapRaycast = false;
                int tmapColorIndex = touchMapColorIndex;
                // A hit inside a touch map counts by region colour; a transparent spot yields -1,
                // meaning no region.
                if (useTouchMap && tmapComp != null)
                {
                    tmapRaycast = true; 
                    bool notTransparent = tmapComp.IsTouchInMap(hit, false);
                    if (notTransparent)
                    {
                        tmapColorIndex = tmapComp.touchedColorIndex;
                    }
                    else
                    {
                        tmapColorIndex = -1;
                    }
                }

                // Walks up from the hit to the first BaseComponent but stops at this view's own
                // transform, so the 360 view itself is never a target.
                if (!tmapRaycast)
                {
                    Transform traverser = hit.transform;
                    attachedBase = traverser.GetComponent<BaseComponent>();
                    while (traverser != null && attachedBase == null)
                    {
                        traverser = traverser.parent;
                        if (traverser == transform)
                        {
                            traverser = null;
                            break;
                        }
                        else if (traverser != null)
                            attachedBase = traverser.GetComponent<BaseComponent>();
                    }
                }

                if (!tmapRaycast)
                {
                    // Moving from a touch-map region onto other content clears the region target
                    // first.
                    if (touchMapColorIndex != -1)
                    {
                        ClearActiveAimTarget();
                    }
                    
                    if (attachedBase != aimedBaseComponent) //different object being aimed
                    { 
                        if(attachedBase != null)
                        {
                            vrModePointer.ResetTarget();

                            if (aimedBaseComponent != null)
                            {
                                RaiseEvent(this.onAimExitTargetInvoker);
                            }
                            
                            aimedBaseComponent = attachedBase;
                            aimedActiveTargetName = string.IsNullOrEmpty(aimedBaseComponent.identifier) ?
                                aimedBaseComponent.GetType().ToString() : aimedBaseComponent.identifier;
                            RaiseEvent(this.onAimEnterTargetInvoker);

                            aimDismissTimer = 0;

                            // Places the pointer in front of the target: 20 units short of it,
                            // capped at 100, and scaled by distance / 400. A target 70 away gives
                            // depth 50 and scale 0.125; one 500 away gives 100 and 0.25.
                            float distDisplacement = 20.0f;
                            float baseScreenDist = 400.0f;

                            float moveBackToWorld = Vector3.Distance(attachedBase.transform.position, vrModePointer.transform.parent.position) - distDisplacement;
                            moveBackToWorld = Mathf.Min(100f, moveBackToWorld);

                            vrModePointer.transform.localPosition = new Vector3(0, 0, moveBackToWorld); 

                            var scaleOffset = moveBackToWorld / baseScreenDist;

                            vrModePointer.transform.localScale = new Vector3(scaleOffset, scaleOffset, 1);

                            vrModePointer.LoadTarget();
                        }
                        else
                        {
                            // The aim left its target without reaching a new one; loading pauses,
                            // and after vrAimDismissPeriod the target is cleared.
                            aimDismissTimer += Time.deltaTime;
                            vrModePointer.PauseTargetLoad();

                            if(aimDismissTimer >= vrAimDismissPeriod)
                            {
                                ClearActiveAimTarget();
                            }
                        }
                    }
                    else
                    {
                        // Still on the same target: the dismiss timer resets and loading
                        // continues. Once the pointer reports touched and repeat touch is on, a
                        // touch fires every vrAimRepeatTouchPeriod seconds.
                        aimDismissTimer = 0;
                        vrModePointer.ResumeTargetLoad();
                        if (vrModePointer.touched && aimRepeatTouch)
                        {
                            aimRepeatTouchTimer += Time.deltaTime;
                            if (aimRepeatTouchTimer >= vrAimRepeatTouchPeriod)
                            {
                                aimRepeatTouchTimer = 0;
                                TriggerTouchOnAimedBaseObject();
                            }
                        }
                    }
                }
                else
                {
                    // Moving from other content into a touch map clears that target first.
                    if(aimedBaseComponent != null)
                    {
                        ClearActiveAimTarget();
                    }

                    // Same enter, dismiss and repeat logic as above, keyed by region colour
                    // instead of component.
                    if (tmapColorIndex != touchMapColorIndex)
                    {
                        if (tmapColorIndex != -1)
                        {
                            vrModePointer.ResetTarget();

                            if (touchMapColorIndex != -1)
                            {
                                RaiseEvent(this.onAimExitTargetInvoker);
                            }

                            touchMapColorIndex = tmapColorIndex;
                            aimedActiveTargetName = string.IsNullOrEmpty(tmapComp.identifier) ?
                                tmapComp.GetType().ToString() : tmapComp.identifier;
                            RaiseEvent(this.onAimEnterTargetInvoker);

                            aimDismissTimer = 0;

                            float distDisplacement = 20.0f;
                            float baseScreenDist = 400.0f;

                            float moveBackToWorld = Vector3.Distance(tmapComp.transform.position, vrModePointer.transform.parent.position) - distDisplacement;
                            moveBackToWorld = Mathf.Min(100f, moveBackToWorld);

                            vrModePointer.transform.localPosition = new Vector3(0, 0, moveBackToWorld);

                            var scaleOffset = moveBackToWorld / baseScreenDist;

                            vrModePointer.transform.localScale = new Vector3(scaleOffset, scaleOffset, 1);

                            vrModePointer.LoadTarget();
                        }
                        else
                        {
                            aimDismissTimer += Time.deltaTime;
                            vrModePointer.PauseTargetLoad();

                            if (aimDismissTimer >= vrAimDismissPeriod)
                            {
                                ClearActiveAimTarget();
                            }
                        }
                    }
                    else
                    {
                        aimDismissTimer = 0;
                        vrModePointer.ResumeTargetLoad();
                        if (vrModePointer.touched && aimRepeatTouch)
                        {
                            aimRepeatTouchTimer += Time.deltaTime;
                            if (aimRepeatTouchTimer >= vrAimRepeatTouchPeriod)
                            {
                                aimRepeatTouchTimer = 0;
                                TriggerTouchOnAimedBaseObject();
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing hit at all counts toward dismissal just like looking at empty space.
                aimDismissTimer += Time.deltaTime;
                vrModePointer.PauseTargetLoad();

                if (aimDismissTimer >= vrAimDismissPeriod)
                {
                    ClearActiveAimTarget();
                }
            }
        }
    }

    /// <summary>
    /// Per-frame work in a fixed order: align the marker transform, update the VR aim, run any tour
    /// return, feed view angles to the parallax layers, apply auto rotation, then detect table-mode
    /// changes.
    /// </summary>
    void Update()
    {
        if (alignTransformToCamera3D != null)
        {
            Vector3 camera3DUp = camera3D.transform.up;
            
            Vector3 camera3DUpOffsetFromPivot = camera3D.transform.position;
            // Reflects the camera position through the marker: C + 2(A - C) = 2A - C, so a camera
            // at 0 and a marker at 5 give 10.
            camera3DUpOffsetFromPivot += 2.0f * (alignTransformToCamera3D.position - camera3DUpOffsetFromPivot);
            // The marker's forward axis after a fixed Euler offset of (-90, 0, 180), taken from
            // -z.
            Vector3 parentForward = alignTransformToCamera3D.rotation * Quaternion.Euler(new Vector3(-90.0f, 0.0f, 180.0f)) * new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 offsetDirection = camera3DUpOffsetFromPivot - alignTransformToCamera3D.position;

            float angle = Vector3.Angle(camera3DUp, parentForward);
            // Weight 1 when the camera's up matches that axis, falling linearly to 0 at 60
            // degrees: 30 degrees gives 0.5.
            float angleScale = 1.0f - Mathf.Min(angle / 60.0f, 1.0f);
            // Removes the along-axis part of the offset, leaving only its sideways part.
            Vector3 radialOffset = offsetDirection - Vector3.Dot(offsetDirection, parentForward) * parentForward;
            Vector3 finalUp = (angleScale * -radialOffset.normalized) + camera3DUp;
            camera3DUp = finalUp.normalized;
            camera3DUpOffsetFromPivot += parentForward;
            // The marker looks one unit past the reflected point with an up vector bent away from
            // the sideways offset.
            alignTransformToCamera3D.LookAt(camera3DUpOffsetFromPivot, camera3DUp);
        }

		if (vrModeEnabled)
		{
            // && binds before ||, so the check reads: no target is aimed in the current mode. Only
            // then is the raycast throttled; while aiming it runs every frame so the aim timers
            // advance smoothly.
            if(useTouchMap == false && aimedBaseComponent == null || 
                useTouchMap == true && touchMapColorIndex == -1)
            {
                aimRayTimer += Time.deltaTime;
                if(aimRayTimer >= vrAimRayUpdatePeriod)
                {
                    CastRayToUpdateVRAimedObject();
                    aimRayTimer = 0;
                }
            }
            else
            {
                CastRayToUpdateVRAimedObject();
            }
        }

        if (ResetingTour)
        {
            this.PostTourReset();
        }

        // With cardboard, parallax reads the cardboard instance's angles except during a tour,
        // when it reads the camera parent and only if parallax is kept on.
        if (usingCb)
        {
            if (!TourActive)
            {
                
                Quaternion rotation = CardboardManager.CardboardMainInstance.transform.parent.localRotation;
                Vector3 angles = rotation.eulerAngles;
				
                CardboardParallaxBehaviour.SetTouchAngles(new Vector3(angles.y, CardboardManager.CardboardMainInstance.transform.localRotation.eulerAngles.x, 0));
            }
            else if (useParallax)
            {                
                Quaternion rotation = camera3D.transform.parent.localRotation;
                Vector3 angles = rotation.eulerAngles;

                CardboardParallaxBehaviour.SetTouchAngles(new Vector3(angles.y, camera3D.transform.parent.localRotation.eulerAngles.x, 0));
            }
        }
        else
        {
            Quaternion rotation = camera3D.transform.parent.localRotation;
            Vector3 angles = rotation.eulerAngles;

            CardboardParallaxBehaviour.SetTouchAngles(new Vector3(angles.y, camera3D.transform.localRotation.eulerAngles.x, 0));
        }

        // Auto rotation is per frame and not scaled by time: the default (0, 0.1, 0) turns 0.1
        // degrees a frame, 6 degrees a second at 60 frames per second. STOP has no case, so it
        // holds still.
        if (autoRotate != Vector3.zero)
		{
			switch (state)
			{
				case State.PLAY:
					camera3D.transform.Rotate(autoRotate, Space.Self);

					break;
				case State.WAIT:
				
					curWaitTime += Time.deltaTime;
					
					if (curWaitTime >= maxWaitTime)
					{
						state = State.PLAY;
						curWaitTime = 0;
					}
					
					break;
			}
		}
            
        // Table-mode detection runs only with cardboard, with table mode enabled and with no tour
        // active.
        if(usingCb && tableMode && !TourActive)
        {
            if(!vrModeEnabled)
            {
                if (tracking)
                {
                    // Face up is z at or below -0.85; in the editor the Space key stands in for
                    // that pose.
                    if (Input.acceleration.z <= -0.85f || Input.GetKey(KeyCode.Space))
                    {

                        if (lastGravityDirection == Vector3.zero)
                        {
                            lastGravityDirection = Input.acceleration;
                        }

                        // The pose must stay within 4 degrees of the first reading for more than 2
                        // s; a larger change restarts the count from a new reference.
                        if (Vector3.Angle(lastGravityDirection, Input.acceleration) <= 4)
                        {
                            TrackLockCounter += Time.deltaTime;
                            if (TrackLockCounter > TrackLockTime)
                            {
                                lastGravityDirection = Input.acceleration;

                                ActivateTableMode(true);
                                TrackLockCounter = 0;
                            }
                        }
                        else
                        {
                            lastGravityDirection = Vector3.zero;
                            TrackLockCounter = 0;
                        }
                    }
                    else
                    {
                        TrackLockCounter = 0;
                    }
                }
                else
                {
                    // In table mode, tilting more than 4 degrees from the stored gravity for more
                    // than 1 s leaves it; in the editor the count only advances while Space is
                    // held.
                    if (Vector3.Angle(lastGravityDirection, Input.acceleration) > 4)
                    {
                        if (!Application.isEditor || Input.GetKey(KeyCode.Space))
                        {
                            TrackLockCounter += Time.deltaTime;
                        }
                        if (TrackLockCounter > TrackLockTime * 0.5f)
                        {
                            lastGravityDirection = Vector3.zero;

                            ActivateTableMode(false);
                            TrackLockCounter = 0;
                        }
                    }
                    else
                    {
                        TrackLockCounter = 0;
                    }
                }
            }
            else
            {
                // VR mode forces table mode off so head tracking stays active.
                if(!tracking)
                {
                    lastGravityDirection = Vector3.zero;

                    ActivateTableMode(false);
                    TrackLockCounter = 0;
                }
            }
        }
	}
    #endregion

    #region vrmode stuff
    /// <summary>
    /// Delivers a touch to whatever the aim is on. A ButtonComponent gets DoTouch; otherwise the
    /// component's main collider gets the SolnonexButtonBase sequence, and touch maps receive a
    /// fresh committing raycast.
    /// </summary>
    public void TriggerTouchOnAimedBaseObject()
    {
        if(vrModeEnabled)
        {
            if (aimedBaseComponent != null)
            {
                ButtonComponent buttonComp = aimedBaseComponent.GetComponent<ButtonComponent>();
                if (buttonComp != null)
                {
                    buttonComp.DoTouch();
                }
                else
                {
                    // Components other than ButtonComponent are touched through their main
                    // collider's SolnonexButtonBase.
                    SolnonexButtonBase snapButton = aimedBaseComponent.GetMainCollider().GetComponent<SolnonexButtonBase>();
                    if (snapButton != null)
                    {
                        snapButton.TouchBeginInvoker();
                        snapButton.TouchEndInvoker();
                        snapButton.ActivationInvoker();
                    }
                }
            }

            // Touch maps are hit again from the view centre because only a committing IsTouchInMap
            // call triggers the region.
            if (useTouchMap)
            {
                RaycastHit hit;
			
                LayerMask myLayerMask = (1 << LayerManager.FromFakeToReal(0));
                Ray ray = camera3D.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

                if (Physics.Raycast(ray, out hit, float.MaxValue, myLayerMask))
                {
                    TouchMapComponent tmapComp = hit.transform.parent.GetComponent<TouchMapComponent>();
                    if (tmapComp != null)
                    {
                        tmapComp.IsTouchInMap(hit, true);
                    }
                }
            }

            // The touch event fires only while the pointer's touched flag is still false, which
            // keeps repeat touches from raising it again.
            if (!vrModePointer.touched)
            {
                RaiseEvent(this.onAimTouchTargetInvoker);
            }
        }
    }

    #endregion
    /// <summary>
    /// In the editor the path is returned unchanged. On a device the file name is given an .mp4
    /// extension and placed under video/, so "clips/intro.mov" becomes "video/" plus the formatted
    /// "intro.mp4".
    /// </summary>
    public string GetFilepath(string videoPath)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            return videoPath; 
        }

        string formattedFilePath = System.IO.Path.GetFileName(videoPath);
        if (System.IO.Path.GetExtension(videoPath) != ".mp4")
        {
            formattedFilePath = System.IO.Path.GetFileNameWithoutExtension(videoPath) + ".mp4";
        }

        return "video/" + ComponentUtils.FormatString(formattedFilePath);
    }

    /// <summary>
    /// Reacts only to changes of this component's own page and lesson, showing geometry on OPEN and
    /// hiding it on CLOSE.
    /// </summary>
    public void EnableGeometry(object caller, PageChangeEventArgs args)
    {
        if (args.Page.PageNum == pageNum && args.Page.Lesson.Unit == lesson)
        {
            if (args.state == PageChangeEventArgs.PageChangeState.OPEN)
            {
                EnableGeometry(true);
            }
            if (args.state == PageChangeEventArgs.PageChangeState.CLOSE)
            {
                EnableGeometry(false);
            }
        }
    }

    /// <summary>
    /// Shows or hides all of the view's 3D content and runs SetupCardboard when showing it.
    /// </summary>
    public void EnableGeometry(bool enable)
    {
        // Hiding while not tracking first leaves table mode, which restarts tracking and parallax.
        if (!enable && !tracking)
        {
            lastGravityDirection = Vector3.zero;
            ActivateTableMode(false);
            TrackLockCounter = 0;
        }

        // The groups share one parent, found through the first non-null slot.
        GroupComponent firstGroup = groupsCube.FirstOrDefault(x => x != null);
        if (firstGroup != null)
        {
            firstGroup.transform.parent.gameObject.SetActive(enable);
        }

        // Every geometry entry must carry a MeshRenderer, since each one is dereferenced.
        foreach (MeshRenderer meshRenderer in SceneGeometry.Select(x => x.GetComponent<MeshRenderer>()))
        {
            meshRenderer.enabled = enable;
        }

        // The cube is toggled for the Cube and Cylinder types but left as is for Sphere.
        if (GeometryType != VRType.Sphere)
        {
            cubeVR.SetActive(enable);
        }

        if (enable)
        {
            SetupCardboard();
        }
    }

    public void OnEnable()
    {
        #region Cardboard Stuff
        // Everything below is skipped in the editor, including the page-change subscription.
        if (Application.isEditor)
        {
            return;
        }

        cameraNeck.transform.localEulerAngles = new Vector3(0, initialHorizontalRotation, 0);


        if (NavController.instance)
            NavController.instance.PageChange += EnableGeometry;

        #endregion
    }

    public void OnDisable()
    {
        #region Cardboard Stuff
        if (Application.isEditor)
        {
            return;
        }

        if (NavController.instance)
            NavController.instance.PageChange -= EnableGeometry;
        #endregion

    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(gameObject.transform.position, windowSize);
    }

    /// <summary>
    /// Fixed display name; identifier text falls back to it when the identifier is empty.
    /// </summary>
    public override string name
    {
        get
        {
            return "View 360";
        }
    }
    /// <summary>
    /// Rebuilds the cube materials, the render texture (destroying the old one) and the window
    /// crop.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        UpdateCube(cubeShader);
        UpdateCameraRender(true);
        UpdateWindow();
    }

    /// <summary>
    /// Picks the lowest positionIndex not used by another view with the same isHPage, then shifts
    /// the scene objects by -10000 × index on x, mirroring the whole local position for H pages.
    /// Views holding 0 and 2 leave this one 1.
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();

        float offsetStep = 10000f;
        ThreeSixtyViewComponent[] samePageViews = Resources.FindObjectsOfTypeAll<ThreeSixtyViewComponent>().Where(x => isHPage == x.isHPage).ToArray();

        int newIndex = 0;
        while (samePageViews.Any(x => x.positionIndex == newIndex))
        {
            newIndex++;
        }
        positionIndex = newIndex;

        touchMaps.transform.localPosition += new Vector3(-offsetStep * positionIndex, 0, 0);
        // The whole local position is negated, including any offset added earlier.
        touchMaps.transform.localPosition *= !isHPage ? 1f : -1f;

        cubeVR.transform.localPosition += new Vector3(-offsetStep * positionIndex, 0, 0);
        cubeVR.transform.localPosition *= !isHPage ? 1f : -1f;

        geometryContainer.transform.localPosition += new Vector3(-offsetStep * positionIndex, 0, 0);
        geometryContainer.transform.localPosition *= !isHPage ? 1f : -1f;

        camera3D.transform.parent.localPosition += new Vector3(-offsetStep * positionIndex, 0, 0);
        camera3D.transform.parent.localPosition *= !isHPage ? 1f : -1f;

        UpdateCube(cubeShader);
        UpdateCameraRender(false);
        imageView.Reset();

        // Every touch map, inactive ones included, is set restricted and to force one.
        foreach (TouchMapComponent touchMap in touchMaps.GetComponentsInChildren<TouchMapComponent>(true))
        {
            touchMap.isRestrict = true;
            touchMap.forceOne = true;
        }

        SetTouchMapsIdentifiers();
    }

    public override Texture GetMainTexture()
    {
        return imageView.texture;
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
        return Vector2.Scale(windowSize, scale);
    }

    public override void OnRevert()
    {
        imageView.Reset();
    }

    public override void OnCluster()
    {
    }

    /// <summary>
    /// Touch maps are included only when enabled; with groups on, every groupsCube slot must be
    /// non-null.
    /// </summary>
    public override GameObject[] GetChildren()
    {
        List<GameObject> children = new List<GameObject>();
        if (useTouchMap)
        {
            children.AddRange(touchMaps.GetComponentsInChildren<TouchMapComponent>(true).Select(comp => comp.gameObject));
        }
        if (useGroups)
        {
            children.AddRange(groupsCube.Select(comp => comp.gameObject));
        }
        return children.ToArray();
    }

    protected override void HideColliders_Child()
    {
        imageView.GetComponent<Collider>().enabled = touchableInHierarchy;
    }

    /// <summary>
    /// The camera keeps rendering. The component's own enabled state follows visibility, so Update
    /// stops while hidden.
    /// </summary>
    protected override void HideMeshes()
    {
        imageView.GetComponent<Renderer>().enabled = visibleInHierarchy;
        camera3D.enabled = true;
        touchMaps.SetActive(visibleInHierarchy && useTouchMap);
        groupsCube[0].transform.parent.gameObject.SetActive(visibleInHierarchy && useGroups);
        enabled = visibleInHierarchy;
    }

    /// <summary>
    /// Built once and cached. Snapshot actions reflect the list at first access, and snapshots
    /// added later get no action.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                Dictionary<string, Action> actions = new Dictionary<string, Action>(base.actionsList);
                actions.Add(playRotationActionName, PlayRotation);
                actions.Add(stopRotationActionName, StopRotation);
                actions.Add(playSnapshotTourActionName, SnapshotTour);
                actions.Add(stopSnapshotTourActionName, StopTour);
                actions.Add(EnableGyroscopeActionName, EnableGyroscope);
                actions.Add(DisableGyroscopeActionName, DisableGyroscope);
                _actionsList = actions;

                string goToSnapshotPrefix = "Go To Snapshot ";
                for (int i = 0; i < snapshotsList.Count; i++)
                {
                    // A fresh local per iteration so each lambda keeps its own index instead of
                    // the shared loop variable.
                    int snapIndex = i;
                    _actionsList.Add(goToSnapshotPrefix + snapshotsList[i].id, () => GoToSnap(snapIndex));
                }
            }
            return _actionsList;
        }
    }

    /// <summary>
    /// Only the two tour events are registered by name, with null placeholders.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                Dictionary<string, EventHandler<EventArgs>> events = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                events.Add(evStartedSnapTour, null);
                events.Add(evStoppedSnapTour, null);
                _eventsList = events;
            }
            return _eventsList;
        }
    }

    /// <summary>
    /// Live instance count: incremented in Awake and decremented in OnDestroy, it gives each new
    /// instance a further -5000 shift on x.
    /// </summary>
    private static int numberOfInstances = 0;
    /// <summary>
    /// Shifts this instance's scene objects by -5000 times the live instance count, records the
    /// original FOV and, when no cardboard instance exists yet, sets up the cardboard; it also
    /// limits camera3D to fake layer 0.
    /// </summary>
    protected override void Awake()
    {

        #region Cardboard Stuff

        // In the editor a CardboardManager is created from the prefab when none exists.
        if (Application.isEditor && CardboardManager.instance == null)
        {
            Instantiate(cardboardManagerPrefab);
        }

        float x = 5000f;

        touchMaps.transform.localPosition += new Vector3(-x * numberOfInstances, 0, 0);

        cubeVR.transform.localPosition += new Vector3(-x * numberOfInstances, 0, 0);

        geometryContainer.transform.localPosition += new Vector3(-x * numberOfInstances, 0, 0);

        camera3D.transform.parent.localPosition += new Vector3(-x * numberOfInstances, 0, 0);

        numberOfInstances++;

        touchableSelf = true;
        touchableWhenInvisible = false;
        base.Awake();
        // Read before SetupCardboard can replace camera3D, so it holds the original camera's FOV.
        originalFOV = camera3D.fieldOfView;

        #endregion

        // In the editor outside the scene named RuntimeScene, cardboard setup runs only if no main
        // instance exists.
        if (Application.isEditor && UnityEngine.SceneManagement.SceneManager.GetActiveScene() != UnityEngine.SceneManagement.SceneManager.GetSceneByName("RuntimeScene"))
		{
			if (CardboardManager.CardboardMainInstance == null)
				SetupCardboard();
		}

		// In RuntimeScene the containers are activated before setup when no cardboard instance
		// exists; the cube stays inactive for spheres.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == UnityEngine.SceneManagement.SceneManager.GetSceneByName("RuntimeScene").name && CardboardManager.CardboardMainInstance == null)
		{
			geometryContainer.SetActive(true);
			if (GeometryType != VRType.Sphere) { cubeVR.SetActive(true); }

			SetupCardboard();
		}

        // The camera draws only the real layer of fake 0, the layer where CreatePreview places all
        // geometry.
        camera3D.cullingMask = 1 << LayerManager.FromFakeToReal(0);

        PrepareMediaPlayers();
    }
    public void OnDestroy()
    {
        foreach (var item in layers)
        {
            if (item.uiVideoComponent != null)
            {
                item.uiVideoComponent.UnloadVideo();
            }
        }
        // Keeps the per-instance offset in Awake counting only live views.
        numberOfInstances--;
    }
    /// <summary>
    /// Ensures an EventSystem exists, adds the gestures, prepares textures, videos and sprites,
    /// starts auto rotation, then enters VR mode or picks which view shows geometry in the editor.
    /// </summary>
    protected override void Start()
    {
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject eventSystemObj = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            eventSystemObj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            eventSystemObj.AddComponent<UnityEngine.EventSystems.TouchInputModule>();
        }
        base.Start();

        // Reports the component as completed as soon as it starts.
        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

        state = State.STOP;
        lastState = State.STOP;

        // touch & gesture capability
        PanGesture panGesture = this.gameObject.AddComponent<PanGesture>();
        // The gestures live on this GameObject, so they respond to touches on the component
        // itself.
        panGesture.StateChanged += OnPan;

        ScaleGesture scaleGesture = this.gameObject.AddComponent<ScaleGesture>();
        scaleGesture.StateChanged += OnScale;

        RotateGesture rotateGesture = this.gameObject.AddComponent<RotateGesture>();
        rotateGesture.StateChanged += OnRotate;

        PressGesture pressGesture = this.gameObject.AddComponent<PressGesture>();
        pressGesture.StateChanged += OnPress;

        ReleaseGesture releaseGesture = this.gameObject.AddComponent<ReleaseGesture>();
        releaseGesture.StateChanged += OnRelease;

        // Pan may be recognized together with the other four, so a drag can also pinch or twist.
        panGesture.WillRecognizeWith = new Gesture[] { scaleGesture, rotateGesture , pressGesture, releaseGesture };

        #region Cardboard Stuff
        // Layer texture materials matter only for cylinder and sphere geometry; the cube uses its
        // face materials.
        if (GeometryType != VRType.Cube)
            PrepareTextures();

        PrepareVideos();

        #endregion

        PrepareSprites();



        #region Cardboard Stuff

        this.PlayRotation();

        // On a device, VR mode starts at once if the event handler asks for it.
        if (!Application.isEditor)
        {
            if (cardboardEventHandlerBase.startOnVRMode)
            {
                EnableVRMode();
            }
        }
        else
        {
            // In the editor the first view to start claims editorLastComponent and shows its
            // geometry; every later view hides its geometry and clears its image.
            if (editorLastComponent == null)
            {
                editorLastComponent = this;
            }

            if (editorLastComponent != null && editorLastComponent == this)
            {
                EnableGeometry(true);
            }
            else
            {
                EnableGeometry(false);
                this.imageView.texture = null;
            }
        }

        #endregion
    }

	/// <summary>
	/// Shared across instances; only the first editor view to start sets it.
	/// </summary>
	public static ThreeSixtyViewComponent editorLastComponent;
}

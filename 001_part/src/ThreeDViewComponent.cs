/*
 * Shows a 3D model inside a flat image. A dedicated camera renders the model, held under
 * container3D, into a RenderTexture, and imageView displays that texture with tiling and offset
 * that crop it to the window's aspect ratio. TouchScript gestures added in Start drive the view: a
 * pan either rotates the container or moves the camera, a pinch changes the field of view, a twist
 * spins about Z, and press/release raycast back into the 3D scene through texture coordinates.
 * Update runs a PLAY/WAIT/STOP state machine for auto-rotation or gyroscope following, and resumes
 * it after a pause once manual input ends. The settings and actions are exposed through
 * SuperTrigger attributes, and actionsList and eventsList build cached name-keyed tables with
 * per-mesh and per-snapshot entries, which must be cleared through SetObject or RenewActionList
 * when meshes or snapshots change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using TouchScript.Gestures;
using TouchScript.Events;

using ThreeDViewObjectManagerEvent = ThreeDViewObjectManager.SimpleAction;
using ThreeDViewObjectManagerAction = ThreeDViewObjectManager.SimpleAction;
using System;

/// <summary>
/// A BaseComponent that owns its own camera, model container and touch map, and overrides the base
/// layer, collider, size and visibility hooks to suit a render-to-texture view.
/// </summary>
public class ThreeDViewComponent : BaseComponent
{
    // property labels
    private const string threeDObjectPropertyName = "3D Object",
                         threeDObjectPropertyDesc = "Description for the <b>3D Object</b> property.",

                         windowSizePropertyName = "Window Size",
                         windowSizePropertyDesc = "Description for the <b>Window Size</b> property.",

                         RotateLocalPropertyName = "Rotate Local",
                         RotateLocalPropertyDesc = "Description for the <b>Rotate Local</b> property.",

                         enableGyroscopePropertyName = "Enable Gyroscope",
                         enableGyroscopePropertyDesc = "Description for the <b>Enable Gyroscope</b> property.",

                         tryToUseCompassCorrectionPropertyName = "Try To Use Compass Correction",
                         tryToUseCompassCorrectionPropertyDesc = "Description for the <b>Try To Use Compass Correction</b> property.",

                         autoRotatePropertyName = "Auto Rotate",
                         autoRotatePropertyDesc = "Description for the <b>Auto Rotate</b> property.",

                         manualRotationPropertyName = "Manual Rotation",
                         manualRotationPropertyDesc = "Description for the <b>Manual Rotation</b> property.",

                         manualPanPropertyName = "Manual Pan",
                         manualPanPropertyDesc = "Description for the <b>Manual Pan</b> property.",

                         speedPropertyName = "Speed",
                         speedPropertyDesc = "Description for the <b>Speed</b> property.",

                         scaleMinPropertyName = "Scale Min",
                         scaleMinPropertyDesc = "Description for the <b>Scale Min</b> property.",

                         scaleMaxPropertyName = "Scale Max",
                         scaleMaxPropertyDesc = "Description for the <b>Scale Max</b> property.",

                         cameraDistancePropertyName = "Camera Distance",
                         cameraDistancePropertyDesc = "Description for the <b>Camera Distance</b> property.",

                         cameraFOVPropertyName = "Camera FOV",
                         cameraFOVPropertyDesc = "Description for the <b>Camera FOV</b> property.",

                         cameraPositionPropertyName = "Camera Position",
                         cameraPositionPropertyDesc = "Description for the <b>Camera Position</b> property.",

                         threeDObjectPositionPropertyName = "3D Object Position",
                         threeDObjectPositionPropertyDesc = "Description for the <b>3D Object Position</b> property.",

                         threeDObjectRotationPropertyName = "3D Object Rotation",
                         threeDObjectRotationPropertyDesc = "Description for the <b>3D Object Rotation</b> property.",

                         threeDObjectScalePropertyName = "3D Object Scale",
                         threeDObjectScalePropertyDesc = "Description for the <b>3D Object Scale</b> property.",

                         touchMapPositionPropertyName = "Touch Map Position",
                         touchMapPositionPropertyDesc = "Description for the <b>Touch Map Position</b> property.",

                         touchMapRotationPropertyName = "Touch Map Rotation",
                         touchMapRotationPropertyDesc = "Description for the <b>Touch Map Rotation</b> property.",

                         touchMapScalePropertyName = "Touch Map Scale",
                         touchMapScalePropertyDesc = "Description for the <b>Touch Map Scale</b> property.",

                         rotateZPropertyName = "Rotate Z",
                         rotateZPropertyDesc = "Description for the <b>Rotate Z</b> property.",

                         useTouchMapPropertyName = "Use Touch Map",
                         useTouchMapPropertyDesc = "Description for the <b>Use Touch Map</b> property.",

                         lightRotationPropertyName = "Light Rotation",
                         lightRotationPropertyDesc = "Description for the <b>Light Rotation</b> property.",

                         lightIntensityPropertyName = "Light Intensity",
                         lightIntensityPropertyDesc = "Description for the <b>Light Intensity</b> property.",

                         lightColorPropertyName = "Light Color",
                         lightColorPropertyDesc = "Description for the <b>Light Color</b> property.",

                         renderWidthPropertyName = "Render Width",
                         renderWidthPropertyDesc = "Description for the <b>Render Width</b> property.",

                         renderHeightPropertyName = "Render Height",
                         renderHeightPropertyDesc = "Description for the <b>Render Height</b> property.",

                         renderAAPropertyName = "Render AA",
                         renderAAPropertyDesc = "Description for the <b>Render AA</b> property.",

                         renderSizePropertyName = "Render Size",
                         renderSizePropertyDesc = "Description for the <b>Render Size</b> property.",

                         backgroundColorPropertyName = "Background Color",
                         backgroundColorPropertyDesc = "Description for the <b>Background Color</b> property.",

                         forceOpaqueRenderingPropertyName = "Force Opaque Rendering",
                         forceOpaqueRenderingPropertyDesc = "Description for the <b>Force Opaque Rendering</b> property.",

                         lightingTypePropertyName = "Lighting Type",
                         lightingTypePropertyDesc = "Description for the <b>Lighting Type</b> property.",

                         snapshotsListPropertyName = "Snapshots List",
                         snapshotsListPropertyDesc = "Description for the <b>Snapshots List</b> property.",

                         itweenTimePropertyName = "iTween Time",
                         itweenTimePropertyDesc = "Description for the <b>iTween Time</b> property.",

                         itweenEaseTypePropertyName = "iTween Ease Type",
                         itweenEaseTypePropertyDesc = "Description for the <b>iTween Ease Type</b> property.";

    // action labels
    private const string playAutoRotationActionName = "Play Auto Rotation",
                         playAutoRotationActionDesc = "Description for the <b>Play Auto Rotation</b> action.",

                         stopAutoRotationActionName = "Stop Auto Rotation",
                         stopAutoRotationActionDesc = "Description for the <b>Stop Auto Rotation</b> action.",

                         enableRotationActionName = "Enable Rotation",
                         enableRotationActionDesc = "Description for the <b>Enable Rotation</b> action.",

                         disableRotationActionName = "Disable Rotation",
                         disableRotationActionDesc = "Description for the <b>Disable Rotation</b> action.",

                         enablePanActionName = "Enable Pan",
                         enablePanActionDesc = "Description for the <b>Enable Pan</b> action.",

                         disablePanActionName = "Disable Pan",
                         disablePanActionDesc = "Description for the <b>Disable Pan</b> action.",

                         resetViewActionName = "Reset View",
                         resetViewActionDesc = "Description for the <b>Reset View</b> action.",

                         showMeshActionName = "Show Mesh",
                         showMeshActionDesc = "Description for the <b>Show Mesh</b> action.",
                         showMeshActionParam0 = "Mesh Index",

                         hideMeshActionName = "Hide Mesh",
                         hideMeshActionDesc = "Description for the <b>Hide Mesh</b> action.",
                         hideMeshActionParam0 = "Mesh Index",

                         goToSnapshotActionName = "Go to Snapshot",
                         goToSnapshotActionDesc = "Description for the <b>Go to Snapshot</b> action.",
                         goToSnapshotActionParam0 = "Snapshot Index";


    /// <summary>
    /// Base names for the per-index actions. They are localized and given a 1-based " #n" suffix by
    /// GetShowActionName and its siblings, so mesh index 0 is listed as "&lt;Show Mesh&gt; #1".
    /// </summary>
    public static readonly string acShowMesh = "Show Mesh",
                                  acHideMesh = "Hide Mesh",
                                  acGoToSnapshot = "Go To Snapshot";

    /// <summary>
    /// Base names for the per-index events raised by ShowMesh, HideMesh and GoToSnapshot, built the
    /// same way as the action names, e.g. snapshot index 2 raises "&lt;Gone To Snapshot&gt; #3".
    /// </summary>
    public static readonly string evMeshShown = "Shown Mesh",
                                  evMeshHidden = "Hidden Mesh",
                                  evGoneToSnapshot = "Gone To Snapshot";

    public override string identifier
    {
        get
        {
            return _identifier;
        }

        set
        {
            _identifier = value;
            // The GameObject is renamed to the formatted identifier. An empty or null identifier
            // falls back to the localized fixed component name.
            gameObject.name = ComponentUtils.FormatString(!string.IsNullOrEmpty(value) ? value : TextManager.GetText(name));

            // Keeps the touch map's identifier in step with this one. A TouchMapComponent must
            // exist under container3D, because SetTouchMapIdentifiers dereferences it without a
            // check.
            SetTouchMapIdentifiers();
        }
    }

    /// <summary>
    /// The fakeLayer argument is not used. The component always goes into fake layer 0, imageView
    /// onto real layer 0, and the touch map onto the real layer mapped from fake layer 0, which is
    /// the same layer OnRelease builds its raycast mask from.
    /// </summary>
    public override void ChangeLayer(int fakeLayer)
    {
        LayerManager.InsertComponentInLayer(this, 0);
        imageView.gameObject.layer = 0;
        touchMap.gameObject.layer = LayerManager.FromFakeToReal(0);
    }

    public override void SnapToLayer(bool isRight)
    {
        // isRight is ignored, so snapping always ends in the fixed layer setup of ChangeLayer.
        ChangeLayer(LayerManager.FromFakeToReal(0));
    }


    // types of directions for the rotation and pan
    public enum Direction
    {
        /// <summary>
        /// Bit flags that are tested with bitwise AND, so BOTH (value 3) passes both the horizontal
        /// and the vertical checks, and NO passes neither.
        /// </summary>
        NO = 0x00,
        HORIZONTAL = 0x01,
        VERTICAL = 0x02,
        BOTH = HORIZONTAL | VERTICAL,
    }

    // types of states for the state machine
    public enum State
    {
        /// <summary>
        /// PLAY means auto-rotation or the gyroscope drives the container every frame.
        /// </summary>
        PLAY,
        /// <summary>
        /// WAIT counts up to maxWaitTime after manual input ends and then returns to PLAY.
        /// </summary>
        WAIT,
        /// <summary>
        /// STOP freezes automatic motion until PlayAutoRotation or ResetView sets PLAY again.
        /// </summary>
        STOP,
    }

    // types of sizes for the render window
    public enum RenderSize
    {
        /// <summary>
        /// The ordinal plus 4 is the power of two used as the texture side in UpdateCameraRender:
        /// a16 (ordinal 0) gives 2^4 = 16, and a1024 (ordinal 6) gives 2^10 = 1024.
        /// </summary>
        a16,
        a32,
        a64,
        a128,
        a256,
        a512,
        a1024
    }

    // types of anti-aliasing for the render window
    public enum RenderAA
    {
        /// <summary>
        /// The ordinal is the power of two used as the sample count: a0 gives 2^0 = 1 sample, a2
        /// gives 2, and a4 gives 4.
        /// </summary>
        a0,
        a2,
        a4,
    }

    // lighting mode
    public enum LightingType
    {
        /// <summary>
        /// UpdateLight switches on directionalLight only for DYNAMIC_LIGHT. Each renderer's
        /// ThreeDViewMaterialVault is refreshed whichever value is set.
        /// </summary>
        UNLIT_TEXTURE,
        UNLIT_TRANSPARENT,
        // real lights here
        DYNAMIC_LIGHT,
    }

    /**
     * PROPERTIES
     */

    // the prefab for the 3d view
    [SerializeField, HideInInspector]
    private GameObject _threeDObject;
    // calculate collider for touch on 3d objects
    [SerializeField, HideInInspector]
    private bool _useTouchMap;
    // should we use the gyroscope
    [SerializeField, HideInInspector]
    private bool _enableGyroscope = false;
    // should we use the compass correction, if available
    [SerializeField, HideInInspector]
    private bool _tryToUseCompassCorrection = false;
    // the anti-aliasing of render image
    [SerializeField, HideInInspector]
    private RenderAA _renderAA;
    // the lighting settings
    [SerializeField, HideInInspector]
    private LightingType _lightingType = LightingType.UNLIT_TEXTURE;
    // the snapshots list
    [SerializeField]
    private List<Snapshot> _snapshotsList;
    // should we rotate local(based on the object rotation) or global(always following the screen)
    [SerializeField, HideInInspector]
    private bool _RotateLocal = false;

    // scene references
    public Image3D imageView;
    /// <summary>
    /// Renders into its targetTexture rather than to the screen. Its local position and fieldOfView
    /// hold the zoom, pan and distance state.
    /// </summary>
    public Camera camera3D;
    /// <summary>
    /// Parent of the model and the touch map. Auto-rotation, the gyroscope, pan rotation and twist
    /// all rotate this transform.
    /// </summary>
    public GameObject container3D;
    public GameObject cameraContainer;
    public Light directionalLight;

    [SerializeField, HideInInspector]
    private Direction _manualRotation = Direction.HORIZONTAL;
    [SerializeField, HideInInspector]
    private Direction _manualPan = Direction.HORIZONTAL;
    /// <summary>
    /// Window size in the component's own units. It becomes imageView.currentSize and also sizes
    /// the editor gizmos.
    /// </summary>
    [SerializeField, HideInInspector]
    private Vector2 _windowSize = new Vector2(512f, 512f);
    /// <summary>
    /// Degrees per frame about the world axes, applied in Update while in PLAY. A zero vector with
    /// the gyroscope off makes Update return before the state machine runs.
    /// </summary>
    [SerializeField, HideInInspector]
    private Vector3 _autoRotate = new Vector3(0f, 0.5f, 0f);
    /// <summary>
    /// Multiplies the fixed 0.1 factor that OnPan applies to finger movement.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _speed = 1f;
    /// <summary>
    /// Field-of-view limits in degrees: index 0 is the minimum and index 1 is the maximum. OnScale
    /// rejects any pinch step that would leave this range.
    /// </summary>
    [SerializeField, HideInInspector]
    private float[] _scaleLimit = new float[] { 1f, 179f };
    /// <summary>
    /// When false, OnRotate ignores twist gestures entirely.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool _rotateZ = true;
    [SerializeField, HideInInspector]
    private RenderSize _renderWidth = RenderSize.a512;
    [SerializeField, HideInInspector]
    private RenderSize _renderHeight = RenderSize.a512;
    [SerializeField, HideInInspector]
    private iTween.EaseType _itweenEaseType = iTween.EaseType.easeOutQuad;
    [SerializeField, HideInInspector]
    private float _itweenTime = 1f;

    public ThreeDViewComponent() { }

    [SuperTriggerProperty(threeDObjectPropertyName, threeDObjectPropertyDesc)]
    public GameObject threeDObject
    {
        get { return _threeDObject; }
        set { _threeDObject = value; }
    }

    /// <summary>
    /// Setting the size recomputes imageView's crop at once, and first creates the render texture
    /// if the camera has none.
    /// </summary>
    [SuperTriggerProperty(windowSizePropertyName, windowSizePropertyDesc)]
    public Vector2 windowSize
    {
        get { return _windowSize; }
        set
        {
            _windowSize = value;
            UpdateWindow();
        }
    }

    /// <summary>
    /// Chooses Space.Self or Space.World for pan rotation in OnPan. Auto-rotation and twist always
    /// use world space.
    /// </summary>
    [SuperTriggerProperty(RotateLocalPropertyName, RotateLocalPropertyDesc)]
    public bool RotateLocal
    {
        get { return _RotateLocal; }
        set
        {
            _RotateLocal = value;
        }
    }

    /// <summary>
    /// Read in Start, where it decides whether a GyroscopeCompassController is added to
    /// container3D, and in Update on every frame.
    /// </summary>
    [SuperTriggerProperty(enableGyroscopePropertyName, enableGyroscopePropertyDesc)]
    public bool enableGyroscope
    {
        get { return _enableGyroscope; }
        set { _enableGyroscope = value; }
    }

    /// <summary>
    /// Copied into the gyroscope controller once, in Start, so later changes do not reach an
    /// existing controller.
    /// </summary>
    [SuperTriggerProperty(tryToUseCompassCorrectionPropertyName, tryToUseCompassCorrectionPropertyDesc)]
    public bool tryToUseCompassCorrection
    {
        get { return _tryToUseCompassCorrection; }
        set { _tryToUseCompassCorrection = value; }
    }

    [SuperTriggerProperty(autoRotatePropertyName, autoRotatePropertyDesc)]
    public Vector3 autoRotate
    {
        get { return _autoRotate; }
        set { _autoRotate = value; }
    }

    [SuperTriggerProperty(manualRotationPropertyName, manualRotationPropertyDesc)]
    public Direction manualRotation
    {
        get { return _manualRotation; }
        set { _manualRotation = value; }
    }

    [SuperTriggerProperty(manualPanPropertyName, manualPanPropertyDesc)]
    public Direction manualPan
    {
        get { return _manualPan; }
        set { _manualPan = value; }
    }

    [SuperTriggerProperty(speedPropertyName, speedPropertyDesc)]
    public float speed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    /// <summary>
    /// Raising the minimum also pushes the current FOV up to it: a minimum of 30 with the FOV at 20
    /// moves the FOV to 30.
    /// </summary>
    [SuperTriggerProperty(scaleMinPropertyName, scaleMinPropertyDesc)]
    public float scaleMin
    {
        get { return _scaleLimit[0]; }
        set
        {
            _scaleLimit[0] = value;
            cameraFOV = Mathf.Max(value, cameraFOV);
        }
    }

    [SuperTriggerProperty(scaleMaxPropertyName, scaleMaxPropertyDesc)]
    public float scaleMax
    {
        get { return _scaleLimit[1]; }
        set
        {
            _scaleLimit[1] = value;
            // Lowering the maximum also pulls the current FOV down to it: a maximum of 60 with the
            // FOV at 75 moves the FOV to 60.
            cameraFOV = Mathf.Min(value, cameraFOV);
        }
    }

    [SuperTriggerProperty(cameraDistancePropertyName, cameraDistancePropertyDesc)]
    public float cameraDistance
    {
        // Reads the distance as the negated local z, so it matches the value that was set only
        // while the camera stays on the negative z axis.
        get { return -camera3D.transform.localPosition.z; }
        set
        {
            // Zeroes the camera's local x and y and sets the far clip to twice the distance. For
            // example, 100 puts the camera at (0,0,-100) with its far plane at 200.
            camera3D.transform.localPosition = new Vector3(0, 0, -value);
            camera3D.farClipPlane = 2 * value;
        }
    }

    [SuperTriggerProperty(cameraFOVPropertyName, cameraFOVPropertyDesc)]
    public float cameraFOV
    {
        get { return camera3D.fieldOfView; }
        set { camera3D.fieldOfView = value; }
    }

    [SuperTriggerProperty(cameraPositionPropertyName, cameraPositionPropertyDesc)]
    public Vector3 cameraPosition
    {
        get { return camera3D.transform.localPosition; }
        set { camera3D.transform.localPosition = value; }
    }

    /// <summary>
    /// Position applies to the model itself and is mirrored onto the touch map, so the tap collider
    /// stays aligned with what is rendered.
    /// </summary>
    [SuperTriggerProperty(threeDObjectPositionPropertyName, threeDObjectPositionPropertyDesc)]
    public Vector3 threeDObjectPosition
    {
        get { return threeDObject.transform.localPosition; }
        set
        {
            threeDObject.transform.localPosition = value;
            touchMapPosition = value;
        }
    }

    /// <summary>
    /// The rotation is that of container3D, not of the model. It is written only when it differs
    /// from the current value, and is then mirrored onto the touch map.
    /// </summary>
    [SuperTriggerProperty(threeDObjectRotationPropertyName, threeDObjectRotationPropertyDesc)]
    public Vector3 threeDObjectRotation
    {
        get { return container3D.transform.localEulerAngles; }
        set
        {
            if (value != container3D.transform.localEulerAngles)
            {
                container3D.transform.localEulerAngles = value;
                touchMapRotation = value;
            }
        }
    }

    /// <summary>
    /// Scale applies to the model. It is written only on change and mirrored onto the touch map's
    /// scale.
    /// </summary>
    [SuperTriggerProperty(threeDObjectScalePropertyName, threeDObjectScalePropertyDesc)]
    public Vector3 threeDObjectScale
    {
        get { return threeDObject.transform.localScale; }
        set
        {
            if (value != threeDObject.transform.localScale)
            {
                threeDObject.transform.localScale = value;
                touchMapScale = value;
            }
        }
    }

    /// <summary>
    /// The touch map accessors each go through the touchMap property, which searches container3D's
    /// children on every access.
    /// </summary>
    [SuperTriggerProperty(touchMapPositionPropertyName, touchMapPositionPropertyDesc)]
    public Vector3 touchMapPosition
    {
        get { return touchMap.transform.localPosition; }
        set { touchMap.transform.localPosition = value; }
    }

    [SuperTriggerProperty(touchMapRotationPropertyName, touchMapRotationPropertyDesc)]
    public Vector3 touchMapRotation
    {
        get { return touchMap.transform.localEulerAngles; }
        set { touchMap.transform.localEulerAngles = value; }
    }

    [SuperTriggerProperty(touchMapScalePropertyName, touchMapScalePropertyDesc)]
    public Vector3 touchMapScale
    {
        get { return touchMap.transform.localScale; }
        set { touchMap.transform.localScale = value; }
    }

    [SuperTriggerProperty(rotateZPropertyName, rotateZPropertyDesc)]
    public bool rotateZ
    {
        get { return _rotateZ; }
        set { _rotateZ = value; }
    }

    [SuperTriggerProperty(useTouchMapPropertyName, useTouchMapPropertyDesc)]
    public bool useTouchMap
    {
        get { return _useTouchMap; }
        set { _useTouchMap = value; }
    }

    [SuperTriggerProperty(lightRotationPropertyName, lightRotationPropertyDesc)]
    public Vector3 lightRotation
    {
        get { return directionalLight.transform.localEulerAngles; }
        set { directionalLight.transform.localEulerAngles = value; }
    }

    [SuperTriggerProperty(lightIntensityPropertyName, lightIntensityPropertyDesc)]
    public float lightIntensity
    {
        get { return directionalLight.intensity; }
        set { directionalLight.intensity = value; }
    }

    [SuperTriggerProperty(lightColorPropertyName, lightColorPropertyDesc)]
    public Color lightColor
    {
        get { return directionalLight.color; }
        set { directionalLight.color = value; }
    }

    /// <summary>
    /// A real change rebuilds the render texture, destroying the old one. Assigning the current
    /// value does nothing.
    /// </summary>
    [SuperTriggerProperty(renderWidthPropertyName, renderWidthPropertyDesc)]
    public RenderSize renderWidth
    {
        get { return _renderWidth; }
        set
        {
            if (value != _renderWidth)
            {
                _renderWidth = value;
                UpdateCameraRender(true);
            }
        }
    }

    [SuperTriggerProperty(renderHeightPropertyName, renderHeightPropertyDesc)]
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

    [SuperTriggerProperty(renderAAPropertyName, renderAAPropertyDesc)]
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

    /// <summary>
    /// Actual pixel size of the camera's target texture. OnRelease uses it to turn a UV into a
    /// pixel position, so a target texture must exist.
    /// </summary>
    [SuperTriggerProperty(renderSizePropertyName, renderSizePropertyDesc)]
    private Vector2 renderSize
    {
        get { return new Vector2(camera3D.targetTexture.width, camera3D.targetTexture.height); }
    }

    [SuperTriggerProperty(backgroundColorPropertyName, backgroundColorPropertyDesc)]
    public Color backgroundColor
    {
        get { return camera3D.backgroundColor; }
        set { camera3D.backgroundColor = value; }
    }

    /// <summary>
    /// Both accessors need a ForceAlphaChannel component on camera3D.
    /// </summary>
    [SuperTriggerProperty(forceOpaqueRenderingPropertyName, forceOpaqueRenderingPropertyDesc)]
    public bool forceOpaqueRendering
    {
        get { return camera3D.GetComponent<ForceAlphaChannel>().enabled; }
        set { camera3D.GetComponent<ForceAlphaChannel>().enabled = value; }
    }

    [SuperTriggerProperty(lightingTypePropertyName, lightingTypePropertyDesc)]
    public LightingType lightingType
    {
        get { return _lightingType; }
        set
        {
            if (value != _lightingType)
            {
                _lightingType = value;
                UpdateLight();
            }
        }
    }

    /// <summary>
    /// Lazily creates an empty list, so this getter never returns null. There is no setter: callers
    /// change the list in place, and the cached action and event tables only see those changes
    /// after RenewActionList or SetObject.
    /// </summary>
    [SuperTriggerProperty(snapshotsListPropertyName, snapshotsListPropertyDesc)]
    public List<Snapshot> snapshotsList
    {
        get
        {
            if (_snapshotsList == null)
                _snapshotsList = new List<Snapshot>();

            return _snapshotsList;
        }
    }

    /// <summary>
    /// Duration that GoToSnapshot uses for all three of its tweens.
    /// </summary>
    [SuperTriggerProperty(itweenTimePropertyName, itweenTimePropertyDesc)]
    public float itweenTime
    {
        get { return _itweenTime; }
        set { _itweenTime = value; }
    }

    [SuperTriggerProperty(itweenEaseTypePropertyName, itweenEaseTypePropertyDesc)]
    public iTween.EaseType itweenEaseType
    {
        get { return _itweenEaseType; }
        set { _itweenEaseType = value; }
    }

    /**
     * ACTIONS
     */
    [SuperTriggerAction(playAutoRotationActionName, playAutoRotationActionDesc)]
    public void PlayAutoRotation()
    {
        // Only sets the state. Update does the rotating, and nothing moves if autoRotate is zero
        // and the gyroscope is off.
        state = State.PLAY;
    }

    [SuperTriggerAction(stopAutoRotationActionName, stopAutoRotationActionDesc)]
    public void StopAutoRotation()
    {
        state = State.STOP;
    }

    [SuperTriggerAction(enableRotationActionName, enableRotationActionDesc)]
    public void EnableRotation()
    {
        // Restores the direction saved by DisableRotation, or by Start if DisableRotation was
        // never called. Calling DisableRotation twice in a row saves NO, so a later EnableRotation
        // restores NO.
        manualRotation = previousRotation;
    }

    [SuperTriggerAction(disableRotationActionName, disableRotationActionDesc)]
    public void DisableRotation()
    {
        previousRotation = manualRotation;
        manualRotation = Direction.NO;
    }

    [SuperTriggerAction(enablePanActionName, enablePanActionDesc)]
    public void EnablePan()
    {
        // Same save-and-restore pairing as rotation: two DisablePan calls in a row leave NO to be
        // restored.
        manualPan = previousPan;
    }

    [SuperTriggerAction(disablePanActionName, disablePanActionDesc)]
    public void DisablePan()
    {
        previousPan = manualPan;
        manualPan = Direction.NO;
    }

    [SuperTriggerAction(resetViewActionName, resetViewActionDesc)]
    public void ResetView()
    {
        // Restores the transforms and FOV captured in Start, then resumes PLAY.
        container3D.transform.localPosition = startContainerPosition;
        container3D.transform.localEulerAngles = startContainerRotation;
        container3D.transform.localScale = startContainerScale;

        camera3D.transform.localPosition = startCameraPosition;
        camera3D.transform.localEulerAngles = startCameraRotation;
        camera3D.transform.localScale = startCameraScale;
        camera3D.fieldOfView = startCameraFOV;

        state = State.PLAY;
    }

    [SuperTriggerAction(showMeshActionName, showMeshActionDesc, showMeshActionParam0)]
    public void ShowMesh(int i)
    {
        // Indices at or above the renderer count are ignored. threeDObjectRenderers must have been
        // filled by UpdateMeshes before this runs.
        if (i >= threeDObjectRenderers.Length)
            return;

        threeDObjectRenderers[i].enabled = true;
        // Raises the localized "Shown Mesh #(i+1)" event, so index 0 raises "#1".
        RaiseEvent(GetShowEventName(i));
    }

    [SuperTriggerAction(hideMeshActionName, hideMeshActionDesc, hideMeshActionParam0)]
    public void HideMesh(int i)
    {
        if (i >= threeDObjectRenderers.Length)
            return;

        threeDObjectRenderers[i].enabled = false;
        RaiseEvent(GetHideEventName(i));
    }

    [SuperTriggerAction(goToSnapshotActionName, goToSnapshotActionDesc, goToSnapshotActionParam0)]
    public void GoToSnapshot(int i)
    {
        // Indices past the end of the snapshot list are ignored.
        if (i >= snapshotsList.Count)
            return;

        Snapshot s = snapshotsList[i];
        // Auto-rotation stops so that Update does not fight the rotation tween. Nothing here sets
        // PLAY again afterwards.
        state = State.STOP;

        Hashtable rHash = new Hashtable();
        rHash.Add("rotation", s.container3DRotation);
        rHash.Add("time", itweenTime);
        rHash.Add("easetype", itweenEaseType);
        rHash.Add("islocal", true);

        // Rotation and camera position are tweened in local space, at the same time and with the
        // same time and ease.
        iTween.RotateTo(container3D.gameObject, rHash);

        Hashtable ctHash = new Hashtable();
        ctHash.Add("position", s.cameraPosition);
        ctHash.Add("time", itweenTime);
        ctHash.Add("easetype", itweenEaseType);
        ctHash.Add("islocal", true);

        iTween.MoveTo(camera3D.gameObject, ctHash);

        // FOV has no transform to tween, so ValueTo interpolates a number and iTween calls
        // OnCameraFOVUpdate by its name string. Renaming that method would stop the FOV from
        // changing.
        Hashtable cfHash = new Hashtable();
        cfHash.Add("from", camera3D.fieldOfView);
        cfHash.Add("to", s.cameraFOV);
        cfHash.Add("time", itweenTime);
        cfHash.Add("easetype", itweenEaseType);
        cfHash.Add("onupdate", "OnCameraFOVUpdate");


        iTween.ValueTo(gameObject, cfHash);
        // The event is raised as soon as the tweens start, not when they finish.
        RaiseEvent(GetSnapshotEventName(i));
    }

    void OnCameraFOVUpdate(float newValue)
    {
        // Receives each interpolated FOV from the ValueTo tween that GoToSnapshot starts.
        camera3D.fieldOfView = newValue;
    }

    // alias to the 3D objects bounds
    private Bounds maxBounds
    {
        get
        {
            // A zero-size box marks the bounds as not yet computed. CalculateBounds always starts
            // from a unit box, so its result never looks uncomputed.
            if (_maxBounds.size == Vector3.zero)
                CalculateBounds();

            return _maxBounds;
        }
    }

    // alias to the container touch map in the 3D
    public TouchMapComponent touchMap
    {
        // Searches container3D's children, inactive ones included, and returns the first match or
        // null. Several members dereference the result without a null check.
        get { return container3D.GetComponentsInChildren<TouchMapComponent>(true).FirstOrDefault(); }
    }

    /**
     * GESTURES
     */    

    // current and previous state
    private State state, lastState;
    // time to show
    private float curWaitTime = 0.0f, maxWaitTime = 2.0f;
    // whether rotate or pan
    private bool shouldRotate = false;
    // whether it is a tap
    private bool isTap = false;
    // tap coordinate in texture
    private Vector2 tapTextureCoord;

    // previous rotation and pan
    private Direction previousRotation, previousPan;
    // bounds for 3D object
    private Bounds _maxBounds = new Bounds(Vector3.zero, Vector3.zero);

    // is selected flag
    private bool _isSelectedInEditor = false;

    //all the threeD obejcts inside the component so we can have their instance in the inspector
    public Renderer[] threeDObjectRenderers;

    /// <summary>
    /// Exists only when enableGyroscope was true in Start.
    /// </summary>
    private GyroscopeCompassController gyroscopeService;

    public bool isSelectedInEditor
    {
        get { return _isSelectedInEditor; }

        set
        {
            _isSelectedInEditor = value;

            // Refreshing the light lets directionalLight show in edit mode while the component is
            // selected.
            UpdateLight();
        }
    }

    // setup container transform for manual control
    private Vector3
        startContainerPosition, startContainerRotation, startContainerScale,
        startCameraPosition, startCameraRotation, startCameraScale;
    private float startCameraFOV;

    [HideInInspector]
    public Vector2 modelScrollPos = Vector2.zero;

    protected override void Awake()
    {
        // Set before base.Awake so that they are already in place when the base class runs its
        // Awake.
        touchableSelf = true;
        touchableWhenInvisible = false;
        base.Awake();
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

        // save w/e we can
        startContainerPosition = container3D.transform.localPosition;
        startContainerRotation = container3D.transform.localEulerAngles;
        startContainerScale = container3D.transform.localScale;
        startCameraPosition = camera3D.transform.localPosition;
        startCameraRotation = camera3D.transform.localEulerAngles;
        startCameraScale = camera3D.transform.localScale;
        startCameraFOV = camera3D.fieldOfView;

        // previous roation and pan are set to set current
        previousRotation = manualRotation;
        previousPan = manualPan;

        // start from stop
        state = State.STOP;
        lastState = State.STOP;

        // The gyroscope controller drives container3D's own transform. Its compass setting comes
        // from tryToUseCompassCorrection.
        if (enableGyroscope)
        {
            gyroscopeService = container3D.gameObject.AddComponent<GyroscopeCompassController>();
            gyroscopeService.useOwnTransform = true;
            gyroscopeService.tryToUseGyroscope = true;
            gyroscopeService.useCompassCorrection = tryToUseCompassCorrection;
            gyroscopeService.allowGyroscopeWithoutCompass = true;
            gyroscopeService.tryToUseAccelerometer = true;

            // Horizontal-only manual rotation locks the gyroscope to the horizontal axis, and
            // vertical-only locks it to the vertical axis. BOTH or NO leave the controller's own
            // default.
            if ((manualRotation & Direction.HORIZONTAL) != 0 && ((manualRotation & Direction.VERTICAL) == 0))
            {
                gyroscopeService.axisLock = GyroscopeServiceAxisLock.HORIZONTAL;
            }
            else if ((manualRotation & Direction.HORIZONTAL) == 0 && ((manualRotation & Direction.VERTICAL) != 0))
            {
                gyroscopeService.axisLock = GyroscopeServiceAxisLock.VERTICAL;
            }

            // Initialize runs after every setting above has been assigned.
            gyroscopeService.Initialize();
        }
        
        // All gestures are added to this GameObject, so they fire for touches on the component as
        // a whole.
        PanGesture panGesture = gameObject.AddComponent<PanGesture>();
        panGesture.StateChanged += OnPan;

        ScaleGesture scaleGesture = gameObject.AddComponent<ScaleGesture>();
        scaleGesture.StateChanged += OnScale;

        RotateGesture rotateGesture = gameObject.AddComponent<RotateGesture>();
        rotateGesture.StateChanged += OnRotate;

        PressGesture pressGesture = gameObject.AddComponent<PressGesture>();
        pressGesture.StateChanged += OnPress;

        ReleaseGesture releaseGesture = gameObject.AddComponent<ReleaseGesture>();
        releaseGesture.StateChanged += OnRelease;

        // Lets a pan be recognized together with the other gestures instead of excluding them.
        panGesture.WillRecognizeWith = new Gesture[] { scaleGesture, rotateGesture, pressGesture, releaseGesture };

        // Start ends in PLAY, so auto-rotation or the gyroscope begins right away.
        PlayAutoRotation();
    }

    // Update is called once per frame
    void Update()
    {
        // Creates the render texture and the crop whenever the camera has no target texture.
        if (camera3D.targetTexture == null)
        {
            UpdateCameraRender(false);
            UpdateWindow();
        }

        // With no auto-rotation and no gyroscope, the state machine is not advanced at all, so a
        // WAIT never counts down back to PLAY.
        if (autoRotate == Vector3.zero && !enableGyroscope)
            return;

        switch (state)
        {
            case State.PLAY:
                if (enableGyroscope)
                {
                    // The gyroscope is handed control only on the transition into PLAY. The flag
                    // is left alone on the frames after that.
                    if (lastState != state)
                    {
                        lastState = state;
                        gyroscopeService.updateTransform = true;
                    }
                }
                else
                {
                    // A fixed rotation per frame, so the speed follows the frame rate: 0.5 degrees
                    // at 60 fps is 30 degrees per second.
                    container3D.transform.Rotate(autoRotate, Space.World);
                }

                // In the editor the bounds are recomputed on every playing frame, so the gizmos
                // and the frustum test follow the moving model.
                if (Application.isEditor)
                    CalculateBounds();
                break;
            case State.WAIT:
                if (enableGyroscope && lastState != state)
                {
                    lastState = state;
                    gyroscopeService.updateTransform = false;
                }
                // For example, at 60 fps about 120 frames pass before curWaitTime reaches 2 and
                // PLAY resumes with the counter reset.
                curWaitTime += Time.deltaTime;
                if (curWaitTime >= maxWaitTime)
                {
                    state = State.PLAY;
                    curWaitTime = 0;
                }
                break;
            case State.STOP:
                if (enableGyroscope && lastState != state)
                {
                    lastState = state;
                    gyroscopeService.updateTransform = false;
                }
                break;
        }
    }

    #region Gestures
    private void OnPress(object sender, GestureStateChangeEventArgs args)
    {
        // A touch starts out as a possible tap. Its hit on the image is mapped through imageView's
        // tiling and offset into render-texture UV: a hit at u 0.2 with tiling x 0.5 and offset x
        // 0.25 gives 0.2*0.5+0.25 = 0.35.
        if (args.State == Gesture.GestureState.Began)
        {
            isTap = true;
            tapTextureCoord = -Vector2.one;

            Gesture gesture = (Gesture)sender;
            RaycastHit hit;

            if (gesture.GetTargetHitResult(out hit))
            {
                tapTextureCoord = Vector2.Scale(hit.textureCoord, imageView.tiling) + imageView.offset;
            }
        }
    }

    private void OnRelease(object sender, GestureStateChangeEventArgs args)
    {
        // Only a release that is still a tap, with a valid UV from OnPress, goes on to raycast
        // into the 3D scene.
        if (args.State == Gesture.GestureState.Recognized && isTap)
        {
            // if we didn't find a valid point, return
            if (tapTextureCoord == -Vector2.one)
                return;

            RaycastHit hit;
            // The mask holds only the real layer mapped from fake layer 0, the layer ChangeLayer
            // assigns to the touch map.
            LayerMask mask = 1 << LayerManager.FromFakeToReal(0);

            // UV times texture size gives a pixel position in the camera's target: with 512x512
            // and UV (0.35,0.5) the ray goes through pixel (179.2,256).
            Ray ray = camera3D.ScreenPointToRay(Vector2.Scale(renderSize, tapTextureCoord));
            if (Physics.Raycast(ray, out hit, float.MaxValue, mask.value))
            {
                // trigger click event
                ThreeDViewObjectManager objManager = gameObject.GetComponentInChildren<ThreeDViewObjectManager>();
                if (objManager != null)
                {
                    objManager.OnTapCollider(hit.collider.name);
                }

                // try to check if was on the touchmap
                TouchMapComponent touchMap = hit.transform.parent.GetComponent<TouchMapComponent>();
                if (touchMap != null)
                {
                    touchMap.IsTouchInMap(hit, true);
                }
            }
        }
    }

    private void OnPan(object sender, GestureStateChangeEventArgs args)
    {
        switch (args.State)
        {
            case Gesture.GestureState.Began:
                // A pan rotates when the model's bounds fit inside the view, or when panning is
                // disabled. Otherwise it moves the camera.
                shouldRotate = IsObjectInsideFrustum() || manualPan == Direction.NO;
                // Auto-rotation stops only if the chosen mode is actually enabled, so a drag with
                // that mode set to NO leaves the view moving.
                if ((shouldRotate && manualRotation != Direction.NO) || (!shouldRotate && manualPan != Direction.NO))
                    state = State.STOP;

                isTap = false;
                break;
            case Gesture.GestureState.Changed:
                PanGesture gesture = (PanGesture)sender;

                if (gesture.LocalDeltaPosition != Vector3.zero)
                {
                    Vector3 change = Vector3.zero;

                    if (shouldRotate)
                    {
                        // A horizontal drag turns about y, with the sign inverted, and a vertical
                        // drag turns about x. A 20-unit drag at speed 1 turns 20*0.1 = 2 degrees.
                        if ((manualRotation & Direction.HORIZONTAL) != 0)
                            change.y = -gesture.LocalDeltaPosition.x;

                        if ((manualRotation & Direction.VERTICAL) != 0)
                            change.x = gesture.LocalDeltaPosition.y;

                        if (RotateLocal)
                        {
                            container3D.transform.Rotate(change * 0.1f * speed, Space.Self);
                        }
                        else
                        {
                            container3D.transform.Rotate(change * 0.1f * speed, Space.World);
                        }
                    }
                    else
                    {
                        // Both pan axes are negated, so the camera moves against the finger and
                        // the content appears to follow it.
                        if ((manualPan & Direction.HORIZONTAL) != 0)
                            change.x = -gesture.LocalDeltaPosition.x;
                        if ((manualPan & Direction.VERTICAL) != 0)
                            change.y = -gesture.LocalDeltaPosition.y;

                        camera3D.transform.Translate(change * 0.1f * speed, Space.World);
                    }
                }
                break;
            case Gesture.GestureState.Ended:
                // Uses the same test as Began, so only a pan that stopped auto-rotation moves on
                // to WAIT and later resumes it.
                if ((shouldRotate && manualRotation != Direction.NO) || (!shouldRotate && manualPan != Direction.NO))
                    state = State.WAIT;

                break;
        }
    }

    private void OnScale(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Changed)
        {
            isTap = false;
            ScaleGesture gesture = (ScaleGesture)sender;

            // Dividing the FOV by the scale step zooms in on a spread: FOV 60 with a step of 1.2
            // becomes 50.
            if (Mathf.Abs(gesture.LocalDeltaScale - 1) > 0)
            {
                float fov = camera3D.fieldOfView / gesture.LocalDeltaScale;

                // An out-of-range result is dropped, not clamped: FOV 2 with minimum 1 and a step
                // of 3 would give 0.67, so the FOV stays at 2.
                if (fov >= scaleMin && fov <= scaleMax)
                {
                    camera3D.fieldOfView = fov;
                }
            }
        }
    }

    private void OnRotate(object sender, GestureStateChangeEventArgs args)
    {
        if (!rotateZ)
            return;

        if (args.State == Gesture.GestureState.Changed)
        {
            isTap = false;
            RotateGesture gesture = (RotateGesture)sender;

            // Steps of 0.01 degrees or less are ignored. Larger ones spin the container about
            // world Z.
            if (Mathf.Abs(gesture.LocalDeltaRotation) > 0.01f)
            {
                container3D.transform.Rotate(new Vector3(0.0f, 0.0f, gesture.LocalDeltaRotation), Space.World);
            }
        }
    }
    #endregion

    public void SetObject(GameObject newObject)
    {
        // The previous model is destroyed at once with DestroyImmediate, so the swap also works
        // outside play mode.
        if (threeDObject != null)
            DestroyImmediate(threeDObject);

        threeDObject = newObject;
        threeDObject.transform.parent = container3D.transform;
        // The new model is parented to the container and centred at its origin, where the rotation
        // pivots.
        threeDObject.transform.localPosition = Vector3.zero;

        // change layer to cuelist
        ChangeLayersRecursively(threeDObject.transform);

        // Clearing the caches makes actionsList and eventsList rebuild with the new mesh count on
        // their next access.
        this._actionsList = null;
        this._eventsList = null;

        // recalculate the bounds
        CalculateBounds();

        // create the touchmap
        UpdateTouchMap();
        // create the meshes list and the
        UpdateMeshes();
        // update the light
        UpdateLight();
    }

    // update the window
    private void UpdateWindow()
    {
        // The crop below divides by the target texture's size, so a texture is created first if
        // there is none.
        if (camera3D.targetTexture == null)
        {
            UpdateCameraRender(false);
        }

        // calculate size
        imageView.currentSize = windowSize;

        // calculate tiling and offset
        Vector2 tiling = Vector2.one,
                offset = Vector2.zero;


        // Compares window aspect with texture aspect and crops the texture along the axis that is
        // too long. A 400x800 window (0.5) on a 512x512 texture (1) gives tiling.x 0.5 and
        // offset.x 0.25, showing the middle half.
        float ratioW = imageView.currentSize.x / imageView.currentSize.y,
              ratioS = camera3D.targetTexture.width / (float)camera3D.targetTexture.height;

        if (ratioW <= ratioS)
        {
            tiling.x = ratioW / ratioS;
            offset.x = (1 - tiling.x) / 2;
        }
        else
        {
            // The wider-window case works with inverted ratios: an 800x400 window gives 0.5 over
            // 1, so tiling.y is 0.5 and offset.y is 0.25.
            ratioW = imageView.currentSize.y / imageView.currentSize.x;
            ratioS = camera3D.targetTexture.height / (float)camera3D.targetTexture.width;
            tiling.y = ratioW / ratioS;
            offset.y = (1 - tiling.y) / 2;
        }

        imageView.tiling = tiling;
        imageView.offset = offset;
    }

    private void UpdateCameraRender(bool checkDelete)
    {
        // clear old texture
        if (checkDelete && camera3D.targetTexture != null)
        {
            DestroyImmediate(camera3D.targetTexture);
        }

        // create a new render texture with the correct parameters
        RenderTexture rTexture = new RenderTexture(512, 512, 24);
        // The texture is constructed at 512 and then resized from the enums, e.g. a256 wide
        // (ordinal 4) gives 2^8 = 256 pixels.
        rTexture.width = (int)Mathf.Pow(2, (int)renderWidth + 4);
        rTexture.height = (int)Mathf.Pow(2, (int)renderHeight + 4);
        rTexture.antiAliasing = (int)Mathf.Pow(2, (int)renderAA);
        rTexture.filterMode = FilterMode.Bilinear;
        rTexture.wrapMode = TextureWrapMode.Clamp;
        rTexture.name = "MemoryRenderTexture";

        // assign it to the render target of the camera, the color texture to be displayed as image and create it
        camera3D.targetTexture = rTexture;
        imageView.texture = rTexture;
        rTexture.Create();

        // Invalidate cached sprite to be update
        imageView.Reset();

        // reset camera rendering
        camera3D.enabled = false;
        camera3D.enabled = true;
    }

    private void SetTouchMapIdentifiers()
    {
        // Produces "<identifier or localized component name> [<localized touch map name>]".
        touchMap.identifier = (!string.IsNullOrEmpty(identifier) ? identifier : TextManager.GetText(name)) + " [" + TextManager.GetText(touchMap.name) + "]";
    }

    private void OnDrawGizmos()
    {
        // gizmo for window size
        Gizmos.color = Color.yellow;
        // The yellow wire box shows the window size around the component's position.
        Gizmos.DrawWireCube(transform.position, windowSize);

        // gizmo for camera position and object position
        Gizmos.color = Color.white;
        Gizmos.DrawSphere(container3D.transform.position, 10);

        if (!Application.isPlaying)
        {
            Gizmos.DrawSphere(transform.position, 10);
        }

        // draw axis
        DrawGizmoAxis(Vector3.forward, Color.blue, Mathf.FloorToInt(windowSize.x / 2 / 50));
        DrawGizmoAxis(Vector3.right, Color.red, Mathf.FloorToInt(windowSize.x / 2 / 50));
        DrawGizmoAxis(Vector3.up, Color.green, Mathf.FloorToInt(windowSize.y / 2 / 50));

        DrawGizmoAxis(Vector3.back, Color.white, Mathf.FloorToInt(windowSize.x / 2 / 50));
        DrawGizmoAxis(Vector3.left, Color.white, Mathf.FloorToInt(windowSize.x / 2 / 50));
        DrawGizmoAxis(Vector3.down, Color.white, Mathf.FloorToInt(windowSize.y / 2 / 50));
    }

    // cunstum continuous draw axis, fun
    private void DrawGizmoAxis(Vector3 dir, Color color, int qtt)
    {
        for (int i = 0; i < qtt; ++i)
        {
            // Alpha fades along the axis: with 5 dots it runs 1, 0.8, 0.6, 0.4, 0.2. A count of 0
            // draws nothing.
            color.a = 1 - (1 / (float)qtt) * i;
            Gizmos.color = color;
            Gizmos.DrawSphere(container3D.transform.position + (dir * 50 * (i + 1)), 10);

            if (!Application.isPlaying)
            {
                Gizmos.DrawSphere(transform.position + (dir * 50 * (i + 1)), 10);
            }
        }
    }

    private bool IsObjectInsideFrustum()
    {
        // With no model this returns false, so OnPan pans the camera unless panning is disabled.
        if (threeDObject == null)
            return false;

        CalculateBounds();

        // Only two corners are projected: the bounds minimum, and the corner at max x, max y, min
        // z. The test passes when both land inside the 0..1 viewport square.
        Vector2 upPos = camera3D.WorldToViewportPoint(maxBounds.min);
        Vector3 newMax = maxBounds.max;
        Vector3 downPos = new Vector3(newMax.x, maxBounds.max.y, maxBounds.min.z);
        downPos = camera3D.WorldToViewportPoint(downPos);

        return (upPos.x >= 0 && upPos.x <= 1 && upPos.y >= 0 && upPos.y <= 1 && downPos.x >= 0 && downPos.x <= 1 && downPos.y >= 0 && downPos.y <= 1);
    }

    private void CalculateBounds()
    {
        if (threeDObject == null)
            return;

        // Starts from a unit box at the model's position and grows it to enclose the min and max
        // corners of every MeshRenderer, including inactive ones.
        _maxBounds = new Bounds(threeDObject.transform.position, Vector3.one);
        MeshRenderer[] rdrs = threeDObject.GetComponentsInChildren<MeshRenderer>(true);

        foreach (MeshRenderer r in rdrs)
        {
            if (!_maxBounds.Contains(r.bounds.min)) { _maxBounds.Encapsulate(r.bounds.min); }
            if (!_maxBounds.Contains(r.bounds.max)) { _maxBounds.Encapsulate(r.bounds.max); }
        }
    }

    // updates the touch map in the in the 3d view
    private void UpdateTouchMap()
    {
        if (threeDObject == null || touchMap == null)
            return;

        // fix with parent's transform
        touchMap.transform.localPosition = threeDObject.transform.localPosition;
        touchMap.transform.localEulerAngles = threeDObject.transform.localEulerAngles;
        touchMap.transform.localScale = threeDObject.transform.localScale;

        // assign the mesh from the 3D object inside side
        MeshFilter mf = threeDObject.GetComponentInChildren<MeshFilter>();
        if (mf == null || mf.sharedMesh == null)
            return;

        touchMap.mainImage.GetComponent<MeshFilter>().mesh = mf.sharedMesh;
        touchMap.mainImage.GetComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
    }
    
    // lighting settings
    private void UpdateLight()
    {
        // The light is on only for DYNAMIC_LIGHT, and then only in play mode or while the
        // component is selected in the editor.
        directionalLight.enabled = lightingType == LightingType.DYNAMIC_LIGHT && (Application.isPlaying || isSelectedInEditor);
        if (threeDObject == null)
            return;

        // Each renderer gets a ThreeDViewMaterialVault the first time through, with a back
        // reference to this component, and every vault is then refreshed.
        foreach (Renderer r in threeDObjectRenderers)
        {
            ThreeDViewMaterialVault vault = r.gameObject.GetComponent<ThreeDViewMaterialVault>();

            if (vault == null)
            {
                vault = r.gameObject.AddComponent<ThreeDViewMaterialVault>();
                vault.view3D = this;
            }

            vault.Refresh();
        }
    }

    private void UpdateMeshes()
    {
        if (threeDObject == null)
            return;

        threeDObjectRenderers = new Renderer[0];
        // Renderers of every kind are collected, including inactive ones. Their order fixes the
        // mesh indices.
        threeDObjectRenderers = threeDObject.GetComponentsInChildren<Renderer>(true);
    }

    /// <summary>
    /// Each name helper localizes its base name and appends the 1-based index, e.g. index 0 becomes
    /// " #1".
    /// </summary>
    private string GetShowActionName(int i)
    {
        return TextManager.GetText(acShowMesh) + " #" + (i + 1);
    }

    private string GetHideActionName(int i)
    {
        return TextManager.GetText(acHideMesh) + " #" + (i + 1);
    }

    private string GetSnapshotActionName(int i)
    {
        return TextManager.GetText(acGoToSnapshot) + " #" + (i + 1);
    }

    /// <summary>
    /// These event names must match the keys added in eventsList, because RaiseEvent is called with
    /// exactly these strings.
    /// </summary>
    private string GetShowEventName(int i)
    {
        return TextManager.GetText(evMeshShown) + " #" + (i + 1);
    }

    private string GetHideEventName(int i)
    {
        return TextManager.GetText(evMeshHidden) + " #" + (i + 1);
    }

    private string GetSnapshotEventName(int i)
    {
        return TextManager.GetText(evGoneToSnapshot) + " #" + (i + 1);
    }

    public void RenewActionList()
    {
        // Drops both cached tables so that they are rebuilt on their next access, e.g. after the
        // snapshot list has changed.
        _actionsList = null;
        _eventsList = null;
    }

    public override void Reset()
    {
        base.Reset();

        // Rebuilds the render texture, the crop, the mesh list, the lighting and the layer, in
        // that order.
        UpdateCameraRender(true);
        UpdateWindow();

        UpdateMeshes();
        UpdateLight();
        ChangeLayer(LayerManager.FromFakeToReal(0));

        if (threeDObject != null)
        {
            // Every Light inside the model is turned off, so the model is lit only by
            // directionalLight.
            Light[] otherLights = threeDObject.GetComponentsInChildren<Light>(true);
            foreach (Light l in otherLights)
            {
                l.enabled = false;
            }
        }
    }

    public override string name
    {
        get
        {
            // A fixed name that identifier and SetTouchMapIdentifiers localize as their fallback.
            return "3D View";
        }
    }

    public override void OnInstantiate()
    {
        base.OnInstantiate();
        
        // Sets the layer and the render target, then applies touch map flags that OnInstantiate
        // requires to find a touch map.
        ChangeLayer(LayerManager.FromFakeToReal(0));
        UpdateCameraRender(false);
        imageView.Reset();
        touchMap.isRestrict = true;
        touchMap.forceOne = true;
    }

    public override Texture GetMainTexture()
    {
        // The texture shown is the camera's render texture.
        return this.imageView.texture;
    }

    public override BoxCollider GetMainCollider()
    {
        // There is no box collider. Touch goes through imageView's collider and the gestures
        // instead.
        return null;
    }

    public override void UpdateCollider()
    {
    }

    public override Vector2 GetMainSize()
    {
        // The window size is scaled per axis: 512x512 with a scale of (0.5,2) gives 256x1024.
        return Vector2.Scale(windowSize, this.scale);
    }

    public override void OnRevert()
    {
        imageView.Reset();
    }

    #region Cluster
    public override void OnCluster()
    {
        
    }

    public override GameObject[] GetChildren()
    {
        // The loaded model is the only child reported, and an empty array is returned when there
        // is none.
        return threeDObject != null ? new GameObject[] { threeDObject } : new GameObject[0];
    }
    #endregion

    // hide colliders is called inside hide mesh on base component
    protected override void HideColliders_Child()
    {
        // imageView's collider follows the visibility in the hierarchy.
        imageView.GetComponent<Collider>().enabled = visibleInHierarchy;
    }

    protected override void HideMeshes()
    {
        imageView.GetComponent<Collider>().enabled = visibleInHierarchy;
        imageView.GetComponent<Renderer>().enabled = visibleInHierarchy;
        // The camera is left enabled whatever the visibility. The touch map is active only when
        // visible and useTouchMap is set, and the whole container is hidden together with the
        // component.
        camera3D.enabled = true;
        touchMap.gameObject.SetActive(visibleInHierarchy && useTouchMap);
        container3D.SetActive(visibleInHierarchy);
    }

    // override events and actions
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once and cached until cleared. The base actions are copied first, and
            // Dictionary.Add throws if any later name repeats an existing key.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(playAutoRotationActionName, PlayAutoRotation);
                _actionsList.Add(stopAutoRotationActionName, StopAutoRotation);
                _actionsList.Add(enableRotationActionName, EnableRotation);
                _actionsList.Add(disableRotationActionName, DisableRotation);
                _actionsList.Add(enablePanActionName, EnablePan);
                _actionsList.Add(disablePanActionName, DisablePan);
                _actionsList.Add(resetViewActionName, ResetView);

                if (threeDObjectRenderers != null)
                {
                    _actionsList.Add("<space1>", () => { Debug.Log("space"); });
                    for (int i = 0; i < threeDObjectRenderers.Length; i++)
                    {
                        // A new local on each pass gives each lambda its own index, not the loop
                        // variable's final value.
                        int index = int.Parse(i.ToString());

                        _actionsList.Add(GetHideActionName(index), () => HideMesh(index));

                        _actionsList.Add(GetShowActionName(index), () => ShowMesh(index));
                    }
                }

                if (snapshotsList != null)
                {
                    _actionsList.Add("<space2>", () => { Debug.Log("space"); });
                    for (int i = 0; i < snapshotsList.Count; i++)
                    {
                        int index = int.Parse(i.ToString());

                        _actionsList.Add(GetSnapshotActionName(index), () => GoToSnapshot(index));
                    }
                }

                // Only the first ThreeDViewObjectManager's actions are added. Its names and
                // functions are paired by position.
                ThreeDViewObjectManager[] extraManagers = gameObject.GetComponentsInChildren<ThreeDViewObjectManager>(true);
                if (extraManagers != null && extraManagers.Length > 0)
                {
                    _actionsList.Add("<space3>", () => { Debug.Log("space"); });
                    ThreeDViewObjectManager firstManager = extraManagers[0];
                    string[] extraACNames;
                    ThreeDViewObjectManagerAction[] extraACFuncs;
                    firstManager.GetActions(out extraACNames, out extraACFuncs);

                    if (extraACNames != null && extraACFuncs != null)
                    {
                        for (int i = 0; i < extraACNames.Length; i++)
                        {
                            // Each manager function is wrapped in an Action so that it fits the
                            // table's value type.
                            _actionsList.Add(extraACNames[i], new Action(extraACFuncs[i].Invoke));
                        }
                    }
                }
            }

            return _actionsList;
        }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Built once and cached. The values are null, because events are listed by name here
            // and raised by name through RaiseEvent.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

                // Hide comes before show for each mesh, matching the order in actionsList.
                if (threeDObjectRenderers != null)
                {
                    _eventsList.Add("<space1>", null);
                    for (int i = 0; i < threeDObjectRenderers.Length; i++)
                    {
                        int index = int.Parse(i.ToString());
                        _eventsList.Add(GetHideEventName(index), null);
                        _eventsList.Add(GetShowEventName(index), null);
                    }
                }

                if (snapshotsList != null)
                {
                    _eventsList.Add("<space2>", null);
                    for (int i = 0; i < snapshotsList.Count; i++)
                    {
                        int index = int.Parse(i.ToString());
                        _eventsList.Add(GetSnapshotEventName(index), null);
                    }
                }

                // Event names from the first ThreeDViewObjectManager are appended after the
                // snapshot events.
                ThreeDViewObjectManager[] extraManagers = gameObject.GetComponentsInChildren<ThreeDViewObjectManager>(true);
                if (extraManagers != null && extraManagers.Length > 0)
                {
                    eventsList.Add("<space3>", null);
                    ThreeDViewObjectManager firstManager = extraManagers[0];
                    string[] extaEventNames;
                    firstManager.GetEvents(out extaEventNames);

                    if (extaEventNames != null)
                    {
                        for (int i = 0; i < extaEventNames.Length; i++)
                        {
                            _eventsList.Add(extaEventNames[i], null);
                        }
                    }
                }
            }

            return _eventsList;
        }
    }
}

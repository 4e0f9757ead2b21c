/*
 * Shows an augmented reality view that lays virtual objects for GPS checkpoints over the device
 * camera image. On Start, when the device has a gyroscope and location service (or in the editor),
 * it sets up the cardboard camera and hands it to the camera service and virtual object manager.
 * It then registers one virtual object for each checkpoint of the selected group. Each Update
 * turns the camera parent's yaw smoothly toward a heading estimated from a rolling window of
 * compass samples, and compares each checkpoint's distance with its class's visible range to raise
 * activation and deactivation events. Camera start and stop notifications show or hide the UI
 * panel and, on the first start, send the virtual camera into a render texture drawn over the
 * camera image.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TouchScript.Gestures;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Component used to create a augmented reality projection experience.
/// </summary>
public class ARLocationsComponent : BaseComponent
{
    private const string windowSizePropertyName = "Window Size";
    private const string windowSizePropertyDesc = "Vector containing the size of the component";

    private const string useCameraImageOverflowPropertyName = "use Camera Image Overflow";
    private const string useCameraImageOverflowPropertyDesc = "Boolean indicating if the camera's image will completely fill the define area.";

    private const string compassNorthDifferencePropertyName = "Compass North Difference";
    private const string compassNorthDifferencePropertyDesc = "North Angle difference measured by the location service.";

    private const string lastActiveCheckpointClassIdentifierPropertyName = "Last Active Checkpoint Class Identifier";
    private const string lastActiveCheckpointClassIdentifierPropertyDesc = "Contains the identifier of the last checkpoints actived.";

    private const string lastActiveCheckpointIdentifierPropertyName = "Last Active Checkpoint Identifier";
    private const string lastActiveCheckpointIdentifierPropertyDesc = "Contains the class identifier of the last checkpoints actived.";

    private const string lastDeactiveCheckpointClassIdentifierPropertyName = "Last Deactive Checkpoint Class Identifier";
    private const string lastDeactiveCheckpointClassIdentifierPropertyDesc = "Contains the identifier of the last checkpoints deactived.";

    private const string lastDeactiveCheckpointIdentifierPropertyName = "Last Deactive Checkpoint Identifier";
    private const string lastDeactiveCheckpointIdentifierPropertyDesc = "Contains the class identifier of the last checkpoints deactived.";


    private const string checkpointActivatedEventName = "Checkpoint Activated";
    private const string checkpointActivatedEventDesc = "Event triggered every time a checkpoint enters it's active area.";

    private const string checkpointDeactivatedEventName = "Checkpoint Deactivated";
    private const string checkpointDeactivatedEventDesc = "Event triggered every time a checkpoint exits it's active area.";

    private const string compassAngleChangedEventName = "Compass Angle Changed";
    private const string compassAngleChangedEventDesc = "Event triggered every time the compass angle changes.";

    private const string GPSLostEventName = "GPS Signal Lost";
    private const string GPSLostEventDesc = "Description for the <b>GPS Signal Lost</b> event.";

    private const string GPSReturnedEventName = "GPS Signal Returned";
    private const string GPSReturnedEventDesc = "Description for the <b>GPS Signal Returned</b> event.";

    private const string sensorsNotFoundEventName = "Sensors Not Found";
    private const string sensorsNotFoundEventDesc = "Description for the <b>Sensors Not Found</b> event.";

    /// <summary>
    /// These strings are both the keys added to eventsList and the names passed to RaiseEvent by
    /// the message animation callbacks set up in Awake, so the two must stay equal.
    /// </summary>
    public static readonly string gpsSignalLost = "GPS Signal Lost";
    public static readonly string gpsSignalReturned = "GPS Signal Returned";
    public static readonly string sensorsNotFound = "Sensors Not Found";


    /// <summary>
    /// Selects which GPSCheckpointList, by listID, is shown and tracked. With the default of -1,
    /// nothing is shown unless some list has that ID.
    /// </summary>
    [HideInInspector, SerializeField]
    private int _checkpointGroupID = -1; //checkpoint group coordinates displayed by this component
    [SerializeField, HideInInspector]
    private int _lastCheckpointGroupID = -1;
    private bool initialized;

    [HideInInspector, SerializeField]
    private Vector2 _windowSize = new Vector2(512, 512);
    [SerializeField, HideInInspector]
    private bool _useCameraImageOverflow = false;
    [HideInInspector, SerializeField]
    private bool _editUIDecayment = false;
    [SerializeField, HideInInspector]
    private string _lastActiveCheckpointClassIdentifier = string.Empty;
    [SerializeField, HideInInspector]
    private string _lastActiveCheckpointIdentifier = string.Empty;
    [HideInInspector, SerializeField]
    private string _lastDeactiveCheckpointClassIdentifier = string.Empty;
    [HideInInspector, SerializeField]
    private string _lastDeactiveCheckpointIdentifier = string.Empty;

    /// <summary>
    /// Checkpoints currently inside their class's visible range. Update uses membership here to
    /// raise each activation or deactivation event only once per transition, not every frame.
    /// </summary>
    private List<GPSCheckpoint> activeCheckpointList = new List<GPSCheckpoint>();

    /// <summary>
    /// Seconds since the smoothed rotation last restarted. It drives the interpolation factor in
    /// Update and is compared with compassMaxWaitTime.
    /// </summary>
    private float timeSinceLastCompassUpdate = 0;
    public float compassMaxWaitTime = 10f;
    private float compassMaxUpdatePeriod = 20f;
    /// <summary>
    /// Time constant of the yaw smoothing in Update: after this many seconds the rotation has
    /// covered 75% of the way to the target.
    /// </summary>
    public float smoothUpdatePeriod = 0.4f;
    /// <summary>
    /// Rolling window of signed horizontal compass headings in degrees, one sample per Update. It
    /// holds at most 500 entries, and statistics start from the 31st.
    /// </summary>
    private Queue<float> compassDirectionList = new Queue<float>();

    /// <summary>
    /// Both are yaw angles in degrees. Update interpolates from lastCompassRotation to
    /// targetCompassRotation, and one of them may be shifted by 360 so the turn takes the short
    /// way.
    /// </summary>
    private float targetCompassRotation = 0f;
    private float lastCompassRotation = 0f;

    public DeviceCameraService deviceCameraService;//camera service for the camera components
    public VirtualObjectManager virtualObjectManager;//object who will manage the checkpoint objects

    public RectTransform cameraWindow;//camera window visible container
    public CanvasGroup virtualObjecsUIElementsPanel;//canvasGroup where the virtual objects UI elements will be instantiated
    public GameObject loadingImage; //Loading image gameObject when the camera is loading
    public ARMessageToggleAnimation arMessageToggleAnimation;

    public RawImage virtualCameraImage;
    public Transform cameraParentTransform;

    public GameObject cardboardManagerPrefab;

    public List<string> prefabPaths;
    public List<GameObject> prefabDependences;

    private bool gpsDisabledMessageDisplayed;

    [HideInInspector]
    public RectTransform temporaryUIElement;//object used as referential for the virtual objects UI, visible in the editor

    /// <summary>
    /// Backing delegates for the custom events below. They are kept as fields so RaiseEvent can be
    /// handed the whole invocation list directly.
    /// </summary>
    private EventHandler<EventArgs> checkpointActivatedInvoker;
    private EventHandler<EventArgs> checkpointDeactivatedInvoker;
    private EventHandler<EventArgs> compassAngleChangedInvoker;
    private EventHandler<EventArgs> GPSLostInvoker;
    private EventHandler<EventArgs> GPSReturnedInvoker;
    private EventHandler<EventArgs> sensorsNotFoundInvoker;

    [SuperTriggerEvent(compassAngleChangedEventName, compassAngleChangedEventDesc)]
    public event EventHandler<EventArgs> compassAngleChangedEvent { add { compassAngleChangedInvoker += value; } remove { compassAngleChangedInvoker -= value; } }
    [SuperTriggerEvent(checkpointActivatedEventName, checkpointActivatedEventDesc)]
    public event EventHandler<EventArgs> checkpointActivatedEvent { add { checkpointActivatedInvoker += value; } remove { checkpointActivatedInvoker -= value; } }
    [SuperTriggerEvent(checkpointDeactivatedEventName, checkpointDeactivatedEventDesc)]
    public event EventHandler<EventArgs> checkpointDeactivatedEvent { add { checkpointDeactivatedInvoker += value; } remove { checkpointDeactivatedInvoker -= value; } }
    [SuperTriggerEvent(GPSLostEventName, GPSLostEventDesc)]
    public event EventHandler<EventArgs> GPSLostEvent { add { GPSLostInvoker += value; } remove { GPSLostInvoker -= value; } }
    [SuperTriggerEvent(GPSReturnedEventName, GPSReturnedEventDesc)]
    public event EventHandler<EventArgs> GPSReturnedEvent { add { GPSReturnedInvoker += value; } remove { GPSReturnedInvoker -= value; } }
    [SuperTriggerEvent(sensorsNotFoundEventName, sensorsNotFoundEventDesc)]
    public event EventHandler<EventArgs> sensorsNotFoundEvent { add { sensorsNotFoundInvoker += value; } remove { sensorsNotFoundInvoker -= value; } }


    [SuperTriggerProperty(lastActiveCheckpointClassIdentifierPropertyName, lastActiveCheckpointClassIdentifierPropertyDesc)]
    public string lastActiveCheckpointClassIdentifier { get { return _lastActiveCheckpointClassIdentifier; } }
    [SuperTriggerProperty(lastActiveCheckpointIdentifierPropertyName, lastActiveCheckpointIdentifierPropertyDesc)]
    public string lastActiveCheckpointIdentifiers { get { return _lastActiveCheckpointIdentifier; } }
    [SuperTriggerProperty(lastDeactiveCheckpointClassIdentifierPropertyName, lastDeactiveCheckpointClassIdentifierPropertyDesc)]
    public string lastDeactiveCheckpointClassIdentifier { get { return _lastDeactiveCheckpointClassIdentifier; } }
    [SuperTriggerProperty(lastDeactiveCheckpointIdentifierPropertyName, lastDeactiveCheckpointIdentifierPropertyDesc)]
    public string lastDeactiveCheckpointIdentifiers { get { return _lastDeactiveCheckpointIdentifier; } }

    public int checkpointGroupID { get { return _checkpointGroupID; } set { _checkpointGroupID = value; } }
    public int lastCheckpointGroupID { get { return _lastCheckpointGroupID; } set { _lastCheckpointGroupID = value; } }

    [SuperTriggerProperty(windowSizePropertyName, windowSizePropertyDesc)]
    public Vector2 windowSize { get { return _windowSize; } set { _windowSize = value; UpdateWindow(); } }
    [SuperTriggerProperty(useCameraImageOverflowPropertyName, useCameraImageOverflowPropertyDesc)]
    public bool useCameraImageOverflow
    {
        get { return _useCameraImageOverflow; }
        // The value is forwarded to deviceCameraService, so that reference must be assigned before
        // this setter is used.
        set
        {
            _useCameraImageOverflow = value;
            deviceCameraService.allowOverflow = value;
        }
    }

    [SuperTriggerProperty(compassNorthDifferencePropertyName, compassNorthDifferencePropertyDesc)]
    public float compassNorthDifference { get { return initialized ? CardboardManager.cardboardCamera.transform.rotation.eulerAngles.y : 0; } }

    public bool editUIDecayment { get { return _editUIDecayment; } set { _editUIDecayment = value; } }

    /// <summary>
    /// In the editor a cardboard manager is created from the prefab when none exists, so
    /// CardboardManager.SetupCardboard in Start has an instance to work with. The sensor callback
    /// only reacts to a loss, while the GPS callback reports both loss and return. Each callback
    /// raises the named string event and the matching invoker.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (Application.isEditor && CardboardManager.instance == null)
            Instantiate(cardboardManagerPrefab);

        if (arMessageToggleAnimation != null)
        {
            arMessageToggleAnimation.gameObject.SetActive(true);
            arMessageToggleAnimation.onARSensorsStatusChanged += (bool lostService) => { if (lostService) { RaiseEvent(ARLocationsComponent.sensorsNotFound); RaiseEvent(sensorsNotFoundInvoker); } };
            arMessageToggleAnimation.onGPSStatusChanged += (bool lostService) => { if (lostService) { RaiseEvent(ARLocationsComponent.gpsSignalLost); RaiseEvent(GPSLostInvoker); } else { RaiseEvent(ARLocationsComponent.gpsSignalReturned); RaiseEvent(GPSReturnedInvoker); } };
        }

        // Removes any preview UI element left from editing, so it does not show at runtime.
        DestroyTemporaryUIElement();
    }

    /// <summary>
    /// DeviceCameraService events are static, so subscriptions made here must be removed in
    /// OnDisable. Otherwise a destroyed component would still be called.
    /// </summary>
    private void OnEnable()
    {
        DeviceCameraService.OnRunEvent += OnCameraDevicePlay;
        DeviceCameraService.OnStopEvent += OnCameraDeviceStop;
    }

    private void OnDisable()
    {
        DeviceCameraService.OnRunEvent -= OnCameraDevicePlay;
        DeviceCameraService.OnStopEvent -= OnCameraDeviceStop;
    }

    /// <summary>
    /// Finds the first checkpoint list whose listID matches checkpointGroupID and skips checkpoints
    /// whose classIdentifier has no GPSCheckpointClass. prefabPaths and prefabDependences are
    /// treated as parallel lists: the index of a class's path in prefabPaths selects the object in
    /// prefabDependences. A path that is not found, or an index past the end, gives a null prefab.
    /// </summary>
    void AddCheckpointsObjects()
    {
        if (GPSCheckpointList.GPSCheckpointLists.Any(x => x.listID == checkpointGroupID))
        {
            List<GPSCheckpoint> checkpointList = GPSCheckpointList.GPSCheckpointLists.FirstOrDefault(x => x.listID == checkpointGroupID).list;
            foreach (GPSCheckpoint checkpoint in checkpointList.Where(x => GPSCheckpointClass.GPSCheckpointClassList.Any(y => y.classIdentifier == x.classIdentifier)))
            {
                GPSCheckpointClass gPSCheckpointClassReference = GPSCheckpointClass.GPSCheckpointClassList.FirstOrDefault(x => x.classIdentifier == checkpoint.classIdentifier);
                int prefabReferenceKey = prefabPaths.IndexOf(gPSCheckpointClassReference.threeDPrefabPath);
                GameObject prefab = (prefabReferenceKey < 0 || prefabReferenceKey >= prefabDependences.Count) ? null : prefabDependences[prefabReferenceKey];

                prefabReferenceKey = prefabPaths.IndexOf(gPSCheckpointClassReference.uiPrefabPath);
                // Unity's overloaded != is used, so a missing or destroyed dependency counts as
                // null here and yields no UI prefab, not a GetComponent call on it.
                RectTransform uiPrefab = (prefabReferenceKey < 0 || prefabReferenceKey >= prefabDependences.Count || !(prefabDependences[prefabReferenceKey] != null)) ? null : prefabDependences[prefabReferenceKey].GetComponent<RectTransform>();
                virtualObjectManager.AddVirtualObject(checkpoint, prefab, uiPrefab);
            }
        }
    }


    protected override void Start()
    {
        // Creates an EventSystem with standalone and touch input modules only when the scene has
        // none, so UI input works without adding a duplicate.
        if(FindObjectOfType<EventSystem>() == null)
        {
            GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            eventSystem.AddComponent<StandaloneInputModule>();
            eventSystem.AddComponent<TouchInputModule>();
        }

        base.Start();

        // && binds tighter than ||, so the editor always passes, while a device needs both a
        // gyroscope and location support.
        if (Application.isEditor || SystemInfo.supportsGyroscope && SystemInfo.supportsLocationService)
        {
            if (CardboardManager.SetupCardboard(cameraParentTransform))
            {
                // The cardboard camera stays off until OnCameraDevicePlay gives it a render
                // texture. Its clear color has zero alpha, so empty areas of that texture stay
                // transparent over the camera image.
                CardboardManager.cardboardCamera.enabled = false;
                CardboardManager.cardboardCamera.backgroundColor = new Color(0, 1, 0, 0);

                virtualObjectManager.ID = guid + ":VOB";
                virtualObjectManager.virtualObjectsParent = this.transform;
                virtualObjectManager.cameraReference = CardboardManager.cardboardCamera;
                deviceCameraService.targetSceneCamera = CardboardManager.cardboardCamera;

                // The UI panel stays invisible and the loading image shows until
                // OnCameraDevicePlay sets alpha to 1.
                virtualObjecsUIElementsPanel.alpha = 0;
                loadingImage.SetActive(true);
                deviceCameraService.SetCameraImage();
                // Checkpoint objects are added to the manager before Initialize is called on it.
                AddCheckpointsObjects();
                virtualObjectManager.Initialize();

                GPSServiceController.SubscribeToLocation(guid + ":compass");
                Input.compass.enabled = true;
                // Set last, so Update and compassNorthDifference only run once every reference
                // above has been assigned.
                initialized = true;
            }
            else
            {
                // Both failure paths show the sensor message. This one also logs a localized text
                // first.
                UnifyDebugger.Message(TextManager.GetText("AR Component not supported by device."));
                arMessageToggleAnimation.UpdateSensorMessageSize();
                arMessageToggleAnimation.OnSensorDisable();
            }
        }
        else
        {
            arMessageToggleAnimation.UpdateSensorMessageSize();
            arMessageToggleAnimation.OnSensorDisable();
        }
    }

    void OnDestroy()
    {
        // Removing handlers that were already removed in OnDisable leaves the static delegates
        // unchanged.
        DeviceCameraService.OnRunEvent -= OnCameraDevicePlay;
        DeviceCameraService.OnStopEvent -= OnCameraDeviceStop;
    }

    void Update()
    {
        if (initialized)
        {
            // gpsDisabledMessageDisplayed makes the GPS message toggle only when the state
            // changes, not every frame.
            if (!GPSServiceController.locationEnabledByUser)
            {
                if (!gpsDisabledMessageDisplayed)
                {
                    arMessageToggleAnimation.UpdateGPSMessageSize();
                    arMessageToggleAnimation.OnGPSDisable();
                    gpsDisabledMessageDisplayed = true;
                }
            }
            else if (gpsDisabledMessageDisplayed)
            {
                arMessageToggleAnimation.UpdateGPSMessageSize();
                arMessageToggleAnimation.OnGPSEnable();
                gpsDisabledMessageDisplayed = false;
                // The service that failed while location was off is started again.
                GPSServiceController.SubscribeToLocation(guid + ":compass");
            }

            timeSinceLastCompassUpdate += Time.deltaTime;
            // The applied yaw is target + (last - target) * (s / (s + t))^2, with s =
            // smoothUpdatePeriod and t = timeSinceLastCompassUpdate. With s = 0.4: at t = 0 the
            // factor is 1 (still at last); at t = 0.4 it is 0.25, so 75% of the way; at t = 1.2 it
            // is 0.0625.
            cameraParentTransform.rotation = Quaternion.Euler(0, targetCompassRotation + (lastCompassRotation - targetCompassRotation) * Mathf.Pow((smoothUpdatePeriod / (smoothUpdatePeriod + timeSinceLastCompassUpdate)), 2), 0);
            bool compassMeasurementsSufficient = false;
            // In the editor a simulated vector from GyroscopeCompassController is used. On a
            // device the raw compass vector, with z negated, is turned into world space by the
            // cardboard camera.
            Vector3 direction = Application.isEditor ? GyroscopeCompassController.compassRawVector : CardboardManager.cardboardCamera.transform.TransformDirection(new Vector3(Input.compass.rawVector.x, Input.compass.rawVector.y, -Input.compass.rawVector.z));
            // Undoes the parent yaw set just above, so the measured heading does not include the
            // correction this loop applies.
            if (!Application.isEditor)
                direction = Quaternion.Inverse(cameraParentTransform.rotation) * direction;

            // Removes the vertical part, leaving the heading's direction in the horizontal plane.
            Vector3 projectedCompassDirection = direction - Vector3.Dot(direction, Vector3.up) * Vector3.up;
            // Cross(forward, v).y equals v.x, so the sign is positive when the heading points
            // toward +x. For example, (1, 0, 1) gives +45 and (-1, 0, 0) gives -90. The result
            // lies in -180..180.
            compassDirectionList.Enqueue(Mathf.Sign(Vector3.Dot(Vector3.Cross(Vector3.forward, projectedCompassDirection.normalized), Vector3.up)) * Vector3.Angle(Vector3.forward, projectedCompassDirection.normalized));
            if (compassDirectionList.Count > 30)
            {
                // Samples are added one per frame, so dropping one whenever the count passes 500
                // keeps the window at 500 samples.
                if (compassDirectionList.Count > 500)
                    compassDirectionList.Dequeue();

                var avg = CircularMeanAngle(compassDirectionList);
                float sumOfSquaresOfDifferences = compassDirectionList.Sum(d => Mathf.Pow(Mathf.DeltaAngle(avg, d), 2));
                // Population standard deviation of the window, despite the variable name. Values
                // near the ±180 seam are averaged on the circle and differences are wrapped, so
                // headings that point roughly backwards keep a small spread.
                float meanDeviation = Mathf.Sqrt(sumOfSquaresOfDifferences / compassDirectionList.Count());

                UnifyDebugger.Message("-----------avg : " + avg + " ------- meanDeviation : " + meanDeviation + " projectedCompassDirection : " + projectedCompassDirection);
                
                // A spread under 30 degrees counts as a stable reading, and only then is the
                // target heading updated below.
                if (meanDeviation < 30)
                {
                    compassMeasurementsSufficient = true;
                }
                else if (!Application.isEditor && avg == 0 && meanDeviation == 0)
                {
                    timeSinceLastCompassUpdate += Time.deltaTime;
                    if (timeSinceLastCompassUpdate > compassMaxWaitTime)
                    {
                        arMessageToggleAnimation.UpdateSensorMessageSize();
                        arMessageToggleAnimation.OnSensorDisable();
                    }
                }
                else
                {
                    // An unstable spread restarts the timer that drives the smoothed rotation.
                    timeSinceLastCompassUpdate = 0;
                }
            }
            if (compassMeasurementsSufficient)
            {
                // Interpolation restarts from the yaw the parent has right now, so a new target
                // does not make it jump.
                lastCompassRotation = cameraParentTransform.eulerAngles.y;
                // Negated so the parent turns opposite to the measured heading, cancelling it.
                targetCompassRotation = -CircularMeanAngle(compassDirectionList);
                RaiseEvent(compassAngleChangedInvoker);
                #region MAX AND MIN FOR AUTOMATIC INTERPOLATION
                // lastCompassRotation comes from eulerAngles (0..360) and the target from a
                // negated mean (-180..180), so one is shifted by 360 to take the short way. last =
                // 350 and target = 10 give -340, so the target becomes 370. last = 10 and target =
                // 350 give 340, so last becomes 370.
                float difRot = targetCompassRotation - lastCompassRotation;
                if (difRot > 0)
                {
                    if (difRot > 180)
                        lastCompassRotation += 360;
                }
                else if (difRot < -180)
                    targetCompassRotation += 360;
                #endregion
            }
            // Checked every frame against the current GPS position. Only checkpoints whose class
            // exists are tracked, which matches the objects created in AddCheckpointsObjects.
            if (GPSCheckpointList.GPSCheckpointLists.Any(x => x.listID == checkpointGroupID))
            {
                List<GPSCheckpoint> checkpointList = GPSCheckpointList.GPSCheckpointLists.FirstOrDefault(x => x.listID == checkpointGroupID).list;

                foreach (GPSCheckpoint checkpoint in checkpointList.Where(x => GPSCheckpointClass.GPSCheckpointClassList.Any(y => y.classIdentifier == x.classIdentifier)))
                {
                    float distToCheckpoint = GPSServiceController.CalculateRelativePosition(checkpoint.coordinates).distance;
                    GPSCheckpointClass gPSCheckpointClassReference = GPSCheckpointClass.GPSCheckpointClassList.FirstOrDefault(x => x.classIdentifier == checkpoint.classIdentifier);
                    // Both ends of the visible range are inclusive: x is the nearest distance and
                    // y the farthest.
                    bool currentlyInsideRange = distToCheckpoint >= gPSCheckpointClassReference.visibleRange.x && distToCheckpoint <= gPSCheckpointClassReference.visibleRange.y;

                    if (activeCheckpointList.Contains(checkpoint))
                    {
                        if (!currentlyInsideRange)
                        {
                            activeCheckpointList.Remove(checkpoint);
                            // The last-deactivated identifiers are written before the event is
                            // raised, so handlers reading the matching properties see this
                            // checkpoint. A checkpoint without an identifier leaves an empty
                            // string.
                            _lastDeactiveCheckpointClassIdentifier = checkpoint.classIdentifier;
                            _lastDeactiveCheckpointIdentifier = checkpoint.hasIdentifier ? checkpoint.checkpointIdentifier : string.Empty;
                            RaiseEvent(checkpointDeactivatedInvoker);
                        }
                    }
                    else
                    {
                        if (currentlyInsideRange)
                        {
                            activeCheckpointList.Add(checkpoint);
                            // As with deactivation, the identifiers are set before the event so
                            // handlers can read them. Several checkpoints entering in the same
                            // frame each raise their own event in turn.
                            _lastActiveCheckpointClassIdentifier = checkpoint.classIdentifier;
                            _lastActiveCheckpointIdentifier = checkpoint.hasIdentifier ? checkpoint.checkpointIdentifier : string.Empty;
                            RaiseEvent(checkpointActivatedInvoker);
                        }
                    }
                }
            }
        }
    }

    void OnCameraDeviceStop(object sender, EventArgs e)
    {
        virtualObjecsUIElementsPanel.alpha = 0;
    }

    /// <summary>
    /// The render texture is created only on the first camera start, while cameraReference has no
    /// target texture. Later starts only show the panel again. The texture matches the camera
    /// image's rect size with a 24-bit depth buffer, and the raw image uses the same width/height
    /// aspect ratio.
    /// </summary>
    void OnCameraDevicePlay(object sender, EventArgs e)
    {
        virtualObjecsUIElementsPanel.alpha = 1;

        if (virtualObjectManager.cameraReference.targetTexture == null)
        {
            RenderTexture rendTex;
            Rect rect = deviceCameraService.targetRawImageObject.rectTransform.rect;
            rendTex = new RenderTexture((int)rect.width, (int)deviceCameraService.targetRawImageObject.rectTransform.rect.height, 24);
            virtualObjectManager.cameraReference.targetTexture = rendTex;
            virtualObjectManager.cameraReference.enabled = true;
            virtualCameraImage.GetComponent<AspectRatioFitter>().aspectRatio = deviceCameraService.targetRawImageObject.rectTransform.rect.width / deviceCameraService.targetRawImageObject.rectTransform.rect.height;
            virtualCameraImage.gameObject.SetActive(true);
            // Unlit/Transparent lets the zero-alpha background chosen in Start show the camera
            // image through the virtual object layer.
            virtualCameraImage.material = new Material(Shader.Find("Unlit/Transparent"));
            virtualCameraImage.texture = rendTex;
        }
    }

    /// <summary>
    /// Averages angles as unit vectors, so the ±180 seam is handled. For example, 170 and -170 have
    /// sines that cancel and cosines that sum negative, giving 180 rather than 0. An empty input
    /// gives Atan2(0, 0), which is 0.
    /// </summary>
    private static float CircularMeanAngle(IEnumerable<float> angles)
    {
        float sumSin = angles.Sum(a => Mathf.Sin(a * Mathf.Deg2Rad));
        float sumCos = angles.Sum(a => Mathf.Cos(a * Mathf.Deg2Rad));
        return Mathf.Atan2(sumSin, sumCos) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Applies windowSize to cameraWindow on both axes while keeping its current anchors.
    /// </summary>
    private void UpdateWindow()
    {
        cameraWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, windowSize.x);
        cameraWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, windowSize.y);
    }

    /// <summary>
    /// Creates a single preview of the manager's default UI element, placed 10 units below the top
    /// edge of the window's height. It does nothing when one already exists.
    /// </summary>
    public void InstantiateTemporaryUIElement()
    {
        if (temporaryUIElement == null)
        {
            temporaryUIElement = Instantiate(virtualObjectManager.defaultUIElement);
            temporaryUIElement.SetParent(virtualObjecsUIElementsPanel.transform);
            temporaryUIElement.localPosition = new Vector3(0, (cameraWindow.rect.height / 2) - 10, 0);
        }
    }

    public void DestroyTemporaryUIElement()
    {
        if (temporaryUIElement != null)
        {
            // DestroyImmediate is used so the element is gone at once, including outside play
            // mode, and the reference is cleared so a new preview can be created later.
            DestroyImmediate(temporaryUIElement.gameObject);
            temporaryUIElement = null;
        }
    }

    //--------------------- Base Methods --------------------
    /*
IMPORTANT: THESE METHODS ARE NECESSARY FOR THE BASE FUNCTIONING OF THE COMPONENT, DO NOT REMOVE THEM.
*/
    public override void Reset()
    {
    }
    public override string name
    {
        get
        {
            return "AR Locations";
        }
    }

    //called when the component is instantiated, only one per page is kept
    public override void OnInstantiate()
    {
        base.OnInstantiate();
        // Includes inactive children, so any second instance on the page causes this newly created
        // one to be destroyed, keeping one per page.
        ARLocationsComponent[] components = GetPage().GetComponentsInChildren<ARLocationsComponent>(true);
        if (components.Length > 1)
            DestroyImmediate(this.gameObject);

        OnCluster();
    }

    //returns the main texture of the component
    public override UnityEngine.Texture GetMainTexture()
    {
        return null;
    }

    //returns the main collider of the component
    public override BoxCollider GetMainCollider()
    {
        return null;
    }

    //returns the size of the component
    public override Vector2 GetMainSize()
    {
        return Vector2.zero;
    }

    //called when a component is removed from a cluster
    public override void OnRevert()
    {

    }

    //called when a component is turned into a cluster
    public override void OnCluster()
    {

    }

    //called when the component needs to update his collider to a new transform
    public override void UpdateCollider()
    {

    }

    protected override void HideColliders_Child()
    {

    }

    protected override void HideMeshes()
    {
        // Needs a Canvas on the same GameObject, and its visibility follows visibleInHierarchy.
        gameObject.GetComponent<Canvas>().enabled = visibleInHierarchy;
    }

    //List of actions that will show up in the action select
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once from the base actions and cached. No actions are added here.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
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
                // Built once and cached. The three string-named events get null handlers, and Add
                // throws if the base list already has one of these keys.
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
                _eventsList.Add(ARLocationsComponent.gpsSignalLost, null);
                _eventsList.Add(ARLocationsComponent.gpsSignalReturned, null);
                _eventsList.Add(ARLocationsComponent.sensorsNotFound, null);
            }
            return _eventsList;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

/// <summary>
/// Data of a virtual object to deploy, produced by the generation tool.
/// </summary>
public class VirtualObjectData
{
    #region PUBLIC ATTRIBUTES  

    public GPSCheckpoint checkpointData;    //!< Checkpoint data of the virtual object.
    public GPSCheckpointClass checkpointClassData;     //!< Checkpoint class data of the virtual object, it defines appearence information like the prefab to deploy.

    public GameObject gameObject;       //!< GameObject instance, when it is initialized via JSON it needs to load the prefab necesary. See: VirtualObjectsManager::CheckPrefabsAfterName
    public RectTransform uiElement;     //!< UI element instance, when it is initialized via JSON it needs to load the prefab necesary. See: VirtualObjectsManager::CheckUIPrefabsAfterName

    public bool deployed;               //!< Marks if the virtual object has been deployed in the scene.

    private Vector3 _lastPosition;      //!< Property backing field, see: VirtualObjectData::lastPosition
    private Vector3 _currentPosition;   //!< Property backing field, see: VirtualObjectData::currentPosition
    private bool _positionChanged;      //!< Property backing field, see: VirtualObjectData::positionChanged
    private RelativePosition _relativePosition;     //!< Property backing field, see: VirtualObjectData::relativePosition
    public float timeSinceLastPositionUpdate;       //!< Time since the last relative position update happened.

    private bool positionInitialized;       //!< Marks if the object position initialized
    private Vector2 initialUIElementSize;       //!< Intial size of the UI elements of the virtual object.
    private RelativePosition lastRelativePosition;  //!< Last relative position.

    #endregion

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// Constructor of a new virtual object data.
    /// </summary>
    public VirtualObjectData(GPSCheckpoint _checkpointData, GameObject _gameObject, RectTransform _uiElement)
    {
        checkpointData = _checkpointData;

        // When no class matches, checkpointClassData stays null and every update method returns
        // early for this object.
        if(GPSCheckpointClass.GPSCheckpointClassList.Any(y => y.classIdentifier == _checkpointData.classIdentifier))
        {
            this.checkpointClassData = GPSCheckpointClass.GPSCheckpointClassList.FirstOrDefault(x => x.classIdentifier == _checkpointData.classIdentifier);
        }
        else
        {
            UnifyDebugger.LogError("GPS Checkpoint without class definition found.");
        }

        this.gameObject = _gameObject;
        this.uiElement = _uiElement;

        deployed = false;

        relativePosition = new RelativePosition(0, 0, 0, 0);
        lastRelativePosition = new RelativePosition(0, 0, 0, 0);

        initialUIElementSize = new Vector2();
        currentPosition = new Vector3();
        lastPosition = new Vector3();
        positionChanged = true;
        timeSinceLastPositionUpdate = 0;
    }

    /// <summary>
    /// Last position of the virtual object, read-only.
    /// </summary>
    public Vector3 lastPosition { get { return _lastPosition; } private set { _lastPosition = value; } }

    /// <summary>
    /// Current position of the virtual object.
    /// </summary>
    public Vector3 currentPosition
    {
        get { return _currentPosition; }
        set
        {
            // Every assignment shifts the old value into lastPosition, so assigning
            // currentPosition twice in one update would make the smoothing start from the
            // intermediate value.
            lastPosition = _currentPosition;
            _currentPosition = value;
        }
    }

    /// <summary>
    /// True if the position of the virtual object has changed since the last update.
    /// </summary>
    public bool positionChanged
    { get {
            // Reading this property clears the flag, so each change is reported to only one
            // reader; any extra read, including a debugger watch, swallows the pending update.
            bool tempBool = _positionChanged;
            _positionChanged = false;
            return tempBool;
        }
        private set { _positionChanged = value; }
    }

    /// <summary>
    /// Relative position of the virtual object.
    /// </summary>
    public RelativePosition relativePosition {
        get
        {
            return _relativePosition;
        }
        set
        {
            // Only a change of distance or angle counts as movement; the error fields are stored
            // but never raise positionChanged or reset the smoothing timer.
            if (value.distance != lastRelativePosition.distance || value.relativeAngle != lastRelativePosition.relativeAngle)
            {
                positionChanged = true;
                timeSinceLastPositionUpdate = 0;
                // lastRelativePosition advances only on a real change, so a run of identical
                // readings keeps timeSinceLastPositionUpdate growing and the smoothing converges.
                lastRelativePosition = value;
            }
            _relativePosition = value;
        }
    }

    /// <summary>
    /// Returns the virtual object class identifier of the checkpoint.
    /// </summary>
    public string identifier {
        get
        {
            // Both branches return classIdentifier, so the result does not depend on
            // hasIdentifier.
            return checkpointData.hasIdentifier ? checkpointData.classIdentifier : checkpointData.classIdentifier;
        }
    }

    #region UI ELEMENT BEHAVIOUR CALCULATION

    /// <summary>
    /// Calculates and stores the initial size of the UI element of the object.
    /// </summary>
    public void SetInitialUIElementSize()
    {
        if (uiElement != null)
        {
            if (checkpointClassData != null && uiElement.parent != null)
            {
                RectTransform parentTransform = uiElement.parent.GetComponent<RectTransform>();
                if (parentTransform != null)
                {
                    uiElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentTransform.rect.width * checkpointClassData.uiRelativeSize.x);
                    uiElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentTransform.rect.height * checkpointClassData.uiRelativeSize.y);
                }
            }

            // Recorded after the resize above, so the stored size is the parent-relative size when
            // a class definition and parent exist, and the prefab size otherwise.
            initialUIElementSize.Set(uiElement.rect.width, uiElement.rect.height);
        }
    }

    /// <summary>
    /// Return the initial size of the UI element of the object.
    /// </summary>
    /// <returns></returns>
    public Vector2 GetInitialUIElementSize()
    {
        return initialUIElementSize;
    }

    /// <summary>
    /// Updates the UI elements position after the selected object.
    /// </summary>
    public void UpdateRelativeUIElementPosition(Camera cameraReference)
    {
        if (gameObject == null)
        {
            return;
        }

        Vector3 screenSpaceCoords = cameraReference.WorldToViewportPoint(gameObject.transform.position);
        // A point behind the camera (z <= 0) is moved to viewport (-1, -1), putting the anchor off
        // screen instead of mirroring it into view.
        if (screenSpaceCoords.z <= 0)
        {
            screenSpaceCoords.x = -1;
            screenSpaceCoords.y = -1;
        }

        uiElement.anchorMax = new Vector2(screenSpaceCoords.x, screenSpaceCoords.y);
        uiElement.anchorMin = new Vector2(screenSpaceCoords.x, screenSpaceCoords.y);

        Vector3 localPosition = uiElement.localPosition;
        // Only the copy is changed and never assigned back, so this line does not move the UI
        // element.
        localPosition.Set(0, 0, -20);

        // courseForward is the camera forward flattened onto the horizontal plane; it becomes zero
        // when the camera looks straight up or down.
        Vector3 courseForward = ((cameraReference.transform.forward - Vector3.Dot(Vector3.up, cameraReference.transform.forward) * Vector3.up)).normalized;
        Vector3 courseLeft = Vector3.Cross(courseForward, Vector3.up).normalized;
        float dir = -Mathf.Sign(Vector3.Dot(courseLeft, Vector3.Dot(courseLeft, cameraReference.transform.up) * courseLeft)) *
            Vector3.Angle(cameraReference.transform.up - Vector3.Dot(courseLeft, cameraReference.transform.up) * courseLeft, cameraReference.transform.up);
        // When the world up projected on the view plane points against the camera up, the camera
        // is upside down and the angle is mirrored to 180 minus it.
        dir = !(Vector3.Dot(Vector3.up - Vector3.Dot(Vector3.up, cameraReference.transform.forward.normalized) * cameraReference.transform.forward.normalized, cameraReference.transform.up) > 0) ? 180 - dir : dir;

        uiElement.transform.rotation = Quaternion.Euler(0, 0, dir);
    }

    /// <summary>
    /// Updates the fade behaviour of the UI element of the object.
    /// </summary>
    /// <param name="uiFadeDecay"></param>
    /// <param name="minimumAlpha"></param>
    public void UpdateRelativeUIElementFade(VirtualObjectManagerDecay uiFadeDecay, float relativeFadeLenght, float minimumAlpha)
    {
        CanvasGroup group = null;
        if (uiElement != null)
        {
            group = uiElement.GetComponent<CanvasGroup>();
            if (group == null)
            {
                UnifyDebugger.Message(TextManager.GetText("UIElement used does not contain a CanvasGroup. Fade behaviour will not be applied."));
                return;
            }
        }
        else
        {
            return;
        }

        if (checkpointClassData == null)
        {
            UnifyDebugger.Message(TextManager.GetText("Could not get checkpoint class definition."));
            return;
        }

        switch (uiFadeDecay)
        {
            case VirtualObjectManagerDecay.NONE:
                break;

            case VirtualObjectManagerDecay.LINER:
                // With visibleRange (10, 100) and fade length 0.2, fadeRange is (2, 20) and full
                // opacity lies between 12 and 80.
                Vector2 fadeRange = checkpointClassData.visibleRange * relativeFadeLenght;
                Vector2 noFadeRange = checkpointClassData.visibleRange + new Vector2(fadeRange.x, -fadeRange.y);

                if (relativePosition.distance > checkpointClassData.visibleRange.x && relativePosition.distance < noFadeRange.x)
                {
                    // Linear ramp from minimumAlpha at the near limit to 1 at the inner edge; at
                    // distance 11 in the example above alpha is minimumAlpha + (1 - minimumAlpha)
                    // * 0.5.
                    group.alpha = minimumAlpha + (1 - minimumAlpha) * (relativePosition.distance - checkpointClassData.visibleRange.x) / fadeRange.x;
                }
                else if (relativePosition.distance >= noFadeRange.x && relativePosition.distance <= noFadeRange.y)
                {
                    group.alpha = 1;
                }
                else if (relativePosition.distance > noFadeRange.y && relativePosition.distance < checkpointClassData.visibleRange.y)
                {
                    group.alpha = 1 - (1 - minimumAlpha) * (relativePosition.distance - noFadeRange.y) / fadeRange.y;
                }
                else
                {
                    // Also reached exactly at the range limits and outside them, which keeps alpha
                    // at the minimum rather than at zero.
                    group.alpha = minimumAlpha;
                }

                break;

            case VirtualObjectManagerDecay.QUADRATIC:
                Vector2 fadeRangeQ = checkpointClassData.visibleRange * relativeFadeLenght;
                Vector2 noFadeRangeQ = checkpointClassData.visibleRange + new Vector2(fadeRangeQ.x, -fadeRangeQ.y);

                if (relativePosition.distance > checkpointClassData.visibleRange.x && relativePosition.distance < noFadeRangeQ.x)
                {
                    // Quadratic curve equal to 1 at the inner edge and minimumAlpha at the near
                    // limit, so the fade is slow near full opacity and fast near the limit.
                    group.alpha = (Mathf.Pow(relativePosition.distance - noFadeRangeQ.x, 2) * (minimumAlpha - 1) / (fadeRangeQ.x * fadeRangeQ.x)) + 1;
                }
                else if (relativePosition.distance >= noFadeRangeQ.x && relativePosition.distance <= noFadeRangeQ.y)
                {
                    group.alpha = 1;
                }
                else if (relativePosition.distance > noFadeRangeQ.y && relativePosition.distance < checkpointClassData.visibleRange.y)
                {
                    group.alpha = (Mathf.Pow(relativePosition.distance - noFadeRangeQ.y, 2) * (minimumAlpha - 1) / (fadeRangeQ.y * fadeRangeQ.y)) + 1;
                }
                else
                {
                    group.alpha = minimumAlpha;
                }

                break;
        }
    }

    /// <summary>
    /// Updates the size behaviour of the UI element of the object.
    /// </summary>
    /// <param name="uiSizeDecay"></param>
    /// <param name="minimumRelativeSize"></param>
    public void UpdateRelativeUIElementSize(VirtualObjectManagerDecay uiSizeDecay, float relativeSizeChangeLenght, float minimumRelativeSize)
    {
        if (uiElement == null)
        {
            return;
        }

        if (checkpointClassData == null)
        {
            UnifyDebugger.Message(TextManager.GetText("Could not get checkpoint class definition."));
            return;
        }

        switch (uiSizeDecay)
        {
            case VirtualObjectManagerDecay.NONE:
                break;

            case VirtualObjectManagerDecay.LINER:
                Vector2 initialSize = GetInitialUIElementSize();

                // With visibleRange (10, 100) and size change length 0.5, reduction length is 45
                // and full size holds up to distance 55.
                float fullRangeLenght = checkpointClassData.visibleRange.y - checkpointClassData.visibleRange.x;
                float reductionLenght = fullRangeLenght * relativeSizeChangeLenght;
                float noResizeLenght = checkpointClassData.visibleRange.x + reductionLenght;

                // Unlike fading, size changes only on the far side; near objects always keep full
                // scale.
                if (relativePosition.distance <= noResizeLenght)
                {
                    uiElement.transform.localScale = new Vector3(1, 1, 1);
                }
                else if (relativePosition.distance > noResizeLenght && relativePosition.distance < checkpointClassData.visibleRange.y)
                {
                    // Linear shrink from 1 at the no-resize limit to minimumRelativeSize at the
                    // far limit; at distance 77.5 in that example the scale is 1 - (1 - min) *
                    // 0.5.
                    float relativeReduction = (1 - (1 - minimumRelativeSize) * (relativePosition.distance - noResizeLenght) / reductionLenght);
                    uiElement.transform.localScale = new Vector3(relativeReduction, relativeReduction, 1);
                }
                else
                {
                    uiElement.transform.localScale = new Vector3(minimumRelativeSize, minimumRelativeSize, 1);
                }

                break;

            case VirtualObjectManagerDecay.QUADRATIC:
                Vector2 initialSizeQ = GetInitialUIElementSize();

                float fullRangeLenghtQ = checkpointClassData.visibleRange.y - checkpointClassData.visibleRange.x;
                float reductionLenghtQ = fullRangeLenghtQ * relativeSizeChangeLenght;
                float noResizeLenghtQ = checkpointClassData.visibleRange.x + reductionLenghtQ;

                if (relativePosition.distance <= noResizeLenghtQ)
                {
                    uiElement.transform.localScale = new Vector3(1, 1, 1);
                }
                else if (relativePosition.distance > noResizeLenghtQ && relativePosition.distance < checkpointClassData.visibleRange.y)
                {
                    float relativeReductionQ = (Mathf.Pow(relativePosition.distance - noResizeLenghtQ, 2) * (minimumRelativeSize - 1) / (reductionLenghtQ * reductionLenghtQ) + 1);
                    uiElement.transform.localScale = new Vector3(relativeReductionQ, relativeReductionQ, 1);
                }
                else
                {
                    uiElement.transform.localScale = new Vector3(minimumRelativeSize, minimumRelativeSize, 1);
                }

                break;
        }
    }

    #endregion

    #region 3D OBJECT BEHAVIOUR CALCULATION

    /// <summary>
    /// Updates the relative position of the virtual 3D object referecing the camera, or estimates the distance and angle with a fixed camera.<br/>
    /// When <b>useGPS</b> is <b>false</b> <b>cameraReference</b> does not needs to be a camera, and could be any transform point.
    /// </summary>
    public void UpdateRelativeVirtualObjectPosition(Camera cameraReference, float smoothUpdatePeriod, bool useGPS, bool printGPSData)
    {
        if (checkpointClassData == null)
        {
            UnifyDebugger.Message(TextManager.GetText("Could not get checkpoint class definition."));
            return;
        }

        if (useGPS)
        {
            relativePosition = GPSServiceController.CalculateRelativePosition(checkpointData.coordinates);

            timeSinceLastPositionUpdate += Time.deltaTime;

            // Outside the visible range both the 3D object and the UI element are hidden and
            // positioning is skipped, so a hidden object keeps its last placed position.
            if (relativePosition.distance < checkpointClassData.visibleRange.x || relativePosition.distance > checkpointClassData.visibleRange.y)
            {
                if (uiElement != null)
                {
                    uiElement.gameObject.SetActive(false);
                }
                
                if (gameObject != null) {
                    gameObject.SetActive(false);
                }

                return;
            }
            else
            {
                if (uiElement != null)
                {
                    uiElement.gameObject.SetActive(true);
                }

                if (gameObject != null)
                {
                    gameObject.SetActive(true);
                }
            }

            if (printGPSData)
            {
                UnifyDebugger.Log("Name: " + identifier +
                    " | coordinates: " + checkpointData.coordinates.x + ", " + checkpointData.coordinates.y + ", " + checkpointData.coordinates.z +
                    " | relativePosition: " + relativePosition.distance + " +- " + relativePosition.distanceError + " --- " + relativePosition.relativeAngle + " +- " + relativePosition.relativeAngleError +
                    " | timeSinceLastChange: " + timeSinceLastPositionUpdate);
            }

            if (gameObject != null)
            {
                if (positionChanged)
                {
                    Vector3 tempPosition = new Vector3();

                    //Angle of the object around de target
                    tempPosition = Quaternion.AngleAxis(relativePosition.relativeAngle, Vector3.up) * (new Vector3(0, 0, 1) * relativePosition.distance);

                    //Height of the object from the ground
                    tempPosition += new Vector3(0, (float)checkpointData.coordinates.z, 0);

                    if (gameObject.transform.parent != null)
                    {
                        // With a parent, the camera offset is turned into the parent's space by
                        // subtracting the parent position; parent rotation and scale are not taken
                        // into account.
                        tempPosition += cameraReference.transform.position - gameObject.transform.parent.position;
                    }
                    else 
                    {
                        tempPosition += cameraReference.transform.position;
                    }

                    currentPosition = tempPosition;

                    // At or below 0.1 the position is snapped once when it changes; the smoothing
                    // branch below is used only above 0.1, so a period of 0 from the manager
                    // always snaps.
                    if (smoothUpdatePeriod <= 0.1f)
                    {
                        if (gameObject.transform.parent != null)
                        {
                            gameObject.transform.localPosition = currentPosition;
                        }
                        else
                        {
                            gameObject.transform.position = currentPosition;
                        }
                    }
                }

                if (smoothUpdatePeriod > 0.1f)
                {
                    if (gameObject.transform.parent != null)
                    {
                        // Smoothing eases from lastPosition toward currentPosition with factor
                        // (p/(p+t))^2; with p=0.4, t=0 it is 1 (at the old position), and at t=0.4
                        // it is 0.25, leaving a quarter of the gap.
                        gameObject.transform.localPosition = currentPosition + (lastPosition - currentPosition) * Mathf.Pow(smoothUpdatePeriod / (smoothUpdatePeriod + timeSinceLastPositionUpdate), 2);
                    }
                    else
                    {
                        gameObject.transform.position = currentPosition + (lastPosition - currentPosition) * Mathf.Pow(smoothUpdatePeriod / (smoothUpdatePeriod + timeSinceLastPositionUpdate), 2);
                    }
                }
            }
        }
        else
        {
            if (gameObject != null)
            {
                Vector3 distance3D = gameObject.transform.position - cameraReference.transform.position;         //Calculating the angle of the relative position
                Vector3 flatForward = distance3D - Vector3.Dot(distance3D, Vector3.up) * Vector3.up;             //Remove the Y value of the vector, this axis is ignored for calculations
                // Asin of the cross product magnitude only gives 0 to 90 degrees, so objects to
                // the left, right, front and back at the same offset angle get the same value.
                relativePosition = new RelativePosition(distance3D.magnitude, Mathf.Asin(Vector3.Cross(Vector3.forward, flatForward.normalized).magnitude) * Mathf.Rad2Deg, 0, 0);
            }
        }
    }

    #endregion

    #endregion
}

/// <summary>
/// @brief Virtual objects manager for Location-Based applications and holographic forms.<br/>
/// </br>
/// This component manages the virtual objects that will be placed around the user generating virtual scenes
/// that represent a reality that is not only visualized by the device but also by your relative position in the reality.
/// The component loads the positions from a file which can generate using the dedicated tool.
/// </summary>
public class VirtualObjectManager : MonoBehaviour {

    #region PUBLIC ATTRIBUTES
    public string ID;       //!< Identifier of the component.
    [HideInInspector]
    public List<VirtualObjectData> virtualObjects;      //!< List of virtual objects loaded on the scene.
    [HideInInspector]
    public VirtualObjectManagerStatus status;       //!< Status of the virtual objects manager.

    public GameObject[] objectsPrefabs;     //!< Array of virtual 3D objects that can be used, useful when bulk generating prefabs to deploy without having them in the scene initially.
    public Transform virtualObjectsParent;      //!< Transform to use as parent of virtual 3D objects.

    public RectTransform[] uiElementPrefab;     //!< Array of UI prefabs that can be used, useful when bulk generating prefabs to deploy without having them in the scene initially.
    public RectTransform defaultUIElement;      //!< Default UI prefab that will be used.
    public RectTransform targetPanel;       //!< Transform to use for unifying all UI prefabs in it.
    public bool addMaskOnTargetPanel;       //!< If this flag is false, the UI around the user will be visible all over the camera screen, otherwise it will be cropped to the the acctual panel in the scene.

    public bool smoothPositionUpdate;       //!< Play some animation on the update of the relative position.
    public float smoothUpdatePeriod = 0.4f; //!< Smoothness value of the position update, it uses power d, where d is the complete distance between the positions.
    public float positionUpdatePeriod = 0.05f;      //!< Period to wait until updating the position.

    public Camera cameraReference;      //!< Camera properties and transform to use as reference.

    public VirtualObjectsManagerMode mode;      //!< Mode to use, the mode must be locked before usage.

    public bool runOnStart;     //!< If this flag is true the manager will start running on start.

    public bool usePhysicalDistanceIfPossible = true;       //!< When using GPS and near of the 3D object it switches to the distance between cameraReference and the virtual object.
    [Header("Debug")]
    public bool printGPSData;       //!< If this flag is true the manager will print the GPS location on the console each frame.
    public bool printCurrentcoordinates;        //!< When enable it prints in the console the current position of the device, according to the GPS chip.
    [Header("UI decay")]
    public VirtualObjectManagerDecay uiFadeDecay;       //!< Behaviour of the fade.
    public float relativeFadeLenght = 0.2f;     //!< From 0 to 1, how much of the visibility radius section will be used for the fading.
    public VirtualObjectManagerDecay uiSizeDecay;       //!< Behaviour of the size decrement.
    public float relativeSizeChangeLenght = 0.5f;       //!< From 0 to 1, hoy much of the visibility radius section will be used for the size decrement.
    public float minimumRelativeSize = 0.4f;        //!< From 0 to 1, minimim value of size decrement of UI objects. .
    public float minimumAlpha;      //!< From 0 to 1, minimim value of fading opacity of UI objects. 

    #endregion

    #region PRIVATE ATTRIBUTES

    private bool allObjectsAreDeployed;     //!< Flag to store the current state of the virutal objects.
    /// <summary>
    /// Keeps OnEnable and Initialize from subscribing twice for the same ID.
    /// </summary>
    private bool isSubscribedToLocationService;     //!< Flag to store the current state of the history of the service subscription. To prevent unsubscriptions on LocationServiceStatus::Stopped state.

    private VirtualObjectsManagerMode lockedMode;       //!< Backing field of VirtualObjectsManagerMode::mode.
    private VirtualObjectManagerStatus lastStatus;      //!< Stores last VirtualObjectsManagerStatus::status.

    private float positionUpdateTimeCounter;        //!< Counter for the timer until updating the position.

    #endregion

    #region UNITY FUNCTIONS

    /// <summary>
    /// Awake step, starting virtual objects data list.
    /// </summary>
    void Awake()
    {
        virtualObjects = new List<VirtualObjectData>();
    }

    /// <summary>
    /// Start step, call core initialization method if VirtualObjectsManager::runOnStart is true.
    /// </summary>
	void Start () {
        if (runOnStart)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Subscribe to the GPSServiceController to receive GPS locations.
    /// </summary>
    void OnEnable()
    {
        // A disabled manager does not subscribe; OnDisable still unsubscribes whatever the status.
        if (status == VirtualObjectManagerStatus.DISABLED)
        {
            return;
        }

        if (!string.IsNullOrEmpty(ID))
        {
            if (!isSubscribedToLocationService)
            {
                GPSServiceController.SubscribeToLocation(ID);
                isSubscribedToLocationService = true;
            }
        }
        else
        {
            UnifyDebugger.LogError("No ID specified.");
        }
    }

    /// <summary>
    /// Unsubscribe from the GPSServiceController to not receiving GPS locations anymore.
    /// </summary>
    void OnDisable()
    {
        if (!string.IsNullOrEmpty(ID))
        {
            GPSServiceController.UnsubscribeToLocation(ID);
            isSubscribedToLocationService = false;
        }
        else
        {
            UnifyDebugger.LogError("No ID specified.");
        }
    }

    #endregion

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// Initializes the virtual object manager.
    /// </summary>
    public void Initialize()
    {
        if (targetPanel == null)
        {
            UnifyDebugger.Log("Target panel is not set.");
            status = VirtualObjectManagerStatus.FAILED;
            return;
        }

        status = VirtualObjectManagerStatus.INITIALIZING;

        if (!string.IsNullOrEmpty(ID))
        {
            if (!isSubscribedToLocationService)
            {
                GPSServiceController.SubscribeToLocation(ID);
                isSubscribedToLocationService = true;
            }
        }
        else
        {
            UnifyDebugger.LogError("No ID specified.");
        }

        if (addMaskOnTargetPanel)
        {
            if (targetPanel.GetComponent<Mask>() == null)
            {
                targetPanel.gameObject.AddComponent<Mask>();
            }
        }

        switch (mode)
        {
            case VirtualObjectsManagerMode.RELATIVE:
                if (cameraReference == null)
                {
                    UnifyDebugger.Log("Camera reference is not set.");
                    status = VirtualObjectManagerStatus.FAILED;
                    return;
                }

                // The camera and every virtual object are moved to the same layer so the camera
                // renders them.
                LayerManager.ChangeLayerRecursively(cameraReference.gameObject, LayerManager.FromFakeToReal(0));
                UnifyDebugger.Log("Relative mode set.");
                lockedMode = VirtualObjectsManagerMode.RELATIVE;
                break;

            case VirtualObjectsManagerMode.ABSOLUTE:
                UnifyDebugger.Log("Absolute mode set.");
                lockedMode = VirtualObjectsManagerMode.ABSOLUTE;
                break;
        }

        status = VirtualObjectManagerStatus.RUNNING;
    }

    /// <summary>
    /// Updates the component status.
    /// </summary>
    void Update()
    {
        switch (status)
        {
            case VirtualObjectManagerStatus.DISABLED:
                if (lastStatus != status)
                {
                    lastStatus = status;
                    UnifyDebugger.Log("Virtual object status changed to: DISABLED.");
                }
                break;

            case VirtualObjectManagerStatus.FAILED:
                if (lastStatus != status)
                {
                    lastStatus = status;
                    UnifyDebugger.Log("Virtual object status changed to: FAILED.");
                }
                break;

            case VirtualObjectManagerStatus.RUNNING:
                // Counter is reset when entering RUNNING, so the first update after Play waits a
                // full period.
                positionUpdateTimeCounter += Time.deltaTime;

                if (lastStatus != status)
                {
                    lastStatus = status;
                    positionUpdateTimeCounter = 0;
                    UnifyDebugger.Log("Virtual object status changed to: RUNNING.");
                }

                if (!CheckIfAllObjectsAreDeployed())
                {
                    DeployVirtualObjects();
                }

                if (printCurrentcoordinates)
                {
                    UnifyDebugger.Log("GPSStatus: " + GPSServiceController.status +
                    " | currentcoordinates: " + GPSServiceController.lastLocation.coordinates.x + " , " + GPSServiceController.lastLocation.coordinates.y + " +- " + GPSServiceController.lastLocation.accuracy.x +
                    " altitude: " + GPSServiceController.lastLocation.coordinates.y + " +- " + GPSServiceController.lastLocation.accuracy.y +
                    " | scenePosition: " + cameraReference.transform.position);
                }

                // Positions are recalculated at most once per positionUpdatePeriod, not every
                // frame; the smoothing still uses the time accumulated between these calls.
                if (positionUpdateTimeCounter > positionUpdatePeriod)
                {
                    switch (lockedMode)
                    {
                        case VirtualObjectsManagerMode.RELATIVE:
                            UpdateRelativeVirtualObjects();
                            break;

                        case VirtualObjectsManagerMode.ABSOLUTE:
                            break;
                    }

                    positionUpdateTimeCounter = 0;
                }
                break;

            case VirtualObjectManagerStatus.STOPPED:
                if (lastStatus != status)
                {
                    lastStatus = status;
                    UnifyDebugger.Log("Virtual object status changed to: STOPPED.");
                }
                break;
        }
    }

    /// <summary>
    /// Check if all objects are deployed.
    /// </summary>
    /// <returns></returns>
    public bool CheckIfAllObjectsAreDeployed()
    {
        allObjectsAreDeployed = true;
        foreach (VirtualObjectData checkpoint in virtualObjects)
        {
            if (!checkpoint.deployed)
            {
                allObjectsAreDeployed = false;
                break;
            }
        }

        return allObjectsAreDeployed;
    }

    /// <summary>
    /// Sets the manager status to: Running.
    /// </summary>
    public void Play()
    {
        status = VirtualObjectManagerStatus.RUNNING;
    }

    /// <summary>
    /// Sets the manager status to: Stopped.
    /// </summary>
    public void Stop()
    {
        status = VirtualObjectManagerStatus.STOPPED;
    }

    #region VIRTUAL OBJECTS DEPLOYMENT

    /// <summary>
    /// Move checkpoint objects to where they belong in relation with the user position.
    /// </summary>
    public void DeployVirtualObjects()
    {
        // Uses the flag left by the last CheckIfAllObjectsAreDeployed call, so that check must run
        // before this method.
        if (allObjectsAreDeployed)
        {
            return;
        }

        for (int i = 0; i < virtualObjects.Count; i++)
        {
            if (!virtualObjects[i].deployed)
            {
                switch (lockedMode)
                {
                    case VirtualObjectsManagerMode.RELATIVE:

                        // Until GPS is running, objects stay undeployed and deployment is retried
                        // each frame.
                        if (GPSServiceController.status != LocationServiceStatus.Running)
                        {
                            break;
                        }

                        if (virtualObjects[i].checkpointClassData == null)
                        {
                            UnifyDebugger.Message(TextManager.GetText("Could not get checkpoint class definition. Virtual object will be ignored."));
                            break;
                        }

                        //Instatiate the virtual object prefab in the scene
                        if (virtualObjects[i].gameObject != null)
                        {
                            // The stored reference is a prefab and is replaced with its instance,
                            // so deployment must happen only once per object or the instance
                            // itself would be cloned.
                            virtualObjects[i].gameObject = Instantiate(virtualObjects[i].gameObject);
                            virtualObjects[i].gameObject.name = virtualObjects[i].identifier;
                            if (virtualObjectsParent != null)
                            {
                                virtualObjects[i].gameObject.transform.SetParent(virtualObjectsParent, false);
                            }

                            virtualObjects[i].gameObject.transform.localScale = virtualObjects[i].checkpointClassData.threeDScale;

                            LayerManager.ChangeLayerRecursively(virtualObjects[i].gameObject, LayerManager.FromFakeToReal(0));

                            virtualObjects[i].UpdateRelativeVirtualObjectPosition(cameraReference, smoothPositionUpdate ? smoothUpdatePeriod : 0, true, printGPSData);
                        }

                        //Instantiate the UI element in the scene
                        if (virtualObjects[i].uiElement != null)
                        {
                            virtualObjects[i].uiElement = Instantiate(virtualObjects[i].uiElement);
                            virtualObjects[i].uiElement.name = "UI" + virtualObjects[i].identifier;
                            // A CanvasGroup is added so fading works even when the prefab has
                            // none.
                            virtualObjects[i].uiElement.gameObject.AddComponent<CanvasGroup>();
                            virtualObjects[i].uiElement.SetParent(targetPanel.transform, false);
                            virtualObjects[i].uiElement.localScale = Vector3.one;

                            virtualObjects[i].SetInitialUIElementSize();

                            virtualObjects[i].UpdateRelativeUIElementPosition(cameraReference);
                        }

                        virtualObjects[i].deployed = true;
                        break;

                    case VirtualObjectsManagerMode.ABSOLUTE:

                        break;
                }
            }
        }
    }

    /// <summary>
    /// Updates the location of the virtual object instances when using VirtualObjectsManagerMode::RELATIVE
    /// </summary>
	void UpdateRelativeVirtualObjects () {
        int uiSiblingIndex = 0;
        // Sorted farthest first so nearer labels get higher sibling indexes and are drawn on top.
        foreach (VirtualObjectData checkpoint in virtualObjects.OrderByDescending(x => x.relativePosition.distance))
        {
            //Update checkpoint relative position over the user camera and check if it is visible
            if (checkpoint.deployed)
            {
                checkpoint.UpdateRelativeVirtualObjectPosition(cameraReference, smoothPositionUpdate ? smoothUpdatePeriod : 0, true, printGPSData);

                if (checkpoint.uiElement != null)
                {
                    // Out-of-range labels were already deactivated by the position update and take
                    // no sibling index.
                    if (checkpoint.relativePosition.distance <= checkpoint.checkpointClassData.visibleRange.y &&
                        checkpoint.relativePosition.distance >= checkpoint.checkpointClassData.visibleRange.x)
                    {
                        if (!checkpoint.uiElement.gameObject.activeSelf)
                        {
                            checkpoint.uiElement.gameObject.SetActive(true);
                        }

                        checkpoint.UpdateRelativeUIElementPosition(cameraReference);
                        checkpoint.UpdateRelativeUIElementFade(uiFadeDecay, relativeFadeLenght, minimumAlpha);
                        checkpoint.UpdateRelativeUIElementSize(uiSizeDecay, relativeSizeChangeLenght, minimumRelativeSize);
                        checkpoint.uiElement.SetSiblingIndex(uiSiblingIndex);

                        uiSiblingIndex++;
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Adds a virtual checkpoint object.
    /// </summary>
    /// <param name="checkpointData"></param>
    /// <param name="coordinates3DObjet"></param>
    /// <param name="coordinatesUIObject"></param>
    public void AddVirtualObject(GPSCheckpoint checkpointData, GameObject coordinates3DObjet, RectTransform coordinatesUIObject)
    {
        virtualObjects.Add(new VirtualObjectData(checkpointData, coordinates3DObjet, coordinatesUIObject));
    }

    /// <summary>
    /// Returns the gameobject prefab acording with the name parameter.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public GameObject CheckPrefabsAfterName(string name)
    {
        GameObject returnValue = objectsPrefabs.FirstOrDefault(x => x.name == name);
        if (returnValue != null)
        {
            return returnValue;
        }
        else
        {
            // On a missing name a new empty object is created in the scene each call, not a
            // prefab.
            return new GameObject("DefaultEmpty");
        }
    }

    /// <summary>
    /// Returns the UI element prefab acording with the name parameter.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public RectTransform CheckUIPrefabsAfterName(string name)
    {
        RectTransform returnValue = uiElementPrefab.FirstOrDefault(x => x.name == name);
        if (returnValue != null)
        {
            return returnValue;
        }
        else
        {
            // May be null when no default UI prefab is assigned.
            return defaultUIElement;
        }
    }

    #endregion

    #region DE-INSTANTIATION

    /// <summary>
    /// Destroy logic.
    /// </summary>
    void OnDestroy()
    {
        if (!string.IsNullOrEmpty(ID))
        {
            GPSServiceController.UnsubscribeToLocation(ID);
            isSubscribedToLocationService = false;
        }
        else
        {
            UnifyDebugger.LogError("No ID specified.");
        }

        // Only the 3D objects are destroyed here; UI elements live under targetPanel.
        for(int i = 0; i < virtualObjects.Count; i++)
        {
            if (virtualObjects[i].gameObject != null)
            {
                Destroy(virtualObjects[i].gameObject);
            }
        }
    }

    #endregion
}

/*
 * Keeps a single scene instance that places a stereo camera rig prefab under a given transform and
 * forwards tracking and VR-mode switches to a platform object. That PICardboard object is fetched
 * lazily from PlatformManagerFactory on first use and cached statically. SetupCardboard needs
 * Awake to have registered an instance first.
 */
using UnityEngine;

public class CardboardManager : MonoBehaviour 
{
    /// <summary>
    /// Set only by the first Awake; later copies are destroyed.
    /// </summary>
    public static CardboardManager _instance;

    public static CardboardManager instance 
    {
        get { return _instance; }
    }

    /// <summary>
    /// The rig is kept across SetupCardboard calls, so the prefab is instantiated once and then
    /// only re-parented.
    /// </summary>
    public static GameObject CardboardMainInstance;
    public static Camera cardboardCamera;

    public GameObject cardboardMainPrefab; // Prefab for Cardboard main stereo rig

    private static PICardboard _cb;

    private static PICardboard cb 
    {
        get
        {
            if (_cb == null)
                _cb = PlatformManagerFactory.GetCardboard();
            return _cb;
        }
    }

    public static void EnableTracking()
    {
        cb.EnableTracking();
    }

    public static void DisableTracking()
    {
        cb.DisableTracking();
    }

    public static void EnableVRMode()
    {
        cb.EnableVRMode();
    }

    public static void DisableVRMode()
    {
        cb.DisableVRMode();
    }

    public static bool SetupCardboard(Transform targetParent)
    {
        if (instance != null)
        {
            // Only devices with a gyroscope, or the editor, get the rig; otherwise false is
            // returned without creating anything.
            if (SystemInfo.supportsGyroscope || Application.isEditor)
            {
                if(Application.isEditor)
                    UnifyDebugger.Log("isEditor");

                if(CardboardMainInstance == null)
                    CardboardMainInstance = (GameObject)Instantiate(instance.cardboardMainPrefab);

                Transform headTransform = CardboardMainInstance.transform.Find("Head/CbCamera");
                
                if (headTransform == null)
                {
                    UnifyDebugger.LogError("Gyro is active but Cardboard camera object named CbCamera was not found");
                }
                else
                {
                    cardboardCamera = headTransform.GetComponent<Camera>();
                                          
                    if(!cardboardCamera.gameObject.activeSelf)
                        cardboardCamera.gameObject.SetActive(true);
                    
                    // attach to targetParent object
                    CardboardMainInstance.transform.SetParent(targetParent, false);
                    // SetParent with false keeps the prefab's local values, and zeroing the local
                    // position then puts the rig exactly at targetParent.
                    CardboardMainInstance.transform.localPosition = Vector3.zero;

                    // The same far plane is applied to the head camera and to both eye cameras.
                    cardboardCamera.farClipPlane = 10000.0f;
                    headTransform.FindChild("Main Camera Left").GetComponent<Camera>().farClipPlane = 10000.0f;
                    headTransform.FindChild("Main Camera Right").GetComponent<Camera>().farClipPlane = 10000.0f;

                    // The head starts from zero world rotation before tracking is switched on.
                    cardboardCamera.transform.eulerAngles = Vector3.zero;

                    // Enable gyroscrope for head tracking
                    EnableTracking();

                    return true;
                }

                // Reached when the prefab has no Head/CbCamera child.
                return false;
            }
        }

        return false;
    }
    
    void Awake() 
    {
        if (_instance == null)
        {
            _instance = this;            
        }
        else
        {
            UnifyDebugger.LogError("CardboardManager object duplicated.");
            // DestroyImmediate removes the duplicate's whole GameObject at once, not just this
            // component.
            DestroyImmediate(this.gameObject);
        }
    }  
}

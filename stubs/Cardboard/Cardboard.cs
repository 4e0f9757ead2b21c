// Stand-in for the Cardboard VR SDK's Cardboard component (plain; see README).
using UnityEngine;

/// <summary>
/// The VR rig's root: VR (stereo) mode on or off and the head pose, read from the gyroscope
/// (UnityEngine.Input.gyro.attitude, fed by the host). Nothing is drawn.
/// </summary>
public class Cardboard : MonoBehaviour
{
    private static Cardboard sdk;

    private static BaseVRDevice vrDevice;

    [SerializeField]
    private bool vrModeEnabled = true;

    /// <summary>The rig in the scene; one is made if there is none.</summary>
    public static Cardboard SDK
    {
        get
        {
            if (sdk == null)
            {
                sdk = FindObjectOfType(typeof(Cardboard)) as Cardboard;
            }
            if (sdk == null)
            {
                sdk = new GameObject("Cardboard").AddComponent<Cardboard>();
            }
            return sdk;
        }
    }

    /// <summary>The device behind the rig (head tracking from the phone's sensors).</summary>
    public static BaseVRDevice device
    {
        get
        {
            if (vrDevice == null)
            {
                vrDevice = new BaseVRDevice();
            }
            return vrDevice;
        }
    }

    public bool VRModeEnabled
    {
        get { return vrModeEnabled; }
        set { vrModeEnabled = value; }
    }

    /// <summary>The head's orientation (and position, always zero) this frame.</summary>
    public Pose3D HeadPose
    {
        get { return device.GetHeadPose(); }
    }

    private void Awake()
    {
        if (sdk == null)
        {
            sdk = this;
        }
        Input.gyro.enabled = true;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(sdk, this))
        {
            sdk = null;
        }
    }
}

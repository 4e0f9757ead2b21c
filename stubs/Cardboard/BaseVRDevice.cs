// Stand-in for the Cardboard VR SDK's BaseVRDevice (plain; see README).
using UnityEngine;

/// <summary>
/// Head tracking: turns the gyroscope attitude (right-handed, device frame) into a Unity
/// rotation each time the pose is read. While paused the last pose is kept.
/// </summary>
public class BaseVRDevice
{
    private readonly Pose3D headPose = new Pose3D();
    private bool paused;

    internal BaseVRDevice()
    {
    }

    public void OnPause(bool pause)
    {
        paused = pause;
    }

    internal Pose3D GetHeadPose()
    {
        if (!paused)
        {
            Quaternion attitude = Input.gyro.attitude;
            headPose.Set(Vector3.zero, Quaternion.Euler(90f, 0f, 0f) * new Quaternion(attitude.x, attitude.y, -attitude.z, -attitude.w));
        }
        return headPose;
    }
}

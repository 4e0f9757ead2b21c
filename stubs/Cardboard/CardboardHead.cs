// Stand-in for the Cardboard VR SDK's CardboardHead (plain; see README).
using UnityEngine;

/// <summary>Turns (and places) its transform with Cardboard.SDK.HeadPose every frame while tracking is on.</summary>
public class CardboardHead : MonoBehaviour
{
    public bool trackRotation = true;

    public bool trackPosition = true;

    private void Update()
    {
        if (!trackRotation && !trackPosition)
        {
            return;
        }
        Pose3D pose = Cardboard.SDK.HeadPose;
        if (trackRotation)
        {
            transform.localRotation = pose.Orientation;
        }
        if (trackPosition)
        {
            transform.localPosition = pose.Position;
        }
    }
}

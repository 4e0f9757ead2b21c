// Stand-in for the Cardboard VR SDK's CardboardEye (plain; see README).
using UnityEngine;

/// <summary>One eye of the stereo rig: the Camera on the same GameObject.</summary>
public class CardboardEye : MonoBehaviour
{
    public Camera cam
    {
        get { return GetComponent<Camera>(); }
    }
}

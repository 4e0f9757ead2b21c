// Stand-in for the Cardboard VR SDK's Pose3D (plain; see README).
using UnityEngine;

/// <summary>A position and an orientation.</summary>
public class Pose3D
{
    public Pose3D()
    {
        Position = Vector3.zero;
        Orientation = Quaternion.identity;
    }

    public Vector3 Position { get; protected set; }

    public Quaternion Orientation { get; protected set; }

    internal void Set(Vector3 position, Quaternion orientation)
    {
        Position = position;
        Orientation = orientation;
    }
}

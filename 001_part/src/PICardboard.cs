/*
 * Abstract platform hook for tracking and VR mode; SetParameters registers a callback that takes a
 * position and a rotation.
 */
using System;
using UnityEngine;

public abstract class PICardboard
{
    public abstract void SetParameters(Action<Vector3, Quaternion> action);
    public abstract void DisableTracking();
    public abstract void EnableTracking();
    public abstract void EnableVRMode();
    public abstract void DisableVRMode();
}

using UnityEngine;
using TouchScript.Hit;

/// <summary>
/// Provides a SolnonexGesture object auxiliar class
/// </summary>
public class SolnonexTouchMaskHitTest : HitTest
{
  public SolnonexGesture gesture;

  /// <summary>
  /// Reports a hit only inside the gesture's mask. The gesture field must be assigned before hits
  /// are tested.
  /// </summary>
  public override HitTest.ObjectHitResult IsHit(RaycastHit hit)
  {
    if (gesture.isTouchInMask(hit))
      return ObjectHitResult.Hit;

    return ObjectHitResult.Miss;
  }
}

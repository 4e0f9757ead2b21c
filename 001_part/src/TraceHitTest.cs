/*
 * TouchScript hit filter that accepts a raycast hit only where the assigned trace's IsAlpha check
 * passes.
 */
using UnityEngine;
using TouchScript.Hit;

public class TraceHitTest : HitTest {
  public TraceComponent trace;

  public override ObjectHitResult IsHit(RaycastHit hit) {
    if (!trace.IsAlpha(hit)) {
      return ObjectHitResult.Miss;
    }

    return ObjectHitResult.Hit;
  }
}

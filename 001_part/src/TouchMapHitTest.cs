/*
 * TouchScript hit filter that accepts a raycast hit only when the assigned touch map's test
 * passes.
 */
using UnityEngine;
using TouchScript.Hit;

public class TouchMapHitTest : HitTest {
  public TouchMapComponent touchMap;

  public override ObjectHitResult IsHit(RaycastHit hit) {
    if (!touchMap.TouchMapHitTest(hit)) {
      return ObjectHitResult.Miss;
    }

    return ObjectHitResult.Hit;
  }
}

/*
 * Turns the scratch-off component's IsAlpha result for a raycast into a TouchScript hit or miss.
 */
using UnityEngine;

public class ScratchOffHitTest : TouchScript.Hit.HitTest
{
    public ScratchOffComponent scratchOff;

    public override ObjectHitResult IsHit(RaycastHit hit)
    {
        return scratchOff.IsAlpha(hit) ? ObjectHitResult.Hit : ObjectHitResult.Miss;
    }
}

// Stand-in for TouchScript's HitTest component (small working replacement of TouchScript; see README).
using UnityEngine;

namespace TouchScript.Hit
{
    /// <summary>
    /// Put on a collider's GameObject to filter the touches that land on it. TouchManager asks every
    /// enabled HitTest of the hit object: Hit keeps the object as the touch target, Miss lets the
    /// touch pass through to whatever lies behind it, Discard drops the touch (nothing is hit).
    /// </summary>
    public abstract class HitTest : MonoBehaviour
    {
        public enum ObjectHitResult
        {
            Hit,
            Miss,
            Discard
        }

        public virtual ObjectHitResult IsHit(RaycastHit hit)
        {
            return ObjectHitResult.Hit;
        }
    }
}

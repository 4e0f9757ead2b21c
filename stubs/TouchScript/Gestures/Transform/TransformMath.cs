// Helpers of the TouchScript replacement for the pan/scale/rotate gestures (small working replacement of TouchScript; see README).
using UnityEngine;

namespace TouchScript.Gestures.Transform
{
    /// <summary>Screen-to-scene deltas shared by PanGesture, ScaleGesture and RotateGesture.</summary>
    internal static class TransformMath
    {
        /// <summary>
        /// Movement between two screen points, projected onto the plane through the object that faces
        /// the camera, in the space of the object's parent (world space for a root object). Without a
        /// camera the screen delta itself is returned.
        /// </summary>
        internal static Vector3 LocalDelta(Camera camera, UnityEngine.Transform target, Vector2 from, Vector2 to)
        {
            Vector3 a, b;
            if (camera == null || !project(camera, target.position, from, out a) || !project(camera, target.position, to, out b))
                return new Vector3(to.x - from.x, to.y - from.y, 0f);
            UnityEngine.Transform parent = target.parent;
            if (parent != null)
                return parent.InverseTransformPoint(b) - parent.InverseTransformPoint(a);
            return b - a;
        }

        /// <summary>Ratio of the distances between two touches now and before (1 when undefined).</summary>
        internal static float ScaleRatio(Vector2 previousA, Vector2 previousB, Vector2 currentA, Vector2 currentB)
        {
            float before = (previousA - previousB).magnitude;
            float after = (currentA - currentB).magnitude;
            return before > 0f ? after / before : 1f;
        }

        /// <summary>Signed angle in degrees (counter-clockwise on screen is positive) turned by the line between two touches.</summary>
        internal static float RotationDelta(Vector2 previousA, Vector2 previousB, Vector2 currentA, Vector2 currentB)
        {
            Vector2 before = previousB - previousA;
            Vector2 after = currentB - currentA;
            if (before.sqrMagnitude <= 0f || after.sqrMagnitude <= 0f)
                return 0f;
            float cross = before.x * after.y - before.y * after.x;
            float dot = before.x * after.x + before.y * after.y;
            return (float)(System.Math.Atan2(cross, dot) * 180.0 / System.Math.PI);
        }

        private static bool project(Camera camera, Vector3 planePoint, Vector2 screen, out Vector3 world)
        {
            world = Vector3.zero;
            Ray ray = camera.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));
            Vector3 normal = camera.transform.forward;
            float denominator = Vector3.Dot(ray.direction, normal);
            if (System.Math.Abs(denominator) < 1e-6f)
                return false;
            float distance = Vector3.Dot(planePoint - ray.origin, normal) / denominator;
            world = ray.origin + ray.direction * distance;
            return true;
        }
    }
}

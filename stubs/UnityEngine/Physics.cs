// Stand-in for UnityEngine's Physics and RaycastHit (engine stand-in; see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        Collider hitCollider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance, Vector2 textureCoord)
        {
            hitCollider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.textureCoord = textureCoord;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>Where on the hit face, 0..1 (see Collider: taken from the box face).</summary>
        public Vector2 textureCoord { get; private set; }
        public Collider collider { get { return hitCollider; } }
        public Transform transform { get { return hitCollider != null ? hitCollider.transform : null; } }
    }

    /// <summary>
    /// Ray queries only, against the enabled colliders of active GameObjects whose layer is in the
    /// mask. Without a mask every layer but 2 ("Ignore Raycast") is tested, as in Unity.
    /// </summary>
    public static class Physics
    {
        const int kDefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = kDefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit h;
                if (c.Intersect(ray, maxDistance, out h) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = kDefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit h;
                if (c.Intersect(ray, maxDistance, out h)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled) continue;
                GameObject go = c.gameObject;
                if (!go.activeInHierarchy) continue;
                if ((layerMask & (1 << go.layer)) == 0) continue;
                yield return c;
            }
        }
    }
}

// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and MeshCollider (engine stand-in; see README).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A collider is a shape that rays hit (Physics.Raycast, Collider.Raycast); there is no
    /// simulation. Box and mesh colliders are oriented boxes in the Transform's local space (so
    /// position, rotation and the whole scale of the hierarchy apply); a mesh collider uses its
    /// mesh's bounds. Like Unity, a ray that starts inside a shape does not hit it.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World-space box around the collider; empty when disabled or inactive (as Unity).</summary>
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                return WorldBounds();
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !gameObject.activeInHierarchy) return false;
            return Intersect(ray, maxDistance, out hitInfo);
        }

        internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>World AABB of a local box (center, size) through the Transform.</summary>
        internal static Bounds TransformBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    center.x + ((i & 1) == 0 ? -h.x : h.x),
                    center.y + ((i & 2) == 0 ? -h.y : h.y),
                    center.z + ((i & 4) == 0 ? -h.z : h.z));
                Vector3 w = t.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Ray against the box (center, size) in the Transform's local space. The ray is carried
        /// into local space through the full transform; the parameter along it stays the world
        /// distance because the map is affine. textureCoord is taken from the face that was hit
        /// (on the z faces u runs along x and v along y, as on Unity's quad).
        /// </summary>
        internal bool IntersectLocalBox(Vector3 center, Vector3 size, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            Vector3 min = center - half;
            Vector3 max = center + half;

            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    s = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    axis = i;
                    sign = s;
                }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (axis < 0 || tEnter < 0f || tEnter > maxDistance) return false;

            Vector3 localPoint = o + d * tEnter;
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = sign;
            Vector3 worldPoint = ray.origin + ray.direction * tEnter;
            Vector3 worldNormal = (t.TransformPoint(localPoint + localNormal) - worldPoint).normalized;

            int ua = axis == 0 ? 2 : 0;
            int va = axis == 1 ? 2 : 1;
            float u = max[ua] > min[ua] ? (localPoint[ua] - min[ua]) / (max[ua] - min[ua]) : 0.5f;
            float v = max[va] > min[va] ? (localPoint[va] - min[va]) / (max[va] - min[va]) : 0.5f;

            hit = new RaycastHit(this, worldPoint, worldNormal, tEnter, new Vector2(Mathf.Clamp01(u), Mathf.Clamp01(v)));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            return IntersectLocalBox(center, size, ray, maxDistance, out hit);
        }

        internal override Bounds WorldBounds()
        {
            return TransformBox(transform, center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius();
            Vector3 dir = ray.direction;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, dir);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false; // starts inside
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = ray.origin + dir * t;
            hit = new RaycastHit(this, p, (p - c).normalized, t, Vector2.zero);
            return true;
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius();
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;

        /// <summary>The mesh the collider uses (its bounds make the hit box). Unset, the MeshFilter's mesh is used.</summary>
        public Mesh sharedMesh
        {
            get
            {
                if (mesh != null) return mesh;
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
            set { mesh = value; }
        }

        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Mesh m = sharedMesh;
            if (m == null) return false;
            Bounds b = m.bounds;
            return IntersectLocalBox(b.center, b.size, ray, maxDistance, out hit);
        }

        internal override Bounds WorldBounds()
        {
            Mesh m = sharedMesh;
            if (m == null) return new Bounds(transform.position, Vector3.zero);
            Bounds b = m.bounds;
            return TransformBox(transform, b.center, b.size);
        }
    }
}

// Stand-in for UnityEngine's Camera and CameraClearFlags (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    /// <summary>
    /// A camera draws nothing here, but its projection is real: the screen, viewport and world
    /// conversions and the rays it builds use its Transform (position and rotation, scale ignored as
    /// Unity does), fieldOfView (vertical, degrees) or orthographicSize, the viewport rect and the
    /// pixel size of its target (targetTexture when set, else Screen.width x Screen.height).
    /// Screen points have (0,0) at the bottom left; their z is the distance in front of the camera.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        float customAspect;
        bool hasCustomAspect;

        /// <summary>The camera Render() is running for, null otherwise (as outside rendering in Unity).</summary>
        public static Camera current { get; private set; }

        /// <summary>The first enabled camera on an active GameObject tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        /// <summary>The enabled cameras on active GameObjects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                }
                return list.ToArray();
            }
        }

        /// <summary>Viewport rect, normalized (0..1) over the target.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>Width over height of the pixel rect, unless set explicitly.</summary>
        public float aspect
        {
            get
            {
                if (hasCustomAspect) return customAspect;
                Rect p = PixelRect();
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set
            {
                customAspect = value;
                hasCustomAspect = true;
            }
        }

        public void Render()
        {
            // Nothing is drawn; the camera's own scripts still get their render callbacks, so work
            // queued for OnPostRender (e.g. GL strokes) is consumed as in Unity.
            Camera previous = current;
            current = this;
            try
            {
                SendRenderMessage("OnPreRender");
                SendRenderMessage("OnPostRender");
            }
            finally
            {
                current = previous;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            return ViewportRay(v.x, v.y);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ViewportRay(position.x, position.y);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            return CameraToWorld(ViewportToCamera(v.x, v.y, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = PixelRect();
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = WorldToCamera(position);
            float z = local.z;
            float halfH = HalfHeightAt(z);
            float halfW = halfH * aspect;
            float vx = halfW != 0f ? (local.x / halfW + 1f) * 0.5f : 0.5f;
            float vy = halfH != 0f ? (local.y / halfH + 1f) * 0.5f : 0.5f;
            return new Vector3(vx, vy, z);
        }

        // ---- projection helpers ----

        Rect PixelRect()
        {
            float w, h;
            if (targetTexture != null)
            {
                w = targetTexture.width;
                h = targetTexture.height;
            }
            else
            {
                w = Screen.width;
                h = Screen.height;
            }
            Rect r = rect;
            float x0 = Mathf.Clamp01(r.x), y0 = Mathf.Clamp01(r.y);
            float x1 = Mathf.Clamp01(r.x + r.width), y1 = Mathf.Clamp01(r.y + r.height);
            return new Rect(x0 * w, y0 * h, Math.Max(0f, x1 - x0) * w, Math.Max(0f, y1 - y0) * h);
        }

        Vector3 ScreenToViewport(Vector3 screen)
        {
            Rect p = PixelRect();
            float vx = p.width > 0f ? (screen.x - p.x) / p.width : 0.5f;
            float vy = p.height > 0f ? (screen.y - p.y) / p.height : 0.5f;
            return new Vector3(vx, vy, screen.z);
        }

        /// <summary>Half the view height at distance z in front of the camera.</summary>
        float HalfHeightAt(float z)
        {
            if (orthographic) return orthographicSize;
            return z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>Camera-local point (x right, y up, z forward) for a viewport point at distance z.</summary>
        Vector3 ViewportToCamera(float vx, float vy, float z)
        {
            float halfH = HalfHeightAt(z);
            float halfW = halfH * aspect;
            return new Vector3((vx * 2f - 1f) * halfW, (vy * 2f - 1f) * halfH, z);
        }

        Vector3 CameraToWorld(Vector3 local)
        {
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        Vector3 WorldToCamera(Vector3 world)
        {
            Transform t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        Ray ViewportRay(float vx, float vy)
        {
            // Like Unity, the ray starts on the near clip plane.
            Vector3 origin = CameraToWorld(ViewportToCamera(vx, vy, nearClipPlane));
            Vector3 direction;
            if (orthographic)
                direction = transform.rotation * Vector3.forward;
            else
                direction = origin - transform.position;
            return new Ray(origin, direction.normalized);
        }

        void SendRenderMessage(string message)
        {
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                if (b == null || !b.enabled) continue;
                for (Type type = b.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo m = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null)
                    {
                        try
                        {
                            m.Invoke(b, null);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException ?? e);
                        }
                        break;
                    }
                }
            }
        }
    }
}

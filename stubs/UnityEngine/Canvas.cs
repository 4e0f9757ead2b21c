// Stand-in for UnityEngine's Canvas, CanvasGroup and the uGUI text enums (engine stand-in; see README).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    // Plain: keeps its settings, draws nothing.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        // The screen area the canvas covers: the whole screen for an overlay canvas (or one without a
        // camera), else the camera's viewport in pixels.
        public Rect pixelRect
        {
            get
            {
                float w = Screen.width;
                float h = Screen.height;
                if (renderMode != RenderMode.ScreenSpaceOverlay && worldCamera != null)
                {
                    Rect r = worldCamera.rect;
                    return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
                }
                return new Rect(0f, 0f, w, h);
            }
        }
    }

    // Keeps alpha, interactable and blocksRaycasts. Selectables below a group that is not interactable
    // do not react to clicks (see UnityEngine.UI.Selectable).
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

// Stand-in for UnityEngine.UI's ScrollRect (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Keeps the scroll settings. The normalized positions are real: they are read from and written to
    // the content's position relative to the ScrollRect's own rect (the viewport), as in Unity.
    // Dragging, inertia and elastic movement are not simulated.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        internal void OnScrollbarChanged(Scrollbar bar, float value)
        {
            if (bar == m_HorizontalScrollbar)
                SetNormalizedPosition(value, 0);
            if (bar == m_VerticalScrollbar)
                SetNormalizedPosition(value, 1);
        }

        // The content's bounds in the view's local space, and the view's own rect.
        private bool GetBounds(out Vector2 contentMin, out Vector2 contentMax, out Rect view)
        {
            contentMin = Vector2.zero;
            contentMax = Vector2.zero;
            view = new Rect();
            // This is always this object's own rect, where Unity uses the viewport RectTransform
            // when one is set and falls back to its own only without one.
            RectTransform viewRect = UIUtility.GetRectTransform(this);
            if (m_Content == null || viewRect == null)
                return false;
            view = viewRect.rect;
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector3 first = viewRect.InverseTransformPoint(corners[0]);
            contentMin = new Vector2(first.x, first.y);
            contentMax = contentMin;
            for (int i = 1; i < 4; i++)
            {
                Vector3 p = viewRect.InverseTransformPoint(corners[i]);
                contentMin = Vector2.Min(contentMin, new Vector2(p.x, p.y));
                contentMax = Vector2.Max(contentMax, new Vector2(p.x, p.y));
            }
            return true;
        }

        private float GetNormalizedPosition(int axis)
        {
            Vector2 cMin, cMax;
            Rect view;
            if (!GetBounds(out cMin, out cMax, out view))
                return 0f;
            float contentSize = axis == 0 ? cMax.x - cMin.x : cMax.y - cMin.y;
            float viewSize = axis == 0 ? view.width : view.height;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMinA = axis == 0 ? cMin.x : cMin.y;
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
                return viewMin > contentMinA ? 1f : 0f;
            return (viewMin - contentMinA) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            Vector2 cMin, cMax;
            Rect view;
            if (!GetBounds(out cMin, out cMax, out view))
                return;
            float contentSize = axis == 0 ? cMax.x - cMin.x : cMax.y - cMin.y;
            float viewSize = axis == 0 ? view.width : view.height;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMinA = axis == 0 ? cMin.x : cMin.y;
            float hiddenLength = contentSize - viewSize;
            float contentBoundsMinPosition = viewMin - value * hiddenLength;
            float delta = contentBoundsMinPosition - contentMinA;
            if (Mathf.Abs(delta) > 0.01f)
            {
                // This moves localPosition, where Unity shifts the content's anchoredPosition and
                // also zeroes the scroll velocity on that axis.
                Vector3 local = m_Content.localPosition;
                if (axis == 0) local.x += delta; else local.y += delta;
                m_Content.localPosition = local;
            }
            // The bar's value is set at once and its size is left as it is; Unity updates its
            // scrollbars in its late update, setting their size from the view-to-content ratio as
            // well as their value.
            Scrollbar bar = axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
            if (bar != null)
                bar.SetValueWithoutNotify(value);
        }
    }
}

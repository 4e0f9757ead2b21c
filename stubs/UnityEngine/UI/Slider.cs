// Stand-in for UnityEngine.UI's Slider (engine stand-in; see README).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // value is kept within minValue..maxValue; a change fires onValueChanged (a page's slider has
    // its component's OnValueChanged wired there). Dragging is not simulated. SetDirection with
    // includeRectLayouts flips the RectTransform layout (swapping width and height when the axis
    // changes) as Unity does.
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(m_MinValue, m_MaxValue))
                    return 0f;
                return Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
            }
            set { Set(Mathf.Lerp(m_MinValue, m_MaxValue, value)); }
        }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue)
                return;
            // Unity's Slider also moves the fill and handle rects to match each new value. This
            // stub only stores the value and fires the event, so handleRect keeps its anchors
            // whatever the value is.
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }

        private static int AxisOf(Direction d)
        {
            return (d == Direction.LeftToRight || d == Direction.RightToLeft) ? 0 : 1;
        }

        private static bool IsReversed(Direction d)
        {
            return d == Direction.RightToLeft || d == Direction.TopToBottom;
        }

        public void SetDirection(Direction direction, bool includeRectLayouts)
        {
            int oldAxis = AxisOf(m_Direction);
            bool oldReverse = IsReversed(m_Direction);
            m_Direction = direction;
            if (!includeRectLayouts)
                return;
            RectTransform rt = UIUtility.GetRectTransform(this);
            if (rt == null)
                return;
            if (AxisOf(direction) != oldAxis)
                FlipLayoutAxes(rt, true);
            if (IsReversed(direction) != oldReverse)
                FlipLayoutOnAxis(rt, AxisOf(direction), true);
        }

        private static Vector2 Transposed(Vector2 v)
        {
            return new Vector2(v.y, v.x);
        }

        // Children are flipped with their positions; the slider itself keeps its placement.
        private static void FlipLayoutAxes(RectTransform rect, bool keepPositioning)
        {
            for (int i = 0; i < rect.childCount; i++)
            {
                RectTransform child = rect.GetChild(i) as RectTransform;
                if (child != null)
                    FlipLayoutAxes(child, false);
            }
            rect.pivot = Transposed(rect.pivot);
            rect.sizeDelta = Transposed(rect.sizeDelta);
            if (keepPositioning)
                return;
            rect.anchoredPosition = Transposed(rect.anchoredPosition);
            rect.anchorMin = Transposed(rect.anchorMin);
            rect.anchorMax = Transposed(rect.anchorMax);
        }

        private static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning)
        {
            for (int i = 0; i < rect.childCount; i++)
            {
                RectTransform child = rect.GetChild(i) as RectTransform;
                if (child != null)
                    FlipLayoutOnAxis(child, axis, false);
            }
            Vector2 pivot = rect.pivot;
            if (axis == 0) pivot.x = 1f - pivot.x; else pivot.y = 1f - pivot.y;
            rect.pivot = pivot;
            if (keepPositioning)
                return;
            Vector2 pos = rect.anchoredPosition;
            if (axis == 0) pos.x = -pos.x; else pos.y = -pos.y;
            rect.anchoredPosition = pos;
            Vector2 min = rect.anchorMin;
            Vector2 max = rect.anchorMax;
            if (axis == 0)
            {
                float t = min.x;
                min.x = 1f - max.x;
                max.x = 1f - t;
            }
            else
            {
                float t = min.y;
                min.y = 1f - max.y;
                max.y = 1f - t;
            }
            rect.anchorMin = min;
            rect.anchorMax = max;
        }
    }
}

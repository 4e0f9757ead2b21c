// Stand-in for UnityEngine.UI's LayoutElement and layout groups (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The layout values are kept and a group's preferred size is computed from its children as Unity
    // does; the children are not moved (nothing is drawn).
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        public virtual float preferredHeight
        {
            // Computed from the children on every read, where Unity returns the total stored by
            // the group's last layout calculation.
            get { return CalcSize(1, true); }
        }

        // Minimum or preferred size along an axis (0 = horizontal, 1 = vertical), padding included.
        internal abstract float CalcSize(int axis, bool preferred);

        internal float PaddingAlong(int axis)
        {
            if (m_Padding == null)
                return 0f;
            return axis == 0 ? m_Padding.left + m_Padding.right : m_Padding.top + m_Padding.bottom;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        internal float CalcAlongAxis(int axis, bool preferred, bool isVertical)
        {
            bool alongMain = (axis == 1) == isVertical;
            float total = 0f;
            int count = 0;
            foreach (RectTransform child in LayoutCalc.LayoutChildren(UIUtility.GetRectTransform(this)))
            {
                // This always uses the child's layout sizes, as Unity does with childControlWidth
                // and childControlHeight on; with those off, Unity takes the size from the child's
                // rect instead.
                float size = preferred ? LayoutCalc.GetPreferredSize(child, axis) : LayoutCalc.GetMinSize(child, axis);
                if (alongMain)
                    total += size;
                else
                    total = Mathf.Max(total, size);
                count++;
            }
            if (alongMain && count > 1)
                total += m_Spacing * (count - 1);
            return total + PaddingAlong(axis);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override float CalcSize(int axis, bool preferred)
        {
            return CalcAlongAxis(axis, preferred, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override float CalcSize(int axis, bool preferred)
        {
            return CalcAlongAxis(axis, preferred, true);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }

        // One column of cells (the grid's own constraint settings are not kept).
        internal override float CalcSize(int axis, bool preferred)
        {
            int count = 0;
            foreach (RectTransform child in LayoutCalc.LayoutChildren(UIUtility.GetRectTransform(this)))
                count++;
            // No spacing is added between cells, where Unity's grid adds its spacing between rows
            // and columns.
            float size = axis == 0 ? (count > 0 ? m_CellSize.x : 0f) : count * m_CellSize.y;
            return size + PaddingAlong(axis);
        }
    }

    // Unity's rule for an element's layout size: among the enabled layout elements on the object, the
    // highest priority one that sets a value (>= 0) wins (LayoutElement has priority 1, the
    // components that size themselves 0); the preferred size is at least the minimum size.
    internal static class LayoutCalc
    {
        internal static System.Collections.Generic.IEnumerable<RectTransform> LayoutChildren(RectTransform parent)
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < parent.childCount; i++)
            {
                RectTransform child = parent.GetChild(i) as RectTransform;
                // Unity also leaves out children whose LayoutElement has ignoreLayout set; every
                // active RectTransform child counts here.
                if (child != null && child.gameObject.activeInHierarchy)
                    yield return child;
            }
        }

        internal static float GetMinSize(RectTransform rt, int axis)
        {
            return GetProperty(rt, axis, false);
        }

        internal static float GetPreferredSize(RectTransform rt, int axis)
        {
            return Mathf.Max(GetMinSize(rt, axis), GetProperty(rt, axis, true));
        }

        private static float GetProperty(RectTransform rt, int axis, bool preferred)
        {
            float result = 0f;
            int bestPriority = int.MinValue;
            foreach (Component c in rt.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (b == null || !b.isActiveAndEnabled)
                    continue;
                int priority;
                float value;
                if (c is LayoutElement)
                {
                    LayoutElement e = (LayoutElement)c;
                    // Fixed at 1, where Unity reads the LayoutElement's layoutPriority, which is 1
                    // by default but can be changed.
                    priority = 1;
                    value = preferred ? (axis == 0 ? e.preferredWidth : e.preferredHeight)
                                      : (axis == 0 ? e.minWidth : e.minHeight);
                }
                else if (c is Text)
                {
                    priority = 0;
                    value = preferred ? ((Text)c).GetLayoutPreferred(axis) : 0f;
                }
                else if (c is Image)
                {
                    priority = 0;
                    value = preferred ? ((Image)c).GetLayoutPreferred(axis) : 0f;
                }
                else if (c is LayoutGroup)
                {
                    priority = 0;
                    value = ((LayoutGroup)c).CalcSize(axis, preferred);
                }
                else
                {
                    continue;
                }
                if (value < 0f || priority < bestPriority)
                    continue;
                if (priority > bestPriority)
                {
                    result = value;
                    bestPriority = priority;
                }
                else if (value > result)
                {
                    result = value;
                }
            }
            return result;
        }
    }
}

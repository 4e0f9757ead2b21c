// Stand-in for UnityEngine.UI's AspectRatioFitter (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Resizes its RectTransform to the aspect ratio when enabled and whenever a setting changes, as
    // Unity does (changes of the parent's size are not watched).
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None = 0,
            WidthControlsHeight = 1,
            HeightControlsWidth = 2,
            FitInParent = 3,
            EnvelopeParent = 4
        }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; UpdateRect(); }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; UpdateRect(); }
        }

        protected virtual void OnEnable()
        {
            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive())
                return;
            RectTransform rt = UIUtility.GetRectTransform(this);
            if (rt == null)
                return;
            switch (m_AspectMode)
            {
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.WidthControlsHeight:
                    if (m_AspectRatio != 0f)
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                {
                    RectTransform parent = rt.parent as RectTransform;
                    if (parent == null || m_AspectRatio == 0f)
                        break;
                    Vector2 parentSize = parent.rect.size;
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    Vector2 sizeDelta = Vector2.zero;
                    // With stretched anchors the size delta is the size minus the parent's size.
                    if ((parentSize.y * m_AspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent))
                        sizeDelta.y = parentSize.x / m_AspectRatio - parentSize.y;
                    else
                        sizeDelta.x = parentSize.y * m_AspectRatio - parentSize.x;
                    rt.sizeDelta = sizeDelta;
                    break;
                }
            }
        }
    }
}

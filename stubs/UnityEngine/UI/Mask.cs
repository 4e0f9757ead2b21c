// Stand-in for UnityEngine.UI's Mask (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Plain: nothing is clipped because nothing is drawn.
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public RectTransform rectTransform
        {
            get { return UIUtility.GetRectTransform(this); }
        }

        public bool showMaskGraphic
        {
            get { return m_ShowMaskGraphic; }
            set { m_ShowMaskGraphic = value; }
        }
    }
}

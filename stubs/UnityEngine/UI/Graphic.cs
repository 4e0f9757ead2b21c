// Stand-in for UnityEngine.UI's Graphic (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Plain: a Graphic keeps its colour and material and draws nothing.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        private static Material s_DefaultMaterial;

        // With no material of its own a Graphic uses the shared default UI material, as in Unity.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : (s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default")))); }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return UIUtility.GetRectTransform(this); }
        }
    }

    internal static class UIUtility
    {
        // In Unity a UI object's transform is a RectTransform.
        internal static RectTransform GetRectTransform(Component c)
        {
            RectTransform rt = c.transform as RectTransform;
            return rt != null ? rt : c.GetComponent<RectTransform>();
        }
    }
}

// Stand-in for UnityEngine.UI's Image (engine stand-in; see README).
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        // Layout size (as Unity's ILayoutElement): the sprite's size in canvas units.
        internal float GetLayoutPreferred(int axis)
        {
            if (m_Sprite == null)
                return 0f;
            // Uses a fixed reference of 100 pixels per unit, unlike Unity, which reads the
            // canvas's referencePixelsPerUnit.
            float ppu = m_Sprite.pixelsPerUnit > 0f ? m_Sprite.pixelsPerUnit / 100f : 1f;
            return (axis == 0 ? m_Sprite.rect.width : m_Sprite.rect.height) / ppu;
        }
    }
}

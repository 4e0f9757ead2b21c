// Stand-in for UnityEngine.UI's Selectable, ColorBlock and SpriteState (engine stand-in; see README).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }

        // Unity's defaults.
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock c = new ColorBlock();
                c.normalColor = new Color(1f, 1f, 1f, 1f);
                c.highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
                c.pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
                c.disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f);
                // Unity's default block also sets fadeDuration to 0.1; this struct keeps no fade
                // duration.
                c.colorMultiplier = 1f;
                return c;
            }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    // Keeps the interaction settings. Transitions are not drawn.
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        // As in Unity, a Selectable without a target graphic takes the Graphic on its own GameObject.
        protected virtual void Awake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(gameObject);
        }

        // interactable, and no CanvasGroup above it (up to one that ignores its parents) blocks it.
        internal bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // The walk goes on past a CanvasGroup with ignoreParentGroups set, where Unity stops
            // at that group and allows interaction.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                        return false;
                }
            }
            return true;
        }
    }
}

// Stand-in for UnityEngine.EventSystems' EventSystem (engine stand-in; see README).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Keeps the selection and the drag threshold. Pointer input is not routed through here: a host
    // or test sends UI events with ExecuteEvents.Execute (or invokes the components' events).
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        public int pixelDragThreshold = 10;
        private GameObject m_CurrentSelected;

        // The first enabled EventSystem, as in Unity.
        public static EventSystem current
        {
            get
            {
                s_Enabled.RemoveAll(e => e == null);
                return s_Enabled.Count > 0 ? s_Enabled[0] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        protected virtual void OnEnable()
        {
            if (!s_Enabled.Contains(this))
                s_Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }
}

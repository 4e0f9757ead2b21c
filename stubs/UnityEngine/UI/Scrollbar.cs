// Stand-in for UnityEngine.UI's Scrollbar (engine stand-in; see README).
namespace UnityEngine.UI
{
    // Setting value scrolls the ScrollRect (found among the parents) that uses this scrollbar, as the
    // scrollbar's change event does in Unity.
    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value)
                    return;
                m_Value = v;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    foreach (ScrollRect sr in t.GetComponents<ScrollRect>())
                        sr.OnScrollbarChanged(this, v);
                }
            }
        }

        // Set by the ScrollRect when it scrolls, without calling back.
        internal void SetValueWithoutNotify(float v)
        {
            m_Value = Mathf.Clamp01(v);
        }
    }
}

// Stand-in for UnityEngine.EventSystems' UIBehaviour (engine stand-in; see README).
namespace UnityEngine.EventSystems
{
    // Base of the uGUI components. The lifecycle methods are declared by the subclasses that need them.
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}

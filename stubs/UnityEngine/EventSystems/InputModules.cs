// Stand-in for UnityEngine.EventSystems' input modules and BaseRaycaster (engine stand-in; see README).
namespace UnityEngine.EventSystems
{
    // Plain: they are added next to an EventSystem and keep no state of their own.
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }

    public class TouchInputModule : PointerInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}

// Stand-in for UnityEngine.UI's GraphicRaycaster (engine stand-in; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Plain: added to canvases and switched on and off; it casts no rays.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}

// Stand-in for the Vuforia AR engine's CylinderTargetBehaviour (plain; see README).
namespace Vuforia
{
    /// <summary>The scene object of a cylinder target.</summary>
    public class CylinderTargetBehaviour : TrackableBehaviour
    {
        public CylinderTarget CylinderTarget
        {
            get { return Trackable as CylinderTarget; }
        }
    }
}

// Stand-in for the Vuforia AR engine's VuforiaBehaviour (plain; see README).
namespace Vuforia
{
    /// <summary>The AR camera component placed in scenes; all of its work is in VuforiaAbstractBehaviour.</summary>
    public class VuforiaBehaviour : VuforiaAbstractBehaviour
    {
    }
}

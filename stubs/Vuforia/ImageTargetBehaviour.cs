// Stand-in for the Vuforia AR engine's ImageTargetBehaviour (plain; see README).
namespace Vuforia
{
    /// <summary>The scene object of an image target.</summary>
    public class ImageTargetBehaviour : TrackableBehaviour
    {
        public ImageTarget ImageTarget
        {
            get { return Trackable as ImageTarget; }
        }
    }
}

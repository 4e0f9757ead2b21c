// Stand-in for the Vuforia AR engine's ITrackableEventHandler (plain; see README).
namespace Vuforia
{
    /// <summary>Told by a TrackableBehaviour when its target is found or lost.</summary>
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }
}

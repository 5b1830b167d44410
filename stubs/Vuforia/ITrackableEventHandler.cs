// Stand-in for Vuforia's ITrackableEventHandler: what a TrackableBehaviour tells of each status change.
namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }
}

// Stand-in for the Vuforia AR engine's TrackableBehaviour (plain; see README).
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// The scene object of one target. Vuforia never tracks anything here by itself: a host or a
    /// test reports what the camera would see with ReportStatus, which tells the registered
    /// handlers through OnTrackableStateChanged.
    /// </summary>
    public abstract class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND = -1,
            UNKNOWN = 0,
            UNDEFINED = 1,
            DETECTED = 2,
            TRACKED = 3,
            EXTENDED_TRACKED = 4
        }

        [SerializeField]
        private string trackableName = string.Empty;

        private Trackable trackable;

        private Status status = Status.UNKNOWN;

        private List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public string TrackableName
        {
            get { return trackableName; }
        }

        /// <summary>The data set target this object stands for; null until a data set is loaded.</summary>
        public Trackable Trackable
        {
            get { return trackable; }
        }

        public Status CurrentStatus
        {
            get { return status; }
        }

        /// <summary>Adds the handler and tells it the current status at once (from UNKNOWN).</summary>
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (handler == null || handlers.Contains(handler))
            {
                return;
            }
            handlers.Add(handler);
            handler.OnTrackableStateChanged(Status.UNKNOWN, status);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return handlers.Remove(handler);
        }

        /// <summary>
        /// Host/test API: reports that the camera now sees the target (DETECTED, TRACKED,
        /// EXTENDED_TRACKED) or no longer does (NOT_FOUND...). A sighting is refused (returns
        /// false) unless the target's data set is active in a started ObjectTracker. When the status
        /// changes, every registered handler's OnTrackableStateChanged(previous, new) is called.
        /// </summary>
        public bool ReportStatus(Status newStatus)
        {
            bool seen = newStatus == Status.DETECTED || newStatus == Status.TRACKED || newStatus == Status.EXTENDED_TRACKED;
            if (seen && !IsBeingTracked())
            {
                return false;
            }
            if (newStatus == status)
            {
                return true;
            }
            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToArray())
            {
                handler.OnTrackableStateChanged(previous, newStatus);
            }
            return true;
        }

        internal void Bind(Trackable target)
        {
            trackable = target;
            trackableName = target.Name;
        }

        private bool IsBeingTracked()
        {
            TargetImpl target = trackable as TargetImpl;
            if (target == null || !target.DataSet.IsActive)
            {
                return false;
            }
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            return tracker != null && tracker.IsActive;
        }

        protected virtual void OnDestroy()
        {
            TrackerManager.Instance.GetStateManager().Forget(this);
        }
    }
}

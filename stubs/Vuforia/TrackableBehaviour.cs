// Stand-in for Vuforia's TrackableBehaviour: a printed marker whose status the host changes as it comes into or leaves the camera's view.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NO_POSE,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        private Status status = Status.NO_POSE;

        public Status CurrentStatus
        {
            get { return status; }
        }

        /// <summary>
        /// A new handler hears the current status at once, so a marker not in view starts out lost.
        /// </summary>
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (handlers.Contains(handler))
                return;
            handlers.Add(handler);
            handler.OnTrackableStateChanged(status, status);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return handlers.Remove(handler);
        }

        /// <summary>
        /// Host-facing: the camera now sees the marker so (e.g. TRACKED when it comes into view, NO_POSE when it
        /// leaves). A change calls every registered handler with the previous and the new status; the same status
        /// again changes nothing.
        /// </summary>
        public void SetStatus(Status newStatus)
        {
            if (newStatus == status)
                return;

            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToArray())
                handler.OnTrackableStateChanged(previous, newStatus);
        }
    }
}

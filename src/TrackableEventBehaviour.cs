/*
 * Turns Vuforia status changes into virtual found and lost hooks plus static TargetFound and
 * TargetLost events. The hook always runs before the event, so IsVisible is current by the time
 * listeners run. A global flag gates found reports until EnableTracking(true) is called, while
 * lost reports are never gated.
 */
using System;

using UnityEngine;

using Vuforia;

public class TrackableEventBehaviour : MonoBehaviour, ITrackableEventHandler
{
    public bool IsVisible { get; private set; }

    private TrackableBehaviour trackableBehaviour;

    /// <summary>
    /// Static, so one call to EnableTracking switches the gate for every instance.
    /// </summary>
    private static bool isTrackingEnabled = false;

    public static event Action<bool> TrackingEnabled;
    public static event Action<TrackableEventBehaviour> TargetFound;
    public static event Action<TrackableEventBehaviour> TargetLost;

    protected virtual void Start()
    {
        // Subscribed in Start, so an instance whose Start has not run yet misses an EnableTracking
        // broadcast.
        TrackingEnabled += OnTrackingEnabled;

        trackableBehaviour = GetComponent<TrackableBehaviour>();

        if (trackableBehaviour)
            trackableBehaviour.RegisterTrackableEventHandler(this);
    }

    protected virtual void OnDestroy()
    {
        trackableBehaviour = GetComponent<TrackableBehaviour>();

        if (trackableBehaviour)
            trackableBehaviour.UnregisterTrackableEventHandler(this);

        TrackingEnabled -= OnTrackingEnabled;
    }

    /// <summary>
    /// Broadcasting before setting the flag works because the handlers call the hooks directly
    /// instead of going through the gate. Enabling replays found for targets that are already
    /// detected, and disabling forces lost on every instance.
    /// </summary>
    public static void EnableTracking(bool value)
    {
        TrackingEnabled.SafeInvoke(value);

        isTrackingEnabled = value;
    }

    private void OnTrackingEnabled(bool value)
    {
        if (value)
        {
            if (trackableBehaviour.CurrentStatus == TrackableBehaviour.Status.DETECTED || trackableBehaviour.CurrentStatus == TrackableBehaviour.Status.TRACKED || trackableBehaviour.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
                TargetFound.SafeInvoke(this);
            }
        }
        else
        {
            OnTrackingLost();
            TargetLost.SafeInvoke(this);
        }
    }

    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED count as found. Every other status is reported as
        // lost, even if the target was never found, so the lost hooks can run repeatedly.
        if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            if (!isTrackingEnabled)
                return;

            OnTrackingFound();
            TargetFound.SafeInvoke(this);
        }
        else if (previousStatus == TrackableBehaviour.Status.TRACKED && newStatus == TrackableBehaviour.Status.NO_POSE)
        {
            OnTrackingLost();
            TargetLost.SafeInvoke(this);
        }
        else
        {
            OnTrackingLost();
            TargetLost.SafeInvoke(this);
        }
    }

    protected virtual void OnTrackingFound()
    {
        IsVisible = true;
    }

    protected virtual void OnTrackingLost()
    {
        IsVisible = false;
    }
}

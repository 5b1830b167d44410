/*
 * Handles the player's hand-card marker. Each frame it copies the marker's world pose onto
 * PlayerCard.Local, and it raises VisibilityChanged when tracking is found or lost.
 */
using System;

using UnityEngine;

public class ManipulatorTrackingHandler : TrackableEventBehaviour
{
    public static ManipulatorTrackingHandler Instance { get; private set; }
    public static event Action<bool> VisibilityChanged;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Runs every frame whatever the tracking state, so the card always sits at the marker's
    /// current transform.
    /// </summary>
    private void Update()
    {
        PlayerCard.Local.transform.position = transform.position;
        PlayerCard.Local.transform.rotation = transform.rotation;
    }

    protected override void OnTrackingFound()
    {
        base.OnTrackingFound();

        VisibilityChanged.SafeInvoke(true);
    }

    protected override void OnTrackingLost()
    {
        base.OnTrackingLost();

        VisibilityChanged.SafeInvoke(false);
    }
}

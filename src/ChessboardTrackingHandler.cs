/*
 * Handles the main board marker. Instance is the last one to wake, and its AR holder is parented
 * at the marker's origin. The first time the marker is found, the screen orientation is locked and
 * a multiplayer game starts with boardPortOffset. On every found or lost event, the holder's
 * renderers are shown or hidden and VisibilityChanged is raised.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ChessboardTrackingHandler : TrackableEventBehaviour
{
    [SerializeField] private int boardPortOffset = 0;

    public GameObject ARHolder = null;
    public Texture markerImage = null;
    protected List<Renderer> renderers;

    public bool Initialized { get; private set; }
    public static ChessboardTrackingHandler Instance { get; private set; }
    public static event Action<bool> VisibilityChanged;

    protected virtual void Awake()
    {
        Instance = this;

        ARHolder.transform.parent = transform;
        ARHolder.transform.localPosition = Vector3.zero;
        // Collected once, including inactive children, so later toggles also reach objects that
        // are disabled at this point.
        renderers = new(ARHolder.GetComponentsInChildren<Renderer>(true));
    }

    protected override void OnTrackingFound()
    {
        base.OnTrackingFound();

        // Initialized is never reset, so the game starts at most once per instance, no matter how
        // often tracking recovers.
        if (!Initialized)
        {
            Initialized = true;

            LockCurrentRotation();

            NetworkController.StartMultiplayerGame(boardPortOffset);
        }

        ChangeRenderState(true);

        VisibilityChanged.SafeInvoke(true);
    }

    private void LockCurrentRotation()
    {
        // Blocks autorotation to the opposite landscape side, so the view cannot flip mid-game.
        // Other orientations leave the settings untouched.
        switch (Screen.orientation)
        {
            case ScreenOrientation.LandscapeLeft:
                Screen.autorotateToLandscapeRight = false;
                break;

            case ScreenOrientation.LandscapeRight:
                Screen.autorotateToLandscapeLeft = false;
                break;
        }
    }

    protected override void OnTrackingLost()
    {
        base.OnTrackingLost();

        ChangeRenderState(false);

        VisibilityChanged.SafeInvoke(false);
    }

    private void ChangeRenderState(bool state)
    {
        foreach (var renderer in renderers)
        {
            // Renderers tagged IgnoreTrackingState, or no longer under this marker, keep their
            // current enabled state.
            if (renderer.transform.CompareTag("IgnoreTrackingState") || !renderer.transform.IsChildOf(transform))
                continue;

            renderer.enabled = state;
        }
    }
}

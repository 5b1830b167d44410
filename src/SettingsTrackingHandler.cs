/*
 * Base for settings-panel markers. Awake caches the AR holder's renderers. On found or lost, those
 * renderers are switched on or off together with the chess pieces currently parented under the
 * holder, and then the shared static VisibilityChanged is raised.
 */
using System;

using UnityEngine;

public class SettingsTrackingHandler : TrackableEventBehaviour
{
    [SerializeField] protected Transform ARHolder = null;

    private Renderer[] renderers;

    /// <summary>
    /// Shared by every subclass, so it holds whichever settings handler woke last.
    /// </summary>
    public static SettingsTrackingHandler Instance { get; private set; }
    public static event Action<bool> VisibilityChanged;

    protected void Awake()
    {
        Instance = this;
        renderers = ARHolder.GetComponentsInChildren<Renderer>(true);
    }

    protected override void OnTrackingFound()
    {
        base.OnTrackingFound();

        ChangeRenderState(true);

        VisibilityChanged.SafeInvoke(true);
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
            renderer.enabled = state;

        // Scanned on every toggle, because pieces can be parented under ARHolder after the
        // renderer cache was built.
        foreach (var controller in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (controller.transform.IsChildOf(ARHolder))
            {
                foreach (var childRenderer in controller.AllRenderers)
                    childRenderer.enabled = state;
            }
        }
    }
}

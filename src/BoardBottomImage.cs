using UnityEngine;

public class BoardBottomImage : MonoBehaviour
{
    private Renderer renderer;

    /// <summary>
    /// Subscribes once and unsubscribes after the first visible event, or at destroy, so the marker
    /// texture is applied a single time.
    /// </summary>
    private void Awake()
    {
        renderer = GetComponent<Renderer>();
        ChessboardTrackingHandler.VisibilityChanged += OnVisibilityChanged;
    }

    private void OnDestroy()
    {
        ChessboardTrackingHandler.VisibilityChanged -= OnVisibilityChanged;
    }

    private void OnVisibilityChanged(bool isVisible)
    {
        if (!isVisible)
        {
            return;
        }

        ChessboardTrackingHandler.VisibilityChanged -= OnVisibilityChanged;
        // Assigning through .material makes a per-renderer material instance, so other users of
        // the shared material keep their texture.
        renderer.material.mainTexture = ChessboardTrackingHandler.Instance.markerImage;
    }
}

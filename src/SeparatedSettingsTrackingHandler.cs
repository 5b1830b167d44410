/*
 * Settings panel on its own marker. While the marker is visible, the panel snaps beside the board
 * if the marker lies inside a window near it and faces within 15° of the board's direction or its
 * reverse. Otherwise the panel follows the marker. When tracking is lost, the panel is sent far
 * away.
 */
using UnityEngine;

public class SeparatedSettingsTrackingHandler : SettingsTrackingHandler
{
    private readonly Vector3 ATTACHED_POSITION = new(1.19f, 0, 0);
    private readonly Vector3 FAR_POSITION = new(250f, 250f, 250f);
    private readonly Quaternion UPSIDE_DOWN_ROTATION = Quaternion.Euler(0, 180, 0);

    protected override void Start()
    {
        base.Start();

        // Copies the marker's scale once at Start. Later scale changes are not followed.
        ARHolder.localScale = transform.localScale;
    }

    private void Update()
    {
        if (!IsVisible)
            return;

        if (ChessboardTrackingHandler.Instance != null && ChessboardTrackingHandler.Instance.IsVisible && IsCloseToBoard())
        {
            var angle = Vector3.Angle(transform.forward, ChessboardTrackingHandler.Instance.transform.forward);

            // Example: an angle of 10° attaches the panel with the board's rotation, 170° attaches
            // it turned 180° about Y, and 90° falls through to following the marker.
            if (angle < 15 || angle > 165)
            {
                // The offset is added along world axes, not rotated by the board.
                ARHolder.position = ChessboardTrackingHandler.Instance.transform.position + GetAttachedPosition();
                ARHolder.rotation = ChessboardTrackingHandler.Instance.transform.rotation;

                if (angle > 165)
                    ARHolder.rotation *= UPSIDE_DOWN_ROTATION;

                return;
            }
        }

        ARHolder.position = transform.position;
        ARHolder.rotation = transform.rotation;
    }

    protected override void OnTrackingFound()
    {
        base.OnTrackingFound();
    }

    protected override void OnTrackingLost()
    {
        base.OnTrackingLost();

        // Moves the holder to (250, 250, 250) in addition to the renderers being disabled by the
        // base class.
        ARHolder.position = FAR_POSITION;
    }

    /// <summary>
    /// Checks this marker's world position, not a position relative to the board. x must lie in (0,
    /// 1.41) while Medieval is active or being transitioned away from, and in (0, 1.25) otherwise.
    /// In all cases |z| must be below 0.3 and |y| below 0.2.
    /// </summary>
    private bool IsCloseToBoard()
    {
        if (SkinsController.Instance.CurrentSkin == Skin.Medieval)
            return transform.position.x > 0f && transform.position.x < 1.41f && Mathf.Abs(transform.position.z) < 0.3f && Mathf.Abs(transform.position.y) < 0.2f;
        else if (SkinsController.Instance.PreviousSkin == Skin.Medieval && BoardRevealer.InTransition)
            return transform.position.x > 0f && transform.position.x < 1.41f && Mathf.Abs(transform.position.z) < 0.3f && Mathf.Abs(transform.position.y) < 0.2f;
        else
            return transform.position.x > 0f && transform.position.x < 1.25f && Mathf.Abs(transform.position.z) < 0.3f && Mathf.Abs(transform.position.y) < 0.2f;
    }

    /// <summary>
    /// Gives 1.35 along x under the same Medieval conditions as IsCloseToBoard, and 1.19 otherwise.
    /// </summary>
    private Vector3 GetAttachedPosition()
    {
        if (SkinsController.Instance.CurrentSkin == Skin.Medieval)
            return new Vector3(1.35f, 0, 0);
        else if (SkinsController.Instance.PreviousSkin == Skin.Medieval && BoardRevealer.InTransition)
            return new Vector3(1.35f, 0, 0);

        return ATTACHED_POSITION;
    }
}

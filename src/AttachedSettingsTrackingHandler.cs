/*
 * Settings panel that rides along with the chessboard. In Start, its AR holder is reparented under
 * this marker and matched to the board holder's rotation, with a 0.7 scale and shadows turned off.
 * Each frame, Update then copies the board holder's local position onto it with a fixed offset.
 */
using Scripts.Extensions;

using UnityEngine;

public class AttachedSettingsTrackingHandler : SettingsTrackingHandler
{
    private Transform chessboardHolder;

    protected override void Start()
    {
        base.Start();

        // ChessboardTrackingHandler.Instance is assigned in that class's Awake, so it is available
        // by this Start.
        chessboardHolder = ChessboardTrackingHandler.Instance.ARHolder.transform;

        ARHolder.parent = transform;
        ARHolder.localRotation = chessboardHolder.localRotation;
        ARHolder.localScale = new(0.7f, 0.7f, 0.7f);

        foreach (var renderer in ARHolder.GetComponentsInChildren<Renderer>(true))
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    private void Update()
    {
        // Copies the board holder's local values into a different parent's space, lowered by
        // 0.004. For example, a board local z of 0 gives -0.496, or -0.565 while the Medieval skin
        // is active.
        ARHolder.localPosition = chessboardHolder.localPosition.SetY(chessboardHolder.localPosition.y - 0.004f).SetZ(
            SkinsController.Instance.CurrentSkin != Skin.Medieval ? chessboardHolder.localPosition.z - 0.496f : chessboardHolder.localPosition.z - 0.565f);
    }
}

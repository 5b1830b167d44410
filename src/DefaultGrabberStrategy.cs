/*
 * Attaching or detaching a piece runs the base strategy step and then connects or disconnects the
 * piece on the card's ChessJoint. Only a local card adds vibration and shake checking, plus a
 * sound on attach.
 */
using UnityEngine;

public class DefaultGrabberStrategy : GrabberStrategy
{
    public override void AttachPiece(ChessPiece piece)
    {
        base.AttachPiece(piece);
        if (card.IsLocal)
        {
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessAttached, piece.transform, IntensityLevel.Medium);
            VibrationManager.LongVibrate();
            card.Components.ShakeChecker.StartCheckShaking();
        }

        card.Components.ChessJoint.ConnectPiece(piece);
    }

    public override void DetachPiece(ChessPiece piece)
    {
        base.DetachPiece(piece);
        card.Components.ChessJoint.DisconnectPiece(piece);

        // Collision detection is turned back on only when the piece has a Rigidbody.
        if (piece.Rigidbody)
        {
            piece.Rigidbody.detectCollisions = true;
        }

        if (card.IsLocal)
        {
            VibrationManager.LongVibrate();
            card.Components.ShakeChecker.StopCheckShaking();
        }
    }
}

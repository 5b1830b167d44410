/*
 * Starts and ends cube highlighting for pieces the local player picks up, with highlighting
 * switched on separately per colour. PlayerCard attach and detach events drive it; a highlight
 * waits until the piece is lifted, then GlobalCalls is asked to show the moves from where the
 * piece stood.
 */
using System.Collections;
using UnityEngine;

public class MoveHighlighter : MonoBehaviour
{
    private bool isEnabledWhite;
    private bool isEnabledBlack;

    private void Awake()
    {
        PlayerCard.PieceAttached += OnPieceAttached;
        PlayerCard.PieceDetached += OnPieceDetached;
    }

    private void OnDestroy()
    {
        PlayerCard.PieceAttached -= OnPieceAttached;
        PlayerCard.PieceDetached -= OnPieceDetached;
    }

    public void OnToggleWhite(bool toEnable)
    {
        // Repeats of the current value are ignored; ToggleHighlighting itself sets the flag
        // without this check.
        if (toEnable == isEnabledWhite)
            return;

        ToggleHighlighting(ChessColor.White, toEnable);
    }

    public void OnToggleBlack(bool toEnable)
    {
        if (toEnable == isEnabledBlack)
            return;

        ToggleHighlighting(ChessColor.Black, toEnable);
    }

    public void ToggleHighlighting(ChessColor color, bool toEnable)
    {
        // Any colour other than White, including None, sets the black flag.
        if (color == ChessColor.White)
            isEnabledWhite = toEnable;
        else
            isEnabledBlack = toEnable;
    }

    private void OnPieceAttached(bool isLocal, ChessPiece piece)
    {
        if (!isLocal) return;
        var highlightingOff = ((piece.chessColor == ChessColor.White && !isEnabledWhite) ||
                                       (piece.chessColor == ChessColor.Black && !isEnabledBlack));
        // Remote pieces, pieces without a real point, fallen pieces and disabled colours get no
        // highlight.
        if (piece.CurrentPoint == null || !piece.CurrentPoint.IsReal || highlightingOff || piece.IsFallen)
        {
            return;
        }
        StartCoroutine(WaitForMoveAndStartHighlighting(piece));
    }

    private IEnumerator WaitForMoveAndStartHighlighting(ChessPiece piece)
    {
        // Taken before waiting, so moves come from the pickup square even after the piece has
        // moved.
        var startPoint = piece.CurrentPoint;

        if (Singleton<StrategiesController>.Instance.CurrentStrategyType != StrategyType.Magic)
        {
            Vector3 pos;
            // Except under the Magic strategy, polls each frame until the piece's world Y reaches
            // 0.06, giving up if it is detached first.
            do
            {
                yield return new WaitForEndOfFrame();
                if (!piece.IsAttachedToCard) yield break;
                pos = piece.transform.position;
            } while (pos.y < 0.06f);
        }

        var availableMoves = MovesControl.GetAvailableMoves(startPoint, piece.chessType, piece.chessColor).ToArray();
        GlobalCalls.Instance.CallStartNewHighlighting(piece.gameObject, startPoint, availableMoves);
    }

    private void OnPieceDetached(bool isLocal, ChessPiece piece)
    {
        if (!isLocal) return;
        // Sent for every local detach, including pieces that never got a highlight.
        GlobalCalls.Instance.CallEndHighlighting(piece.gameObject);
    }
}

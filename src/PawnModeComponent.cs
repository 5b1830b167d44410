/*
 * In the pawns game mode, a piece that reaches the last rank for its color is swapped for the next
 * piece type of that color. The check runs when a local magic move ends or when the local player
 * detaches this piece. The swap goes through GlobalCalls.Instance to TransformToNextType. A
 * per-color counter in PawnMode picks the next entry of TYPES_ORDER; the new piece takes this
 * one's local pose and becomes the active one in the current mode.
 */
using UnityEngine;

/// <summary>
/// Transforms the piece to the next type in the "pawn mode"
/// </summary>
public class PawnModeComponent : MonoBehaviour
{
    // FIELDS: --------------------------------------------------------------------------------------/

    private ChessPiece controller;
    private int colorNum;

    // METHODS: -------------------------------------------------------------------------------------/

    #region UNITY CALLBACKS
    private void Awake()
    {
        controller = GetComponent<ChessPiece>();
        // The enum value indexes PawnMode's per-color counter, so every ChessColor value must be a
        // valid array index.
        colorNum = (int)controller.chessColor;
        controller.Strategies.MagicStrategy.Mover.MoveEnded += OnMagicMoveEnded;
        PlayerCard.PieceDetached += OnPieceDetached;
    }

    private void OnDestroy()
    {
        controller.Strategies.MagicStrategy.Mover.MoveEnded -= OnMagicMoveEnded;
        PlayerCard.PieceDetached -= OnPieceDetached;
    }
    #endregion

    #region EVENTS CALLBACKS
    private void OnMagicMoveEnded()
    {
        if (Singleton<GameModesController>.Instance.CurrentGameModeType == GameModeType.Pawns
            && controller.Strategies.MagicStrategy.LastOwnerCard != null
            && controller.Strategies.MagicStrategy.LastOwnerCard.IsLocal)
        {
            TransformToNextTypeIfPossible();
        }
    }

    private void OnPieceDetached(bool isLocal, ChessPiece piece)
    {
        if (!isLocal) return;

        if (Singleton<GameModesController>.Instance.CurrentGameModeType == GameModeType.Pawns
            && piece == controller)
        {
            TransformToNextTypeIfPossible();
        }
    }

    private void TransformToNextTypeIfPossible()
    {
        // A piece that is not on a real board point, or that is already replaced in this mode,
        // never transforms.
        if (controller.CurrentPoint == null
            || !controller.CurrentPoint.IsReal
            || !controller.ActiveInCurrentMode)
        {
            return;
        }

        // If a pawn reaches the end of the board, it transforms to the next figure type
        if ((controller.chessColor == ChessColor.White && controller.CurrentPoint.Y == 7)
            || (controller.chessColor == ChessColor.Black && controller.CurrentPoint.Y == 0))
        {
            GlobalCalls.Instance.CallTransformToNextType(controller);
        }
    }

    public void TransformToNextType()
    {
        // Every piece of this color shares the counter, so each promotion takes the next type;
        // once the counter reaches TYPES_ORDER.Length, nothing more happens.
        var transformationIndex = PawnMode.nextTransformationTypeIndex[colorNum];
        if (transformationIndex >= PawnMode.TYPES_ORDER.Length)
            return;

        var instanceIndex = 0;
        if (transformationIndex > 0)
            instanceIndex = PawnMode.TYPES_ORDER[transformationIndex] == PawnMode.TYPES_ORDER[transformationIndex - 1] ? 1 : 0;

        var piece = GetPieceByType(PawnMode.TYPES_ORDER[transformationIndex], instanceIndex);
        // The replacement copies local position and rotation, so both pieces must share the same
        // parent for the pose to match.
        piece.transform.localPosition = transform.localPosition;
        piece.transform.localRotation = transform.localRotation;
        piece.ActiveInCurrentMode = true;
        controller.ActiveInCurrentMode = false;

        PawnMode.nextTransformationTypeIndex[colorNum]++;
    }

    private ChessPiece GetPieceByType(ChessType type, int index)
    {
        // Example: Rook, White and index 1 give rookWhite_02; a Queen has no suffix, so it gives
        // queenWhite.
        var pieceName = type.ToString().ToLower()  + controller.chessColor;
        if (type != ChessType.Queen)
        {
            pieceName += index == 0 ? "_01" : "_02";
        }

        return Singleton<ChessPiecesHolder>.Instance.Controllers[pieceName];
    }
    #endregion
}

/*
 * Captures a snapshot of the current game mode, its mode info and every piece not held on the
 * remote player card, and later writes that snapshot back onto the live pieces. Execute restores
 * the mode first, then the pieces. Pieces are restored in two passes: the first sets each piece's
 * pose and magic state. The second, skipped during network sync, moves pieces that sit on a real
 * board point to a free position.
 */
using System;
using System.Collections.Generic;
using Scripts.Extensions;
using UnityEngine;

[Serializable]
public class HistoryState
{
    private GameModeType mode;
    private byte[] modeInfo;
    /// <summary>
    /// Filled once by Init and never cleared, so each instance is one fixed snapshot.
    /// </summary>
    private readonly List<ChessPieceData> piecesStates = new List<ChessPieceData>();

    public HistoryState()
    {
    }

    /// <summary>
    /// Builds a snapshot from the live scene; the parameterless constructor alone leaves the piece
    /// list empty.
    /// </summary>
    public static HistoryState GetCurrentState()
    {
        var state = new HistoryState();
        state.Init();
        return state;
    }

    private void Init()
    {
        mode = Singleton<GameModesController>.Instance.CurrentGameModeType;
        modeInfo = Singleton<GameModesController>.Instance.CurrentGameMode.GetModeInfo();

        foreach (var controller in Singleton<ChessPiecesHolder>.Instance.Controllers.Values)
        {
            // Remote-card pieces are left out, so Execute never touches them.
            if (controller.CardAttachedTo == PlayerCard.Remote)
            {
                continue;
            }

            piecesStates.Add(controller.ToChessData());
        }
    }

    public void Execute(bool networkSync = false)
    {
        // The mode must be switched before SetModeInfo, because the info is applied to whatever
        // CurrentGameMode is at that moment.
        Singleton<GameModesController>.Instance.SetLocalGameMode(mode);
        Singleton<GameModesController>.Instance.CurrentGameMode.SetModeInfo(modeInfo);
        ExecutePiecesStates(networkSync);
    }

    private void ExecutePiecesStates(bool networkSync)
    {
        ChessPiece piece;

        foreach (var state in piecesStates)
        {
            piece = Singleton<ChessPiecesHolder>.Instance.Controllers[state.name];
            // Pieces on a card are left as they are. While syncing over the network, pieces whose
            // sync component is sending or receiving are also skipped.
            if (piece.IsAttachedToCard || networkSync && (piece.NetworkSync.Receiving || piece.NetworkSync.Sending))
            {
                continue;
            }

            // Zeroing both velocities stops the rigidbody from carrying the piece away from the
            // pose written just below.
            piece.Rigidbody.velocity = Vector3.zero;
            piece.Rigidbody.angularVelocity = Vector3.zero;
            // A dead piece keeps its saved pose only under the Magic skin. Otherwise, if it now
            // lies inside the outer board, it is given some other place and its height is snapped
            // to the surface.
            if (!state.isDead || Singleton<SkinsController>.Instance.CurrentSkin == Skin.Magic)
            {
                piece.transform.localPosition = state.position;
                piece.transform.localRotation = state.rotation;
            }
            else if (Board.IsInsideOuterBoard(piece.transform.localPosition))
            {
                Singleton<ChessPiecesRevealController>.Instance.FindSomePlace(piece.transform, false);
                piece.ForceUpdateSurfaceY();
                piece.transform.position = piece.transform.position.SetY(piece.SurfaceY);
            }

            piece.ActiveInCurrentMode = state.activeInCurrentMode;
            // Live pieces get a fresh magic strategy; dead ones are reloaded as dead only while
            // that strategy is active.
            if (!state.isDead)
            {
                piece.Strategies.MagicStrategy.ResetStrategy();
            }
            else if (piece.Strategies.MagicStrategy.IsActive)
            {
                piece.Strategies.MagicStrategy.LoadAsDead();
            }

            if (!piece.IsFallen)
            {
                piece.TrySetupCurrentPoint();
            }
        }

        // A network sync ends here, without the free-position pass.
        if (networkSync)
        {
            return;
        }

        // This pass runs only after the first loop has restored every piece, so each lookup
        // happens with all pieces already in their restored places. A piece out of the mode may
        // still hold the square another piece took from it; it stays off the board.
        foreach (var item in piecesStates)
        {
            piece = Singleton<ChessPiecesHolder>.Instance.Controllers[item.name];
            if (piece.IsAttachedToCard || piece.IsFallen || !piece.ActiveInCurrentMode || piece.CurrentPoint == null || !piece.CurrentPoint.IsReal)
            {
                continue;
            }

            piece.transform.position = Singleton<ChessPiecesHolder>.Instance.GetFreePositionForPiece(piece);
        }
    }
}

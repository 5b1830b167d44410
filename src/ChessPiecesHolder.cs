/*
 * Collects every ChessPiece below it, keyed by GameObject name, and applies bulk operations to
 * them: reset, freezing, gravity and square registration. Squares are registered when the board
 * reveal ends and then periodically by a coroutine. When the board is hidden the pieces are
 * frozen, and when it reappears they are released where TrySetKinematic allows. PiecesAreReady is
 * set from outside and gates most piece behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using Scripts.Extensions;
using UnityEngine;
#pragma warning disable 0649

public class ChessPiecesHolder : Singleton<ChessPiecesHolder>
{
    public bool PiecesAreReady { get; set; }
    public Dictionary<string, ChessPiece> Controllers { get; private set; }
    List<ChessPiece> whiteChessPieces, blackChessPieces;

    private void Awake()
    {
        // Initialize may already have run; the flag avoids subscribing twice.
        if (!initialized) Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        BoardRevealer.RevealEnded += OnRevealEnded;
        ChessboardTrackingHandler.VisibilityChanged += OnChessboardVisibilityChanged;

        Controllers = new Dictionary<string, ChessPiece>();

        whiteChessPieces = new List<ChessPiece>();
        blackChessPieces = new List<ChessPiece>();

        foreach (var controller in GetComponentsInChildren<ChessPiece>(true))
        {
            // Add throws on a duplicate name, so each piece needs a unique GameObject name;
            // collision handlers look pieces up by that name.
            Controllers.Add(controller.name, controller);
            
            // Any colour other than White goes to the black list.
            if(controller.chessColor == ChessColor.White)
                whiteChessPieces.Add(controller);
            else blackChessPieces.Add(controller);
            
        }

        StartCoroutine(SetupCurrentPoints());
    }

    /// <summary>
    /// Re-registers every piece's square every 1.5 s for the lifetime of the holder, while the
    /// board is visible and the pieces are ready.
    /// </summary>
    IEnumerator SetupCurrentPoints()
    {
        while (true)
        {
            // While the board is hidden or the pieces are not ready, it checks again at the end of
            // each frame instead of waiting 1.5 s.
            if (ChessboardTrackingHandler.Instance == null || !ChessboardTrackingHandler.Instance.IsVisible || !PiecesAreReady)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            foreach (var piece in Controllers.Values)
                piece.TrySetupCurrentPoint();

            yield return new WaitForSeconds(1.5f);
        }
    }

    private void OnChessboardVisibilityChanged(bool isVisible)
    {
        // A hidden board freezes every piece. A visible board unfreezes only free pieces, and only
        // once the pieces are ready.
        SetPiecesKinematic(!isVisible);
    }

    public void ResetPiecesAndMode()
    {
        Singleton<GameModesController>.Instance.ResetCurrentMode();
        ResetPieces();
    }

    private void ResetPieces()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.Reset, null, IntensityLevel.Medium);
        foreach (var c in Controllers.Values) c.ResetPiece();
    }

    private void OnRevealEnded()
    {
        foreach (var piece in Controllers.Values)
            piece.TrySetupCurrentPoint();
    }

    public void SetPiecesKinematic(bool toEnable)
    {
        foreach (var c in Controllers.Values) c.TrySetKinematic(toEnable);
    }

    public void SetGravityForce(Vector3 force)
    {
        foreach (var c in Controllers.Values) c.GravityForce.force = force;
    }

    public Vector3 GetFreePositionForPiece(ChessPiece piece)
    {
        var point = Board.FindFreeSquareForPiece(piece);
        piece.SetCustomCurrentPoint(point);
        // The chosen square is registered at once. A real square gives its world centre at the
        // piece's current height; an unreal point gives its raw world position.
        return point.IsReal ? Board.BoardToWorldPositionCentered(point).SetY(piece.transform.position.y) : Board.BoardToWorldPosition(point);
    }
}

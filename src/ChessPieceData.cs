/*
 * A serializable copy of one chess piece's local pose, whether it is active in the current mode,
 * and whether its magic strategy counts it as dead.
 */
using System;
using Helpers.Serializable;
using UnityEngine;

[Serializable]
public class ChessPieceData
{
    public string name;
    public SVector3 position;
    public SQuaternion rotation;
    public bool activeInCurrentMode;
    public bool isDead; // only for magic skin

    public ChessPieceData(ChessPiece piece)
    {
        name = piece.name;
        // Stores the local pose, relative to the parent, which is what HistoryState writes back
        // when it restores a piece.
        position = piece.transform.localPosition;
        rotation = piece.transform.localRotation;
        activeInCurrentMode = piece.ActiveInCurrentMode;
        isDead = piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.Dead;
    }
}

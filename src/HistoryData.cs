/*
 * Serializable snapshot of the undo and redo stacks plus the latest undo and redo states.
 */
using GameBoard;
using UnityEngine;

[System.Serializable]
public struct HistoryData
{
    public HistoryState[] undoHistory;
    public HistoryState[] redoHistory;
    public HistoryState lastUndoState;
    public HistoryState lastRedoState;
}

/*
 * Keeps undo and redo stacks of board states, with up to 20 states in each. The public static
 * Undo, Redo and SaveStateToHistory only pass through GlobalCalls; the matching _Internal methods
 * change the stacks. A state is recorded after each local piece attachment, and recording one
 * clears redo. lastUndoState and lastRedoState remember the state shown after an undo or redo, so
 * it can be pushed onto the opposite stack.
 */
using System.Collections.Generic;
using UnityEngine;

public class HistoryManager : Singleton<HistoryManager>
{
    private const int HISTORY_COUNT = 20;

    private FixedSizeStack<HistoryState> undoHistory = new FixedSizeStack<HistoryState>(HISTORY_COUNT);
    private FixedSizeStack<HistoryState> redoHistory = new FixedSizeStack<HistoryState>(HISTORY_COUNT);

    private HistoryState lastUndoState;
    private HistoryState lastRedoState;

    private void Awake()
    {
        PlayerCard.PieceAttached += OnPieceAttached;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        PlayerCard.PieceAttached -= OnPieceAttached;
    }

    public static void Undo()
    {
        GlobalCalls.Instance.CallUndo();
    }
    public void Undo_Internal()
    {
        if (undoHistory.Count == 0)
            return;

        HistoryState state = undoHistory.Pop();

        if (state == null)
        {
            Debug.LogError("Undo state is null! Check this shit!");
            return;
        }

        // Example with undo stack [B, A] (B on top) and no earlier undo: Undo pops B, pushes the
        // captured current state onto redo, shows B and stores B as lastUndoState. A second Undo
        // then pushes B onto redo and shows A.
        if (lastUndoState == null)
            lastUndoState = HistoryState.GetCurrentState();

        redoHistory.Push(lastUndoState);
        lastUndoState = state;

        // Clearing lastRedoState makes a following Redo push lastUndoState back onto undo.
        lastRedoState = null;

        Singleton<SoundManager>.Instance.
            PlaySound(SoundType.Undo, ChessPiecesHolder.Instance.transform, IntensityLevel.Medium);

        state.Execute(false);
    }

    public static void Redo()
    {
        GlobalCalls.Instance.CallRedo();
    }
    public void Redo_Internal()
    {
        if (redoHistory.Count == 0)
            return;

        HistoryState state = redoHistory.Pop();

        if (state == null)
        {
            Debug.LogError("Redo state is null! Check this shit!");
            return;
        }

        // After an undo, lastRedoState is null, so the state that undo showed goes back onto undo
        // before the popped redo state is shown.
        if (lastRedoState == null)
            lastRedoState = lastUndoState;

        undoHistory.Push(lastRedoState);
        lastRedoState = state;

        lastUndoState = null;

        Singleton<SoundManager>.Instance.
            PlaySound(SoundType.Redo, ChessPiecesHolder.Instance.transform, IntensityLevel.Medium);

        state.Execute(false);
    }

    public void RemoveLastUndoState()
    {
        if (undoHistory.Count == 0)
            return;

        HistoryState newestState = undoHistory.Pop();
        // Drops the newest undo state and also removes that same object from redo if it is there.
        redoHistory.Remove(newestState);
    }

    public void ClearHistory()
    {
        ClearUndoHistory();
        ClearRedoHistory();
    }
    private void ClearUndoHistory()
    {
        // Clearing undo also forgets lastRedoState, the value that Redo would push onto undo.
        undoHistory.Clear();
        lastRedoState = null;
    }
    private void ClearRedoHistory()
    {
        // Clearing redo also forgets lastUndoState, the value that Undo would push onto redo.
        redoHistory.Clear();
        lastUndoState = null;
    }

    public HistoryData ToHistoryData()
    {
        // GetArray lists each stack top first, and FromHistoryData rebuilds each stack through the
        // array constructor, which keeps that order, so both stacks survive a save and restore
        // unchanged.
        HistoryData data = new HistoryData()
        {
            undoHistory = undoHistory.GetArray(),
            redoHistory = redoHistory.GetArray(),
            lastUndoState = lastUndoState,
            lastRedoState = lastRedoState
        };

        return data;
    }

    public void FromHistoryData(HistoryData data)
    {
        undoHistory = new FixedSizeStack<HistoryState>(data.undoHistory, HISTORY_COUNT);
        redoHistory = new FixedSizeStack<HistoryState>(data.redoHistory, HISTORY_COUNT);
        lastUndoState = data.lastUndoState;
        lastRedoState = data.lastRedoState;
    }

    private void OnPieceAttached(bool isLocal, ChessPiece chessPiece)
    {
        // Only pieces attached locally record history.
        if (!isLocal)
            return;

        SaveStateToHistory();
    }

    public static void SaveStateToHistory()
    {
        GlobalCalls.Instance.CallSaveHistoryState(HistoryState.GetCurrentState());
    }
    public void SaveStateToHistory_Internal(HistoryState state)
    {
        undoHistory.Push(state);
        // A new state makes redo invalid, and the cleared lastUndoState makes the next Undo
        // capture the live board again.
        ClearRedoHistory();
    }
}

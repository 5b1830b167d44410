/*
 * Forwards Animator animation events, which can only call methods on components of the animated
 * object, to UnityEvents set up in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventPasser : MonoBehaviour
{
    public UnityEvent chessStrikeEvent;
    public UnityEvent chessStrikeFinishedEvent;
    public UnityEvent сhessToIdleEvent;

    public void ChessStrike()
    {
        chessStrikeEvent.Invoke();
    }

    public void ChessStrikeFinished()
    {
        chessStrikeFinishedEvent.Invoke();
    }

    public void ChessToIdle()
    {
        сhessToIdleEvent.Invoke();
    }
}

/*
 * Plays the board's appear animation and keeps the chess pieces frozen and partly hidden while it
 * runs. PlayReveal and PlayFullReveal set an animator trigger and call BeforeReveal, which makes
 * pieces kinematic and not ready, hides the board's second material and sets InTransition.
 * Animator callbacks then set IsRevealed, raise the mid-reveal events and finish with AfterReveal.
 * AfterReveal clears InTransition and starts a delayed release of the pieces. The static
 * revealPlayed flag makes later TryPlayReveal calls jump straight to the revealed state.
 * ReplaceRevealer swaps in a subclass that keeps the serialized settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardRevealer : MonoBehaviour
{
    /// <summary>
    /// Playing this state on layer 0 resets the animator, so a following trigger always starts from
    /// idle.
    /// </summary>
    private const string STATE_IDLE = "Idle";
    private const string TRIGGER_REVEAL = "Reveal";
    private const string TRIGGER_FULL_REVEAL = "FullReveal";

    [SerializeField] private float afterRevealDelay;
    [SerializeField] private Material invisibleMaterial;

    private Material[] boardMaterials;

    protected Animator animator;

    private Coroutine delayedCoroutine;
    /// <summary>
    /// Static, so it is shared by all revealers and survives ReplaceRevealer; a replacement
    /// revealer skips the first-time animation.
    /// </summary>
    private static bool revealPlayed = false;

    public static event Action BeforeFullReveal;
    public static event Action FullRevealOnMiddle;
    public static event Action FullRevealAfterMiddle;
    public static event Action RevealBegan;
    public static event Action RevealEnded;
    public static event Action RevealEndedDelayed;

    public static bool IsRevealed { get; private set; }
    /// <summary>
    /// True from BeforeReveal until AfterReveal; TryPlayReveal returns early while it is set.
    /// </summary>
    public static bool InTransition { get; private set; }

    public static BoardRevealer Instance { get; private set; }

    protected virtual void Awake()
    {
        // Whichever revealer woke last becomes Instance, which includes one added by
        // ReplaceRevealer.
        Instance = this;
        animator = GetComponent<Animator>();
        // Subscribes to a static event; OnDestroy unsubscribes, so only live revealers handle it.
        FullRevealAfterMiddle += ShowDeadPiecesAfterMiddleOfReveal;
    }

    private void OnDestroy()
    {
        FullRevealAfterMiddle -= ShowDeadPiecesAfterMiddleOfReveal;
    }

    public void PlayFullReveal()
    {
        Debug.Log("<color=#d041f4ff>Reveal:</color> Playing full reveal");
        animator.Play(STATE_IDLE, 0);
        animator.SetTrigger(TRIGGER_FULL_REVEAL);
        BeforeReveal();

        // Pieces lying outside the inner board with an active strategy are hidden before the full
        // reveal, and cards' attached pieces are skipped. For example, under the Magic skin a
        // piece whose magic strategy is inactive gets showMarkWhenRevealed false; under any other
        // skin it is true.
        foreach (var chessman in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (chessman.IsAttachedToCard)
                continue;

            if (!Board.IsInsideInnerBoard(chessman.transform.localPosition) && 
                chessman.Strategies.CurrentStrategy.IsActive)
            {
                var showMarkWhenRevealed =
                    !(SkinsController.Instance.CurrentSkin == Skin.Magic && !chessman.Strategies.MagicStrategy.IsActive);

                ChessPiecesRevealController.Instance.HidePiece(chessman, showMarkWhenRevealed);
            }
        }

        BeforeFullReveal.SafeInvoke();
    }

    public void TryPlayReveal()
    {
        // After the first reveal, a call during a running transition does nothing; otherwise it
        // sets the finished state directly without animating.
        if (revealPlayed)
        {
            Debug.Log("<color=#d041f4ff>Reveal:</color> Reveal played");
            if (InTransition)
                return;

            Debug.Log("<color=#d041f4ff>Reveal:</color> Setting revealed state");
            ShowSquaresUnderBoard();
            animator.Play(STATE_IDLE, 0);
            PlayerCard.Local.Components.GrabberCollider.enabled = true;
            ChessPiecesHolder.Instance.PiecesAreReady = true;
            ChessPiecesHolder.Instance.SetPiecesKinematic(false);
        }
        else
            PlayReveal();
    }

    protected virtual void PlayReveal()
    {
        Debug.Log("<color=#d041f4ff>Reveal:</color> Playing reveal");
        animator.SetTrigger(TRIGGER_REVEAL);
        BeforeReveal();
        ShowPiecesIfOutsideBoard();
        SoundManager.Instance.PlaySound(SoundType.ChessboardAppear, transform);
    }

    /// <summary>
    /// Has no caller in this class; Unity can call private methods by name, as animation events do.
    /// </summary>
    private void Animator_BeforeReveal()
    {
        IsRevealed = true;
    }

    private void Animator_BeforeFullReveal()
    {
        IsRevealed = true;
    }

    private void ShowDeadPiecesAfterMiddleOfReveal()
    {
        // Under the Magic skin this first loop is skipped. Otherwise pieces whose magic strategy
        // is inactive are shown and have their current point set up.
        if (SkinsController.Instance.CurrentSkin != Skin.Magic)
        {
            foreach (var chessman in ChessPiecesHolder.Instance.Controllers.Values)
            {
                if (!chessman.Strategies.MagicStrategy.IsActive)
                {
                    ChessPiecesRevealController.Instance.ShowPieceDefaultReveal(chessman);
                    chessman.TrySetupCurrentPoint();
                }
            }
        }

        foreach (var chessman in ChessPiecesHolder.Instance.Controllers.Values)
        {
            // Only free, standing pieces on a real point are moved, each to the free position the
            // holder picks for it.
            if (chessman.IsAttachedToCard || chessman.IsFallen 
                || chessman.CurrentPoint == null || !chessman.CurrentPoint.IsReal)
                continue;

            chessman.transform.position = 
                ChessPiecesHolder.Instance.GetFreePositionForPiece(chessman);
        }
    }

    private void BeforeReveal()
    {
        // Stopping the pending AfterRevealDelayed here keeps an earlier reveal's delayed release
        // from making pieces ready or non-kinematic mid-transition.
        ChessPiecesHolder.Instance.SetPiecesKinematic(true);
        ChessPiecesHolder.Instance.PiecesAreReady = false;
        this.SafeStopCoroutine(ref delayedCoroutine);
        InTransition = true;
        HideSquaresUnderBoard();
        RevealBegan.SafeInvoke();
    }

    private void AfterReveal()
    {
        delayedCoroutine = StartCoroutine(AfterRevealDelayed());
        revealPlayed = true;
        InTransition = false;
        ShowSquaresUnderBoard();
        RevealEnded.SafeInvoke();
    }

    private void Animator_MiddleOfFullReveal()
    {
        FullRevealOnMiddle.SafeInvoke();
    }

    private void Animator_AfterMiddleOfFullReveal()
    {
        FullRevealAfterMiddle.SafeInvoke();
        ShowPiecesIfOutsideBoard();
    }

    private void Animator_AfterReveal()
    {
        AfterReveal();
    }

    private void Animator_AfterFullReveal()
    {
        AfterReveal();
        // Waits, polling each frame, until piece reveal ends, then moves pieces sharing this
        // revealer's parent back to their DefaultParent, keeping world position.
        StartCoroutine(AfterFullRevealDelayed());
    }

    private IEnumerator AfterFullRevealDelayed()
    {
        while (!ChessPiecesRevealController.ChessRevealEnded)
            yield return null;

        foreach (ChessPiece chessPiece in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (chessPiece.transform.parent == transform.parent)
                chessPiece.transform.SetParent(chessPiece.DefaultParent, true);
        }
    }

    public void ShowPiecesIfOutsideBoard()
    {
        foreach (var chessman in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (chessman.IsAttachedToCard)
                continue;

            // Pieces not under their default parent are left alone, for example those still
            // parented for the full reveal.
            if (chessman.transform.parent != chessman.DefaultParent)
                continue;

            if (!Board.IsInsideInnerBoard(chessman.transform.localPosition) && chessman.Strategies.CurrentStrategy.IsActive)
            {
                ChessPiecesRevealController.Instance.ShowPieceDefaultReveal(chessman);
            }
        }
    }

    private IEnumerator AfterRevealDelayed()
    {
        // The delay is split in halves. With afterRevealDelay 2, pieces become ready at 1 s and
        // turn non-kinematic, raising RevealEndedDelayed, at 2 s.
        yield return new WaitForSeconds(afterRevealDelay / 2f);
        ChessPiecesHolder.Instance.PiecesAreReady = true;
        yield return new WaitForSeconds(afterRevealDelay / 2f);
        ChessPiecesHolder.Instance.SetPiecesKinematic(false);
        RevealEndedDelayed.SafeInvoke();
    }

    public void SetAnimatorSpeed(float speed)
    {
        animator.speed = speed;
    }

    private void ShowSquaresUnderBoard()
    {
        // Only the Default and Magic boards restore their squares, by copying material 0 into slot
        // 1. Renderer.materials returns a copy, so the array must be assigned back.
        if (SkinnableBoard.Instance.CurrentSkin == Skin.Default || SkinnableBoard.Instance.CurrentSkin == Skin.Magic)
        {
            boardMaterials = SkinnableBoard.Instance.GetCurrentBoard().BoardRenderer.materials;
            boardMaterials[1] = boardMaterials[0];
            SkinnableBoard.Instance.GetCurrentBoard().BoardRenderer.materials = boardMaterials;
        }
    }

    private void HideSquaresUnderBoard()
    {
        // Always targets the Default board, whatever the current skin, and puts invisibleMaterial
        // into slot 1.
        boardMaterials = SkinnableBoard.Instance.GetBoard(Skin.Default).BoardRenderer.materials;
        boardMaterials[1] = invisibleMaterial;
        SkinnableBoard.Instance.GetBoard(Skin.Default).BoardRenderer.materials = boardMaterials;
    }

    public T ReplaceRevealer<T>() where T : BoardRevealer
    {
        // Destroy takes effect at frame end, so this component's fields can still be copied. The
        // new component's Awake runs inside AddComponent, taking over Instance and subscribing to
        // the event.
        Destroy(this);
        var revealer = gameObject.AddComponent<T>();
        revealer.invisibleMaterial = invisibleMaterial;
        revealer.afterRevealDelay = afterRevealDelay;
        return revealer;
    }
}

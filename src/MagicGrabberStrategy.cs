/*
 * Implements the magic grabber, where a piece is selected and then sent somewhere by the grabber's
 * trigger contacts. AttachPiece records the piece, subscribes to its magic mover's MoveEnded
 * (which keeps IsBusy true until then) and shows the selected effects. Touching an enemy, a real
 * board point or a cancel condition ends in PlaceChess, which hands the values to the card's
 * CallSetMagicValuesAndPlace. SetMagicValues, reached from
 * PlayerCard.SetMagicValuesAndPlaceInternal, stores the outcome and resets the grabber. On the
 * local card, a coroutine checks every 0.5 s whether to cancel.
 */
using Scripts.Extensions;
using System.Collections;
using UnityEngine;

public class MagicGrabberStrategy:GrabberStrategy
{
    [SerializeField] private MagicEffectsSwitcher effectsSwitcher;

    public ChessPiece EnemyPiece { get; private set; }
    public bool ToCancelAction { get; private set; }
    public BoardPoint TargetPoint { get; private set; }

    public bool IsBusy
    {
        // IsBusy stays true from AttachPiece until the mover fires MoveEnded or the strategy is
        // enabled or disabled; ShouldBeCanceled reads it on the other card's grabber.
        get { return selectedMover != null; }
    }

    private MagicMover selectedMover;

    private void Start()
    {
        if (!card.IsLocal)
        {
            // Remote cards drop this object's collider, which leaves trigger-driven selection to
            // the local card.
            Destroy(GetComponent<Collider>());
        }
    }

    private void OnEnable()
    {
        StopAllCoroutines();

        // On re-enable, a selection that is no longer valid is dropped locally if the piece
        // already detached, otherwise cancelled over the network by the local side; a valid one
        // is polled again by the local side.
        if (currentPiece != null && ShouldBeCanceled())
        {
            if (!currentPiece.IsAttachedToCard)
            {
                StopAllCoroutines();
                currentPiece = null;

                card.CanInteract = false;

                effectsSwitcher.SwitchToDefaultState();
            }
            else if (card.IsLocal)
            {
                CancelTaking();
            }
        }        
        else if (currentPiece != null && card.IsLocal)
        {
            StartCoroutine(CheckCurrentState());
        }
    }

    public override void Enable()
    {
        base.Enable();

        // Switching strategy in either direction forgets the tracked mover, so IsBusy becomes
        // false.
        TryRemoveSelectedPiece();
    }

    public override void Disable()
    {
        base.Disable();

        TryRemoveSelectedPiece();
    }

    public override void AttachPiece(ChessPiece piece)
    {
        base.AttachPiece(piece);

        // The earlier mover is unhooked first, so its MoveEnded cannot clear the new selection.
        TryRemoveSelectedPiece();

        currentPiece = piece;

        selectedMover = piece.Strategies.MagicStrategy.Mover;
        selectedMover.MoveEnded += OnSelectedMoveEnded;

        // Setting CanInteract to false stamps the time, so trigger contacts in the next 0.75 s are
        // ignored by OnTriggerEnter.
        card.CanInteract = false;

        EnemyPiece = null;
        ToCancelAction = false;

        effectsSwitcher.SwitchToSelectedState();

        if (card.IsLocal)
        {
            Singleton<SoundManager>.Instance.PlaySound(SoundType.SelectMagicChess, piece.transform, IntensityLevel.Medium);
            VibrationManager.LongVibrate();

            StartCoroutine(CheckCurrentState());
        }
    }

    private IEnumerator CheckCurrentState()
    {
        // The loop ends once the piece is no longer attached; until then, cancellation is tested
        // every 0.5 s.
        while (currentPiece.IsAttachedToCard)
        {
            if(ShouldBeCanceled())
            {
                CancelTaking();

                yield break;
            }

            yield return new WaitForSeconds(.5f);
        }
    }

    private bool ShouldBeCanceled()
    {
        // Because && binds tighter than ||, local visibility gates only the board-bounds test,
        // which allows 1.2 units each side of the board centre (at centre x 0, a grabber at x 1.5
        // is outside). A fallen piece, a busy magic grabber on the other card, the grabber being
        // above settings, or a board transition each cancel the selection on their own.
        return card.Components.CardSync.IsVisibleForLocal && 
            (!transform.position.x.InsideRange(Board.BoardCenter.x - 1.2f, Board.BoardCenter.x + 1.2f) ||
            !transform.position.z.InsideRange(Board.BoardCenter.z - 1.2f, Board.BoardCenter.z + 1.2f)) ||
            currentPiece.IsFallen ||
            card.Other.Components.Strategies.magicGrabber.IsBusy ||
            card.IsAboveSettings() ||
            BoardRevealer.InTransition;

    }

    private void OnSelectedMoveEnded()
    {
        TryRemoveSelectedPiece();
    }

    private void TryRemoveSelectedPiece()
    {
        if (selectedMover != null)
        {
            selectedMover.MoveEnded -= OnSelectedMoveEnded;
            selectedMover = null;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Contacts count only while this selection is still the card's current piece, the
        // interaction delay has passed and the board is tracked.
        if (currentPiece == null || currentPiece != card.CurrentPiece || !card.CanInteract || !ChessboardTrackingHandler.Instance.IsVisible)
        {
            return;
        }

        if (other.CompareTag("ChessPiece"))
        {
            if (ShouldBeCanceled())
            {
                CancelTaking();

                return;
            }

            ChessPiece piece = Singleton<ChessPiecesHolder>.Instance.Controllers[other.name];

            if (piece.IsFallen)
            {
                // The selection is cancelled, then CanInteract = true writes 0 to clear the delay
                // stamp, so the CanInteract test in CallTryTakePiece can pass for the fallen
                // piece.
                CancelTaking();

                card.CanInteract = true;

                card.CallTryTakePiece(piece);

                return;
            }

            // A piece of the same colour cancels the selection; an enemy held by no card is
            // attacked; an enemy attached to a card is ignored.
            if (currentPiece.chessColor == piece.chessColor)
            {
                CancelTaking();
            }
            else if (!piece.IsAttachedToCard)
            {
                AttackEnemy(piece);
            }

        }
        else if (other.gameObject.CompareTag("gameBoard"))
        {
            // Board contact: a real board point becomes the move target; any other point cancels
            // the selection.
            BoardPoint point = Board.WorldToBoardPoint(transform.position);

            if (point.IsReal)
            {
                MoveToPoint(Board.WorldToBoardPoint(transform.position));
            }
            else
            {
                CancelTaking();
            }
        }
    }

    private void MoveToPoint(BoardPoint point)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.SelectPoint, transform, IntensityLevel.Medium);
        VibrationManager.LongVibrate();

        PlaceChess(null, false,  point.ToVector());
    }

    private void CancelTaking()
    {
        // The Vector3 converts implicitly to a Vector2 and drops z; in the cancel branch of
        // SetMagicValues the position is not used.
        PlaceChess(null, true, transform.position);
    }

    private void AttackEnemy(ChessPiece enemy)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.SelectEnemy, transform, IntensityLevel.Medium);
        VibrationManager.LongVibrate();

        PlaceChess(enemy.name, false,  transform.position);
    }

    /// <summary>
    /// The three callers differ only in their arguments: an enemy name for an attack, toCancel for
    /// a cancel, and the board point's vector for a move.
    /// </summary>
    private void PlaceChess(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        card.CallSetMagicValuesAndPlace(enemyName, toCancel, targetPosition);
    }

    public void SetMagicValues(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        // Priority runs name, then cancel, then target point, and only one value is written.
        // AttachPiece clears EnemyPiece and ToCancelAction, but TargetPoint keeps its last value
        // until it is overwritten here.
        if (!string.IsNullOrEmpty(enemyName))
        {
            EnemyPiece = Singleton<ChessPiecesHolder>.Instance.Controllers[enemyName];
        }
        else if (toCancel)
        {
            // A cancel also removes the last undo state from HistoryManager before flagging
            // ToCancelAction.
            Singleton<HistoryManager>.Instance.RemoveLastUndoState();

            ToCancelAction = true;
        }
        else
        {
            TargetPoint = new BoardPoint(targetPosition);
        }

        ResetGrabber();
    }

    /// <summary>
    /// Stops the polling coroutine, forgets the piece, stamps the interaction delay and restores
    /// the default effects; selectedMover is left subscribed, so IsBusy lasts until MoveEnded.
    /// </summary>
    private void ResetGrabber()
    {
        StopAllCoroutines();

        currentPiece = null;

        card.CanInteract = false;

        effectsSwitcher.SwitchToDefaultState();
    }
}

/*
 * Magic mode strategy. A held piece either waits for a target chosen with the card's magic grabber
 * and then moves, attacks or cancels through its MagicMover, or, if grabbed fallen or off the
 * inner board, acts as an ordinary held piece. CurrentState tracks these phases; only Dead makes
 * the strategy inactive. The mover's MoveEnded event returns the piece to Idle, re-registers its
 * square and syncs the state when the last owner is local. Dying, loading as dead and resetting
 * each stop running coroutines and the centering sound.
 */
using System.Collections;
using Scripts.Extensions;
using UnityEngine;

public class MagicChessPieceStrategy : ChessPieceStrategy
{
    public GameObject body, fracturedBody, staticBody;

    public PlayerCard LastOwnerCard { get; private set; }
    public MagicMover Mover { get; private set; }
    public Animator Animator => animator;
    public override bool IsActive => CurrentState != MagicPieceState.Dead;
    /// <summary>
    /// Only a piece held as default can be placed, so ChessPiece's placing and capture checks apply
    /// only to pieces grabbed fallen or off the inner board.
    /// </summary>
    public override bool CanBePlaced => CurrentState == MagicPieceState.AttachedAsDefault;
    public MagicPieceState CurrentState { get; set; }
    public Animator animator;
    private int centeringSoundId;

    public override void Init(ChessPiece piece)
    {
        base.Init(piece);
        CurrentState = MagicPieceState.Idle;
        
        Mover = GetComponent<MagicMover>();
        // The mover is initialised before MoveEnded is subscribed.
        Mover.Initialize(this, piece);
        Mover.SetOriginalYPosition();
        
        Mover.MoveEnded += OnMoveEnded;
    }

    void OnDestroy() => Mover.MoveEnded -= OnMoveEnded;
    

    public override void Enable()
    {
        base.Enable();
        // A held piece is reset and kept as an ordinary held piece; the early return leaves
        // collider and gravity unchanged.
        if (piece.IsAttachedToCard)
        {
            ResetStrategy();
            CurrentState = MagicPieceState.AttachedAsDefault;
            return;
        }
        else if (!IsActive)
        {
            // A dead piece with no square or a real square is revived by the reset; one registered
            // on an unreal square stays dead.
            if (piece.CurrentPoint == null || piece.CurrentPoint.IsReal) ResetStrategy();
            else LoadAsDead();
        }
        else ResetStrategy();

        // After these branches, collider and gravity follow whether the piece is still active.
        piece.Collider.enabled = IsActive;
        piece.GravityForce.enabled = IsActive;
    }

    public override void Disable()
    {
        base.Disable();

        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(centeringSoundId);

        Mover.Disable();

        // Physics is restored for whichever strategy takes over.
        piece.Collider.enabled = true;
        piece.GravityForce.enabled = true;
    }

    public override void Attach(PlayerCard card)
    {
        base.Attach(card);

        LastOwnerCard = card;

        // A piece that is outside the inner board or fallen is held as an ordinary piece; any
        // other piece waits for a magic target with the selection ball shown.
        if (!Board.IsInsideInnerBoard(piece.transform.localPosition) || piece.IsFallen)
        {
            FallenAttach(card);
        }
        else
        {
            CurrentState = MagicPieceState.WaitingForTarget;
            Mover.SelectionBall.Enable();
            card.GrabberAttach();
        }
    }

    private void FallenAttach(PlayerCard card)
    {
        CurrentState = MagicPieceState.AttachedAsDefault;
        card.GrabberAttach(StrategyType.Default);
        piece.Rigidbody.isKinematic = true;
    }

    public override void Detach(PlayerCard card)
    { 
        base.Detach(card);

        if (CurrentState == MagicPieceState.AttachedAsDefault)
        {
            FallenDetach(card);
            return;
        }

        Mover.SelectionBall.AddDistanceEvent(Mover);

        // Priority order: an enemy under the grabber is attacked, then a cancel request is
        // honoured, then the piece moves to the target point. A missing point cancels the action.
        if (card.Components.Strategies.magicGrabber.EnemyPiece != null)
        {
            var strategy = card.Components.Strategies.magicGrabber.EnemyPiece.Strategies.CurrentStrategy as MagicChessPieceStrategy;
            Mover.AttackEnemy(strategy);
            strategy.Mover.SelectionBall.Enable();
            strategy.Mover.SelectionBall.AddDistanceEvent(Mover);
        }
        else if (card.Components.Strategies.magicGrabber.ToCancelAction)
        {
            Mover.CancelAction();
        }
        else
        {
            var point = card.Components.Strategies.magicGrabber.TargetPoint;

            if (point == null)
            {
                Debug.LogError("Point == null");
                Mover.CancelAction();
            }
            else Mover.MoveToPoint(point);
        }
    }

    private void FallenDetach(PlayerCard card)
    {
        card.GrabberDetach(StrategyType.Default);
        CurrentState = MagicPieceState.Idle;
        piece.Rigidbody.isKinematic = false;

        // Only the local card centres the piece, and only if it landed upright on a real square.
        if (!card.IsLocal || piece.IsFallen || piece.CurrentPoint == null || !piece.CurrentPoint.IsReal) return;

        Vector3 targetPosition = Board.BoardToWorldPositionCentered(piece.CurrentPoint).SetY(piece.transform.position.y);
        // The duration is distance divided by 0.25, capped at 1 s: 0.1 units gives 0.4 s, and 0.5
        // units or more gives 1 s.
        float time = Mathf.Clamp((piece.transform.position - targetPosition).magnitude / 0.25f, 0, 1);

        GlobalCalls.Instance.CallMovePieceOnFallenDetach(piece, targetPosition, time);
    }

    public void MovePieceOnFallenDetach(Vector3 targetPosition, float duration) =>
        StartCoroutine(MovePieceOnFallenDetachCoroutine(targetPosition, duration));

    private IEnumerator MovePieceOnFallenDetachCoroutine(Vector3 targetPosition, float duration)
    {
        centeringSoundId = Singleton<SoundManager>.Instance.StartSound(SoundType.ChessTurn, false, transform);

        // The piece is kept kinematic during the slide, so physics does not move it between the
        // positions set each frame.
        piece.TrySetKinematic(true);

        float time = 0;
        Vector3 startPosition = piece.transform.position;
        // A zero duration skips the loop; the final assignment puts the piece exactly on target.
        while (time < duration)
        {
            piece.transform.position = Vector3.Lerp(startPosition, targetPosition, time / duration);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        piece.transform.position = targetPosition;
        // The unfreeze can be refused under TrySetKinematic's conditions.
        piece.TrySetKinematic(false);
        Singleton<SoundManager>.Instance.StopSound(centeringSoundId);
    }

    private void OnMoveEnded()
    {
        // A piece that died during the move stays Dead.
        if (CurrentState != MagicPieceState.Dead)
            CurrentState = MagicPieceState.Idle;
        
        piece.TrySetupCurrentPoint();
        
        if (LastOwnerCard != null && LastOwnerCard.IsLocal) GlobalCalls.Instance.CallSyncCurrentState();
    }

    public void Die(Vector3 force)
    {
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(centeringSoundId);

        CurrentState = MagicPieceState.Dead;
        piece.RemoveCurrentPoint();

        Mover.Die(force);
        Mover.SelectionBall.Disable();
    }

    public void LoadAsDead()
    {
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(centeringSoundId);

        CurrentState = MagicPieceState.Dead;

        // The square is cleared only while magic mode is current, and the flag passed to the mover
        // follows the same condition.
        if (Singleton<StrategiesController>.Instance.CurrentStrategyType == StrategyType.Magic)
        {
            piece.RemoveCurrentPoint();
            Mover.LoadAsDead(true);
        }
        else
        {
            Mover.LoadAsDead(false);
        }
    }


    public override void ResetStrategy()
    {
        base.ResetStrategy();

        // Stops any centering slide still running.
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(centeringSoundId);

        CurrentState = MagicPieceState.Idle;
        Mover.ResetMover();
    }
}

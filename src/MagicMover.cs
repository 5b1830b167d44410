/*
 * Drives a magic chess piece through turn, walk and attack sequences and through its shatter on
 * death, each sequence a coroutine on this one component. Initialize must run before anything
 * else: it caches the strategy's animator and its static, walking and fractured bodies, and
 * records the rest pose of every fracture chunk. A move or attack turns the piece, sinks the
 * static platform, swaps to the walking body and walks. The shared toStop flag lets each step
 * abort the sequence into BackToIdle, which raises the platform again. Attack only fires an
 * animator trigger, and the public KillEnemy and StrikeFinished continue the attack from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Scripts.Extensions;

public class MagicMover : MonoBehaviour
{
    /// <summary>
    /// Animator parameter names. The attack trigger gets a 1-based suffix for the chosen force
    /// vector, so index 1 fires "attack_2".
    /// </summary>
    private const string ANIMATOR_WALKING_STATE = "Walking";
    private const string ANIMATOR_ATTACK_TRIGGER = "attack";
    private const string ANIMATOR_WALKING_BOOL = "isWalking";
    private const string ANIMATOR_WALKINGTOKILL_BOOL = "isWalkingToKill";

    private const float RESTORE_KINEMATIC_DELAY = 2f;
    /// <summary>
    /// Walk distances are checked per axis on the XZ plane. A point walk ends within 0.01 on both x
    /// and z, and a walk to an enemy ends within 0.25.
    /// </summary>
    private const float MOVING_PRECISION = 0.01f;
    private const float ATTACK_DISTANCE = 0.25f;
    /// <summary>
    /// Used both as the platform's step per frame and as the gap at which it snaps to its target.
    /// PLATFORM_OFFSET is how far the platform sinks below its original local height.
    /// </summary>
    private const float PLATFORM_MOVING_PRECISION = 0.03f;
    /// <summary>
    /// World units per second, applied through Vector3.MoveTowards in GoTo.
    /// </summary>
    private const float MOVE_SPEED = 0.3f;
    private const float PLATFORM_OFFSET = 0.6f;

    /// <summary>
    /// One entry per attack animation. Attack picks an entry at random and its index names the
    /// trigger, so the list needs at least one entry and its count must match the animator's
    /// attack_N triggers.
    /// </summary>
    [SerializeField] private List<Vector3> attackForceVectors = new List<Vector3>();
    [SerializeField] private SelectionBall selectionBall = null;
    public SelectionBall SelectionBall => selectionBall;
    /// <summary>
    /// Raised every walk frame with the x plus z distance left to the target.
    /// </summary>
    public event Action<float> DistanceToTargetUpdated;
    public event Action MoveEnded;

    protected ChessPiece piece = null;
    protected MagicChessPieceStrategy magicStrategy = null;

    /// <summary>
    /// Local height of the raised static platform. It stays 0 until SetOriginalYPosition runs, and
    /// ResetMover and both platform moves depend on it.
    /// </summary>
    private float originalYPosition;
    /// <summary>
    /// Index-aligned with fracturedBodyChunks and filled once in FillChunksTransformData.
    /// </summary>
    private Vector3[] chunksOriginalPosition = null;
    private Quaternion[] chunksOriginalRotation = null;
    /// <summary>
    /// Enemy of the running attack. It is cleared by ResetMover and ReturningToIdle.
    /// </summary>
    private MagicChessPieceStrategy currentEnemyStrategy = null;
    /// <summary>
    /// Chosen in Attack and read later by KillEnemy.
    /// </summary>
    private Vector3 currentForceDirection;
    /// <summary>
    /// Set by TurnTo and GoTo when the piece falls or stalls. The caller checks it after each
    /// yield, and both routines clear it when they start.
    /// </summary>
    private bool toStop = false;
    /// <summary>
    /// Set by KillEnemy. Disable reads it to move the piece onto the killed enemy's square.
    /// </summary>
    private bool enemyKilled = false;

    /// <summary>
    /// Handles of the looping walk and turn sounds, kept so each interruption can stop them.
    /// </summary>
    private int walkingSoundId;
    private int turnSoundId;

    private Animator animator = null;
    private Coroutine makeKinematicWithDelayCoroutine = null;
    /// <summary>
    /// Holds the running platform move so ShowStaticPlatform and HideStaticPlatform can stop it
    /// before starting another.
    /// </summary>
    private Coroutine platformMovingCoroutine = null;

    private GameObject fracturedBody = null;
    private GameObject body = null;
    private GameObject staticBody = null;

    private Rigidbody[] fracturedBodyChunks = null;

    /// <summary>
    /// Caches the strategy's animator and bodies and snapshots the chunk poses. It also subscribes
    /// Disable to BoardRevealer.RevealBegan, so a board reveal halts whatever this mover is doing.
    /// </summary>
    public void Initialize(MagicChessPieceStrategy magicChessStrategy, ChessPiece piece)
    {
        this.piece = piece;
        magicStrategy = magicChessStrategy;

        animator = magicChessStrategy.Animator;
        SelectionBall.Init();

        body = magicChessStrategy.body;
        staticBody = magicChessStrategy.staticBody;
        fracturedBody = magicChessStrategy.fracturedBody;
        FillChunksTransformData();

        BoardRevealer.RevealBegan += Disable;
    }

    /// <summary>
    /// Takes the static body's current local y as the raised height. Call it while the platform is
    /// at rest.
    /// </summary>
    public void SetOriginalYPosition()
    {
        originalYPosition = staticBody.transform.localPosition.y;
    }

    /// <summary>
    /// Stops coroutines and sounds but leaves the bodies as they are.
    /// </summary>
    public void Disable()
    {
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        Singleton<SoundManager>.Instance.StopSound(turnSoundId);

        // If the strategy object is inactive after a kill, the piece is placed on the killed
        // enemy's square (the enemy's parent local position), keeps its own height and is set
        // upright to match the holder.
        if (!magicStrategy.gameObject.activeSelf && enemyKilled)
        {
            enemyKilled = false;
            piece.transform.localPosition = currentEnemyStrategy.transform.parent.localPosition.SetY(piece.transform.localPosition.y);
            piece.transform.up = ChessPiecesHolder.Instance.transform.up;
        }

        toStop = false;
        SelectionBall.Disable();
        MoveEnded.SafeInvoke();
    }

    /// <summary>
    /// Full reset to the idle look. It re-enables the collider and gravity, shows the static body
    /// at the original height, hides the walking and fractured bodies and returns the chunks to
    /// their saved pose.
    /// </summary>
    public virtual void ResetMover()
    {
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        Singleton<SoundManager>.Instance.StopSound(turnSoundId);
        toStop = false;
        enemyKilled = false;
        currentEnemyStrategy = null;

        // Animator parameters are only cleared while the animator's object is active in the
        // hierarchy.
        if (animator.gameObject.activeInHierarchy)
        {
            animator.SetBool(ANIMATOR_WALKINGTOKILL_BOOL, false);
            animator.SetBool(ANIMATOR_WALKING_BOOL, false);
        }

        piece.Collider.enabled = true;
        piece.GravityForce.enabled = true;

        staticBody.SetActive(true);
        staticBody.transform.localPosition = staticBody.transform.localPosition.SetY(originalYPosition);

        fracturedBody.SetActive(false);
        body.SetActive(false);
        SelectionBall.Disable();
        RestoreFracturedBody();
        MoveEnded.SafeInvoke();
    }

    /// <summary>
    /// Exit path for an aborted or finished sequence. It replaces any running coroutine with
    /// ReturningToIdle.
    /// </summary>
    public void BackToIdle()
    {
        StopAllCoroutines();
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        Singleton<SoundManager>.Instance.StopSound(turnSoundId);
        toStop = false;
        StartCoroutine(ReturningToIdle());
    }

    /// <summary>
    /// Waits 0.3 s before swapping back to the static body and raising the platform.
    /// </summary>
    private IEnumerator ReturningToIdle()
    {
        yield return new WaitForSeconds(0.3f);
        staticBody.SetActive(true);
        body.SetActive(false);
        yield return ShowStaticPlatform();

        // The state is cleared and MoveEnded raised only after the platform has fully risen.
        enemyKilled = false;
        currentEnemyStrategy = null;
        MoveEnded.SafeInvoke();
    }

    public void AttackEnemy(MagicChessPieceStrategy targetEnemy)
    {
        StartEnemyAction(targetEnemy);
    }

    /// <summary>
    /// Real board points use the centred cell position, others the plain conversion.
    /// StartPointAction then replaces y in both cases.
    /// </summary>
    public void MoveToPoint(BoardPoint point)
    {
        if (point.IsReal)
        {
            StartPointAction(Board.BoardToWorldPositionCentered(point));
        }
        else
        {
            StartPointAction(Board.BoardToWorldPosition(point));
        }
    }

    /// <summary>
    /// Hides the selection ball and raises MoveEnded. It does not stop running coroutines.
    /// </summary>
    public void CancelAction()
    {
        SelectionBall.Disable();
        MoveEnded.SafeInvoke();
    }

    #region MOVE_ACTIONS

    /// <summary>
    /// StopAllCoroutines runs first, so a new command replaces any running sequence, platform moves
    /// included.
    /// </summary>
    private void StartEnemyAction(MagicChessPieceStrategy enemy)
    {
        StopAllCoroutines();

        // WasTargetReached compares magicStrategy.CurrentState with WalkingToEnemy to pick the
        // stopping distance.
        piece.Strategies.MagicStrategy.CurrentState = MagicPieceState.WalkingToEnemy;

        currentEnemyStrategy = enemy;
        StartCoroutine(EnemyAction());
    }

    private IEnumerator EnemyAction()
    {
        yield return TurnTo(currentEnemyStrategy.transform.position);

        if (toStop)
        {
            currentEnemyStrategy.Mover.SelectionBall.Disable();
            SelectionBall.Disable();
            BackToIdle();
            yield break;
        }

        yield return HideStaticPlatform();
        staticBody.SetActive(false);
        body.SetActive(true);

        animator.SetBool(ANIMATOR_WALKINGTOKILL_BOOL, true);
        // The enemy's position is recorded before the walk so the code can tell afterwards whether
        // the enemy moved.
        Vector3 oldPosition = currentEnemyStrategy.transform.position;
        yield return GoTo(currentEnemyStrategy.transform.position);

        if (toStop)
        {
            currentEnemyStrategy.Mover.SelectionBall.Disable();
            SelectionBall.Disable();
            animator.SetBool(ANIMATOR_WALKINGTOKILL_BOOL, false);
            BackToIdle();
            yield break;
        }

        currentEnemyStrategy.Mover.SelectionBall.Disable();
        SelectionBall.Disable();

        // The attack is dropped if the enemy moved more than about 0.179 units during the walk
        // (squared 0.032). For example, a move of 0.2 gives 0.04, which is above 0.032, so the
        // piece goes back to idle.
        if ((currentEnemyStrategy.transform.position - oldPosition).sqrMagnitude > 0.032f)
        {
            animator.SetBool(ANIMATOR_WALKINGTOKILL_BOOL, false);
            BackToIdle();
        }
        else
        {
            // The piece turns again to face the enemy's current spot before the strike. Attack
            // only starts the animation, and the kill comes later through KillEnemy.
            yield return TurnTo(currentEnemyStrategy.transform.position);
            Attack();
        }
    }

    private void StartPointAction(Vector3 target)
    {
        StopAllCoroutines();

        piece.Strategies.MagicStrategy.CurrentState = MagicPieceState.WalkingToPoint;
        // The target keeps the piece's own height, so the walk stays level and TurnTo's
        // LookRotation gets no vertical tilt.
        target.y = piece.transform.position.y;

        StartCoroutine(PointAction(target));
    }

    /// <summary>
    /// A completed walk neither restores the static body nor raises MoveEnded here.
    /// </summary>
    private IEnumerator PointAction(Vector3 targetPosition)
    {
        yield return TurnTo(targetPosition);

        if (toStop)
        {
            SelectionBall.Disable();
            BackToIdle();
            yield break;
        }

        yield return HideStaticPlatform();
        staticBody.SetActive(false);
        body.SetActive(true);
        yield return GoTo(targetPosition);

        SelectionBall.Disable();
    }

    private IEnumerator TurnTo(Vector3 targetPosition)
    {
        Vector3 direction = targetPosition - piece.transform.position;
        // The direction includes any height difference between the target and the piece.
        Quaternion targetRotation = Quaternion.LookRotation(direction, piece.transform.up);

        yield return TurnTo(targetRotation);
    }

    /// <summary>
    /// Turns at 100 degrees per second, and the time allowed is the angle divided by 100, so 90°
    /// takes 0.9 s. The do-while runs at least one frame even for a zero angle. The rotation snaps
    /// exactly to the target unless the piece fell.
    /// </summary>
    private IEnumerator TurnTo(Quaternion targetRotation)
    {
        float angle = Quaternion.Angle(piece.transform.rotation, targetRotation);
        float totalTime = angle / 100f;
        float time = 0f;

        turnSoundId = PlayTurnSound();
        toStop = false;

        do
        {
            piece.transform.rotation = Quaternion.RotateTowards(piece.transform.rotation, targetRotation, 100f * Time.deltaTime);

            if (piece.IsFallen)
            {
                toStop = true;
                break;
            }

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        while (time < totalTime);

        if (!toStop)
        {
            piece.transform.rotation = targetRotation;
        }

        Singleton<SoundManager>.Instance.StopSound(turnSoundId);
    }

    /// <summary>
    /// The distance is measured from this object's parent, while the movement is applied to the
    /// piece transform.
    /// </summary>
    protected virtual IEnumerator GoTo(Vector3 targetPosition)
    {
        Vector3 curPosition = piece.transform.position;
        Quaternion startRotation = piece.transform.rotation;
        float time = 0;

        animator.SetBool(ANIMATOR_WALKING_BOOL, true);
        walkingSoundId = PlayWalkSound();

        float startTime = Time.time;
        toStop = false;

        Vector3 distance;

        do
        {
            distance = new Vector3(Mathf.Abs(transform.parent.position.x - targetPosition.x), 0, Mathf.Abs(transform.parent.position.z - targetPosition.z));

            // Each frame the rotation is put back to its value at the start, so the heading stays
            // fixed during the walk.
            piece.transform.rotation = startRotation;
            piece.transform.position = Vector3.MoveTowards(piece.transform.position, targetPosition, Time.deltaTime * MOVE_SPEED);
            DistanceToTargetUpdated?.Invoke(distance.x + distance.z);

            time += Time.deltaTime;
            // Stall check. Every 1.3 s the position is compared with the one sampled 1.3 s
            // earlier, and the walk aborts if the piece moved less than about 0.141 units (squared
            // 0.02). An unblocked walk at MOVE_SPEED covers 0.39 in that time (squared 0.152), so
            // only a blocked walk trips it.
            if (time > 1.3f)
            {
                time = 0;
                Vector3 previousPosition = curPosition;
                curPosition = piece.transform.position;

                if ((curPosition - previousPosition).sqrMagnitude < 0.02f)
                {
                    toStop = true;
                    break;
                }
            }

            if (piece.IsFallen)
            {
                toStop = true;
                break;
            }

            yield return new WaitForEndOfFrame();
        }
        while (!WasTargetReached(distance));

        // Very short walks (under 0.4 s) get an extra 0.25 s pause so the walk animation is
        // visible.
        if (!toStop && Time.time - startTime < 0.4f)
        {
            yield return new WaitForSeconds(0.25f);
        }

        animator.SetBool(ANIMATOR_WALKING_BOOL, false);
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        PlayLastStepSound();
    }

    /// <summary>
    /// Each axis is checked on its own, so the arrival zone is a square, not a circle.
    /// </summary>
    private bool WasTargetReached(Vector3 distance)
    {
        if (magicStrategy.CurrentState == MagicPieceState.WalkingToEnemy)
        {
            return distance.x <= ATTACK_DISTANCE && distance.z <= ATTACK_DISTANCE;
        }

        return distance.x <= MOVING_PRECISION && distance.z <= MOVING_PRECISION;
    }

    /// <summary>
    /// With 3 vectors the index is 0 to 2, which fires attack_1 to attack_3. The integer
    /// Random.Range excludes its maximum, so each axis gets -15 to 14 degrees of jitter.
    /// </summary>
    private void Attack()
    {
        int vectorIndex = UnityEngine.Random.Range(0, attackForceVectors.Count);
        currentForceDirection = Quaternion.Euler(UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(-15, 15)) * attackForceVectors[vectorIndex];

        string paramName = $"{ANIMATOR_ATTACK_TRIGGER}_{vectorIndex + 1}";
        animator.SetTrigger(paramName);
        PlayAttackSound();
    }

    /// <summary>
    /// Rotates the attack force from the piece's frame: vectors along Vector3.back end up along the
    /// piece's forward, so the enemy is knocked away from the attacker.
    /// </summary>
    public void KillEnemy()
    {
        enemyKilled = true;
        currentEnemyStrategy.Die((Quaternion.FromToRotation(Vector3.back, piece.transform.forward) * currentForceDirection));
    }

    /// <summary>
    /// After the strike the piece walks to the enemy's square (its parent position).
    /// StartPointAction sets WalkingToPoint, so the walk uses the tight stopping distance.
    /// </summary>
    public void StrikeFinished()
    {
        animator.SetBool(ANIMATOR_WALKINGTOKILL_BOOL, false);
        if (currentEnemyStrategy != null)
        {
            StartPointAction(currentEnemyStrategy.transform.parent.position);
        }
    }

    #endregion

    /// <summary>
    /// The force is scaled by 12. The piece's own collider and gravity are switched off so that
    /// only the chunks move, and the freeze coroutine is restarted.
    /// </summary>
    public void Die(Vector3 force)
    {
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        Singleton<SoundManager>.Instance.StopSound(turnSoundId);
        PlayDieSound();

        piece.TrySetKinematic(true);
        piece.Collider.enabled = false;
        piece.GravityForce.enabled = false;

        staticBody.SetActive(false);
        SmashFracturedBody(force * 12f);

        this.SafeStopCoroutine(ref makeKinematicWithDelayCoroutine);
        makeKinematicWithDelayCoroutine = StartCoroutine(MakeChunksKinematicWithDelay());
    }

    /// <summary>
    /// Hides all three bodies without any smash. Physics is only switched off when magicSetActive
    /// is true.
    /// </summary>
    public void LoadAsDead(bool magicSetActive)
    {
        Singleton<SoundManager>.Instance.StopSound(walkingSoundId);
        Singleton<SoundManager>.Instance.StopSound(turnSoundId);

        if (magicSetActive)
        {
            piece.TrySetKinematic(true);
            piece.Collider.enabled = false;
            piece.GravityForce.enabled = false;
        }

        staticBody.SetActive(false);
        fracturedBody.SetActive(false);
        body.SetActive(false);
    }

    private IEnumerator ShowStaticPlatform()
    {
        // A running platform move is stopped first so two moves don't fight. Yielding the started
        // coroutine waits until it finishes.
        this.SafeStopCoroutine(ref platformMovingCoroutine);

        Vector3 targetPosition = staticBody.transform.localPosition.SetY(originalYPosition);
        yield return platformMovingCoroutine = StartCoroutine(MovePlatform(targetPosition));
    }

    private IEnumerator HideStaticPlatform()
    {
        this.SafeStopCoroutine(ref platformMovingCoroutine);

        Vector3 targetPosition = staticBody.transform.localPosition.SetY(originalYPosition - PLATFORM_OFFSET);
        yield return platformMovingCoroutine = StartCoroutine(MovePlatform(targetPosition));
    }

    /// <summary>
    /// Moves 0.03 per frame whatever the frame time, so a 0.6 drop takes 20 frames. At the end it
    /// snaps and lines the walking body's local y up with the platform.
    /// </summary>
    private IEnumerator MovePlatform(Vector3 targetPosition)
    {
        while (Mathf.Abs(targetPosition.y - staticBody.transform.localPosition.y) > PLATFORM_MOVING_PRECISION)
        {
            staticBody.transform.localPosition = Vector3.MoveTowards(staticBody.transform.localPosition, targetPosition, PLATFORM_MOVING_PRECISION);
            yield return new WaitForEndOfFrame();
        }

        staticBody.transform.localPosition = targetPosition;
        body.transform.localPosition = body.transform.localPosition.SetY(targetPosition.y);
    }

    private void FillChunksTransformData()
    {
        // Passing true to GetComponentsInChildren also collects chunks on inactive objects, so
        // this works while the fractured body is hidden.
        fracturedBodyChunks = fracturedBody.GetComponentsInChildren<Rigidbody>(true);
        chunksOriginalPosition = new Vector3[fracturedBodyChunks.Length];
        chunksOriginalRotation = new Quaternion[fracturedBodyChunks.Length];

        for (int i = 0; i < fracturedBodyChunks.Length; i++)
        {
            chunksOriginalPosition[i] = fracturedBodyChunks[i].transform.localPosition;
            chunksOriginalRotation[i] = fracturedBodyChunks[i].transform.localRotation;
        }
    }

    private void RestoreFracturedBody()
    {
        // The pending freeze is stopped first so it cannot change the chunks after they are
        // restored.
        this.SafeStopCoroutine(ref makeKinematicWithDelayCoroutine);

        for (int i = 0; i < fracturedBodyChunks.Length; i++)
        {
            fracturedBodyChunks[i].useGravity = false;
            fracturedBodyChunks[i].isKinematic = true;
            fracturedBodyChunks[i].gameObject.layer = 13;
            fracturedBodyChunks[i].transform.localPosition = chunksOriginalPosition[i];
            fracturedBodyChunks[i].transform.localRotation = chunksOriginalRotation[i];
        }
    }

    private void SmashFracturedBody(Vector3 force)
    {
        piece.GravityForce.enabled = false;
        fracturedBody.gameObject.SetActive(true);

        // Other active magic pieces are made kinematic while chunks fly, and
        // MakeChunksKinematicWithDelay makes them non-kinematic again 0.6 s later.
        foreach (var chesspiece in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (chesspiece != piece && chesspiece.Strategies.MagicStrategy.IsActive)
                chesspiece.TrySetKinematic(true);
        }

        foreach (Rigidbody rb in fracturedBodyChunks)
        {
            rb.gameObject.layer = 14;
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.AddForce(force);
        }
    }

    private IEnumerator MakeChunksKinematicWithDelay()
    {
        // Chunks stay on the flying layer for 0.6 s, then settle for another 1.4 s before freezing.
        yield return new WaitForSeconds(0.6f);

        foreach (Rigidbody rb in fracturedBodyChunks)
        {
            rb.gameObject.layer = 13;
        }

        foreach (var chesspiece in ChessPiecesHolder.Instance.Controllers.Values)
        {
            if (chesspiece != piece && chesspiece.Strategies.MagicStrategy.IsActive)
                chesspiece.TrySetKinematic(false);
        }

        yield return new WaitForSeconds(1.4f);

        // After the chunks have settled they are frozen in place with no drag and no gravity.
        foreach (Rigidbody rb in fracturedBodyChunks)
        {
            rb.isKinematic = true;
            rb.drag = 0;
            rb.angularDrag = 0;
            rb.useGravity = false;
        }
    }

    /// <summary>
    /// Virtual sound hooks that subclasses can override. Looping sounds return their handle for
    /// StopSound, and one-shot sounds return -1.
    /// </summary>
    protected virtual int PlayWalkSound()
    {
        return Singleton<SoundManager>.Instance.StartSound(SoundType.ChessWalk, true, transform);
    }

    protected virtual int PlayLastStepSound()
    {
        return Singleton<SoundManager>.Instance.StartSound(SoundType.ChessLastStep, false, transform);
    }

    protected virtual int PlayTurnSound()
    {
        return Singleton<SoundManager>.Instance.StartSound(SoundType.ChessTurn, true, transform);
    }

    protected virtual int PlayAttackSound()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessAttack, transform, IntensityLevel.Medium);
        return -1;
    }

    protected virtual int PlayDieSound()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessDie, transform, IntensityLevel.Medium);
        return -1;
    }
}

/*
 * Drives one physical chess piece. Each frame it tracks speed and tilt. Once the reveal has ended
 * and the pieces are ready, it raycasts for the board surface and lifts the piece back onto it if
 * it has sunk. TrySetupCurrentPoint registers the piece's square on the shared Board, and the
 * square is cleared while a player card holds the piece. Collisions and triggers with the local
 * player's card, the board and other pieces drive picking up, placing and capturing, and the
 * card's calls do the actual transfer. Attach and Detach update the card link and hand off to the
 * current strategy.
 */
using System.Collections;
using System.Collections.Generic;
using Scripts.Extensions;
using UnityEngine;

public class ChessPiece : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Surface height used when the raycast finds nothing. It is also the tolerance below the
    /// surface before a sunken piece is lifted back up.
    /// </summary>
    private const float DEFAULT_SURFACE_Y = 0.01f;

    /// <summary>
    /// Layer mask passed to the surface raycast; only colliders on its layers can be hit.
    /// </summary>
    private const int SURFACE_MASK = 73465856;

    #endregion

    #region Controller state values and checks

    public int chessUID;
    public ChessColor chessColor;

    public ChessType chessType;

    private Coroutine attachIfBeatenCoroutine;

    /// <summary>
    /// canDetachFromCard is cleared on attach and set again by an enableDetach trigger, so a held
    /// piece cannot be placed until it has met such a trigger. canAttachToCard blocks re-grabbing
    /// from attach until after detach.
    /// </summary>
    private bool initialized, canDetachFromCard, storedKinematicState;
    private bool canAttachToCard = true;
    public Renderer[] AllRenderers { get; private set; }
    public Renderer DefaultRenderer { get; private set; }
    public Rigidbody Rigidbody { get; private set; }
    public ParentRelativeForce GravityForce { get; private set; }
    public MeshFilter MeshFilter { get; private set; }
    public MeshCollider Collider { get; private set; }
    public PawnModeComponent PawnMode { get; private set; }
    public SpeedTracker SpeedTracker { get; private set; }
    public StrategiesHolder Strategies { get; private set; }
    public ChessPieceNetworkSync NetworkSync { get; private set; }
    public Transform DefaultParent { get; private set; }
    public Vector3 DefaultPosition { get; private set; }
    public Quaternion DefaultRotation { get; private set; }
    public Vector3 ModeDefaultPosition { get; set; }
    public BoardPoint CurrentPoint { get; private set; }
    public bool InContactWithBoard { get; private set; }
    public bool HaveSurface { get; private set; }
    public float SurfaceY { get; private set; }
    public float AttachedToCardTime { get; private set; }
    public PlayerCard CardAttachedTo { get; private set; }
    /// <summary>
    /// A card link counts only while the card names this piece as its held or captured piece.
    /// </summary>
    public bool IsAttachedToCard => CardAttachedTo != null && (CardAttachedTo.CurrentPiece == this || CardAttachedTo.BeatenPiece == this);
    /// <summary>
    /// Measured against the holder's up axis, so tilting the whole board does not count as fallen;
    /// the threshold is 25 degrees.
    /// </summary>
    public bool IsFallen => Vector3.Angle(transform.up, ChessPiecesHolder.Instance.transform.up) > 25;
    public bool ReadyToAttach => !IsAttachedToCard && canAttachToCard;

    /// <summary>
    /// Seconds spent fallen without a break; reset to zero on any upright frame. Capture checks
    /// require it to be below 0.5 s.
    /// </summary>
    private float fallenTime = 0;
    
    /// <summary>
    /// Setting this also activates or deactivates the GameObject, and a held piece is placed first.
    /// </summary>
    public bool ActiveInCurrentMode {
        get { return activeInCurrentMode;}
        set {
            activeInCurrentMode = value; 
            SetActive(activeInCurrentMode);
        }
    }

    private bool activeInCurrentMode = true;
    #endregion

    #region Setup

    private void Awake()
    {
        // Init may already have been called from outside before Awake; the flag stops a second
        // run.
        if (!initialized) Init();
    }

    private void OnEnable()
    {
        // Each re-enable allows grabbing again, because a delayed re-enable coroutine stops when
        // the object goes inactive.
        canAttachToCard = true;
    }

    public void Init()
    {
        initialized = true;

        DefaultParent = transform.parent;
        // Snaps the piece horizontally to the centre of its scene square, keeping its height,
        // before the default pose is recorded.
        transform.position = Board.BoardToWorldPositionCentered(Board.LocalToBoardPoint(transform.localPosition))
            .SetY(transform.position.y);
        DefaultPosition = transform.localPosition;
        DefaultRotation = transform.localRotation;
        ModeDefaultPosition = DefaultPosition;
        InContactWithBoard = true;

        Collider = GetComponent<MeshCollider>();
        Rigidbody = GetComponent<Rigidbody>();
        GravityForce = GetComponent<ParentRelativeForce>();

        SpeedTracker = new SpeedTracker(transform);
        
        PawnMode = GetComponent<PawnModeComponent>();

        Strategies = GetComponent<StrategiesHolder>();
        NetworkSync = GetComponent<ChessPieceNetworkSync>();

        // Strategies are initialised before the default strategy's renderer and mesh filter are
        // read.
        Strategies.InitAll(this);
        AllRenderers = GetComponentsInChildren<Renderer>(true);
        DefaultRenderer = Strategies.DefaultStrategy.GetComponent<Renderer>();
        MeshFilter = Strategies.DefaultStrategy.GetComponent<MeshFilter>();
    }

    #endregion

    #region Control

    void Update()
    {
        // Speed is tracked every frame whatever the state, so collision sound levels and capture
        // speed checks stay current.
        SpeedTracker.TrackSpeed(Time.deltaTime);

        if (ChessPiecesRevealController.ChessRevealEnded && Singleton<ChessPiecesHolder>.Instance.PiecesAreReady)
        {
            SurfaceY = GetSurfaceY();

            // Held and kinematic pieces are skipped. Example: with SurfaceY 0.05, a piece at 0.035
            // is below 0.04, so it is lifted to 0.05. With no surface, SurfaceY is 0.01 and only
            // pieces below 0 are lifted.
            if (!IsAttachedToCard && !Rigidbody.isKinematic && transform.position.y < SurfaceY - DEFAULT_SURFACE_Y)
                transform.position = transform.position.SetY(SurfaceY);
        }
            
            
        if (IsAttachedToCard) 
            AttachedToCardTime += Time.deltaTime;

        if (IsFallen)
        {
            fallenTime += Time.deltaTime;
        }
        else
        {
            fallenTime = 0;
        }
    }

    private float GetSurfaceY(float verticalOffset = 0.2f, float distance = 0.5f)
    {
        // On a visible board a fallen piece casts straight down in world space from 0.1 higher and
        // can hit triggers. Otherwise the ray runs along the piece's own down axis and ignores
        // triggers.
        bool interactWithTrigger = ChessboardTrackingHandler.Instance.IsVisible && IsFallen;
        Vector3 startPosition = transform.position + transform.up * verticalOffset;
        Vector3 direction = -transform.up;

        if (interactWithTrigger)
        {
            startPosition += Vector3.up * 0.1f;
            direction = Vector3.down;
        }
        
        if (Physics.Raycast(startPosition, direction, out RaycastHit hit, distance, SURFACE_MASK,
            interactWithTrigger ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore))
        {
            // A hit on the tracked board while it is hidden counts as no surface.
            bool hiddenBoardHit = !ChessboardTrackingHandler.Instance.IsVisible &&
                                  hit.transform.IsChildOf(ChessboardTrackingHandler.Instance.transform);
            if (!hiddenBoardHit)
            {
                if (hit.collider.CompareTag("chessBoard") ||
                    hit.collider.CompareTag("gameBoard"))
                {
                    HaveSurface = true;
                    return hit.point.y;
                }
                else Debug.LogWarning("Wrong hit object : " + hit.collider.name + " tag: " + hit.collider.tag);
            }
        }

        // A miss, a hidden-board hit or a wrongly tagged hit all end here with the default height.
        HaveSurface = false;
        return DEFAULT_SURFACE_Y;
    }

    /// <summary>
    /// Uses a longer ray that starts one unit above along the piece's up axis, for a piece that may
    /// be well off the surface.
    /// </summary>
    public void ForceUpdateSurfaceY() => SurfaceY = GetSurfaceY(1, 2);

    public void TrySetupCurrentPoint()
    {
        if (IsAttachedToCard)
            RemoveCurrentPoint();
        else
            TrySetupCurrentAttachedPoint();
    }

    private void TrySetupCurrentAttachedPoint()
    {
        // A piece whose strategy is inactive, such as a dead magic piece, or that is hidden in the
        // current mode holds no square.
        if (!Strategies.CurrentStrategy.IsActive || !ActiveInCurrentMode)
        {
            RemoveCurrentPoint();
            return;
        }
        
        // Accepts a piece under its default parent with local height between -3 and 4, or any
        // piece within 0.15 of world height zero. The square then comes from the local or the
        // world position. Any other piece gets UNREAL_POINT, which is still registered.
        if ((transform.parent == DefaultParent && transform.localPosition.y.InsideRange(-3, 4)) ||
            transform.position.y.InsideRange(-0.15f, 0.15f))
        {
            SetCustomCurrentPoint(transform.parent == DefaultParent
                ? Board.LocalToBoardPoint(transform.localPosition)
                : Board.WorldToBoardPoint(transform.position));
        }
        else SetCustomCurrentPoint(BoardPoint.UNREAL_POINT);
    }

    public void SetCustomCurrentPoint(BoardPoint point)
    {
        // The old registration is cleared first, so a piece is never entered on two squares.
        RemoveCurrentPoint();
        CurrentPoint = point;
        Board.SetPieceOnBoard(CurrentPoint, this);
    }

    public void RemoveCurrentPoint()
    {
        if (CurrentPoint == null) return;

        // Clears the entry only if the board still maps that square to this piece. If another
        // piece has taken the square, the board entry and CurrentPoint both stay as they are.
        if (Board.GetPieceOnBoard(CurrentPoint) == this)
        {
            Board.RemovePieceOnBoard(CurrentPoint);
            CurrentPoint = null;
        }
    }

    #endregion

    #region Collisions

    void OnCollisionEnter(Collision collision)
    {
        if (!Singleton<ChessPiecesHolder>.Instance.PiecesAreReady) return;

        IntensityLevel speedLevel = SpeedTracker.GetSpeedLevel();

        // Board and table contacts both count as touching the board; the sound level comes from
        // the speed at impact.
        if (collision.collider.CompareTag("chessBoard"))
        {
            InContactWithBoard = true;
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessCollidedWithBoard, transform, speedLevel);
        }
        else if (collision.collider.CompareTag("enableDetach"))
        {
            InContactWithBoard = true;
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessCollidedWithTable, transform, speedLevel);
        }
        else if (collision.collider.CompareTag("ChessPiece"))
        {
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessCollidedWithChess, transform, speedLevel);

            // Only a placeable piece held on the local card starts a capture check. The hit piece
            // is found by its collider's GameObject name, which is its dictionary key, and it then
            // checks the capture from its own side.
            if (IsAttachedToCard && CardAttachedTo.IsLocal && Strategies.CurrentStrategy.CanBePlaced)
            {
                var chessPieceController = Singleton<ChessPiecesHolder>.Instance.Controllers[collision.collider.name];
                chessPieceController.OnCollisionStartWithAttachedPiece(this);
                VibrationManager.Vibrate(15, false);
            }
        }
    }

    void OnCollisionExit(Collision collision)
    {
        // Leaving the table clears contact only once the pieces are ready, unlike leaving the
        // board.
        if (collision.collider.CompareTag("chessBoard")) InContactWithBoard = false;

        else if (collision.collider.CompareTag("enableDetach") && Singleton<ChessPiecesHolder>.Instance.PiecesAreReady)
            InContactWithBoard = false;

        if (collision.collider.CompareTag("ChessPiece"))
        {
            ChessPiece chessPieceController = Singleton<ChessPiecesHolder>.Instance.Controllers[collision.collider.name];

            // Here this piece is the one hit, and the other is held on the local card in a
            // placeable state. A same-colour hit never captures, and a card that already has a
            // captured piece cannot take another. If the pieces are within 0.5 units, TiltChecker
            // decides after a short delay whether this piece was knocked over.
            if (chessPieceController.IsAttachedToCard && chessPieceController.CardAttachedTo.IsLocal
                && chessPieceController.Strategies.CurrentStrategy.CanBePlaced
                && PlayerCard.Local.CurrentPiece != null && Strategies.CurrentStrategy is DefaultChessPieceStrategy)
            {
                if (chessPieceController.chessColor == chessColor) return;

                if (chessPieceController.IsAttachedToCard &&
                    chessPieceController.CardAttachedTo.BeatenPiece == null)
                {
                    if ((transform.position - chessPieceController.transform.position).magnitude < 0.5f)
                        StartCoroutine(TiltChecker(chessPieceController));
                }
            }
        }
    }

    /// <summary>
    /// Waits 0.1 s for the piece to tip. It is captured only if tilted past 25 degrees and fallen
    /// for less than 0.5 s, so a piece already lying down is not captured again, and only while
    /// the attacker is still held.
    /// </summary>
    IEnumerator TiltChecker(ChessPiece chessPiece)
    {
        yield return new WaitForSeconds(0.1f);
        var tiltAngle = GetTiltAngle();
        if (tiltAngle > 25 && fallenTime < 0.5f && chessPiece.IsAttachedToCard)
            chessPiece.CardAttachedTo.CallTakeBeatenPiece(this);
    }

    /// <summary>
    /// Runs on the piece that was hit. It must be of the other colour and moving at Light speed level
    /// or slower.
    /// </summary>
    private void OnCollisionStartWithAttachedPiece(ChessPiece other)
    {
        // The held piece calls this on the piece it hit, passing itself.
        if (PlayerCard.Local.CurrentPiece != null && Strategies.CurrentStrategy is DefaultChessPieceStrategy)
        {
            var speedLevel = SpeedTracker.GetSpeedLevel();

            // Only a piece of the other colour that was moving at Light speed level or slower can
            // be captured this way.
            if (other.chessColor == chessColor || speedLevel > IntensityLevel.Light) return;

            AttachIfBeaten(other);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!Singleton<ChessPiecesHolder>.Instance.PiecesAreReady || !Singleton<SkinsController>.Instance.IsSkinChangeEnded) return;

        if (other.CompareTag("playerCard"))
        {
            // Only the local player's card can grab. The piece must be free and past its
            // post-detach delay, and the strategies must be ready.
            if (ReadyToAttach && Singleton<StrategiesController>.Instance.IsReady &&
                other.transform.IsChildOf(PlayerCard.Local.transform))
            {
                PlayerCard.Local.CallTryTakePiece(this);
            }
        }
        
        else if (other.gameObject.CompareTag("enableDetach"))
        {
            InContactWithBoard = true;
            // Meeting an enableDetach trigger is what re-arms placing for a held piece.
            if (IsAttachedToCard) canDetachFromCard = true;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!Singleton<ChessPiecesHolder>.Instance.PiecesAreReady) return;

        if (other.gameObject.CompareTag("gameBoard"))
        {
            InContactWithBoard = true;
            // Placing needs all of these: detach permission from an enableDetach trigger, a local
            // card, a placeable strategy, and no pick in progress on the card's joint.
            if (IsAttachedToCard && canDetachFromCard && CardAttachedTo.IsLocal
                                                      && Strategies.CurrentStrategy.CanBePlaced &&
                                                      !CardAttachedTo.Components.ChessJoint.IsPicking)
                CardAttachedTo.CallTryPlacePiece(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("enableDetach"))
        {
            InContactWithBoard = false;
            if (IsAttachedToCard) canDetachFromCard = true;
        }
    }

    #endregion

    #region Attach and Detach

    /// <summary>
    /// Blocks re-grabbing and placing, and clears the square, so a held piece occupies none.
    /// </summary>
    public void SetPlayerCard(PlayerCard card)
    {
        CardAttachedTo = card;
        canAttachToCard = false;
        canDetachFromCard = false;
        RemoveCurrentPoint();
    }

    public void ResetPlayerCard()
    {
        CardAttachedTo = null;
        canAttachToCard = true;
        canDetachFromCard = true;
    }

    public void Attach(PlayerCard card)
    {
        SetPlayerCard(card);

        Strategies.CurrentStrategy.Attach(card);
        AttachedToCardTime = 0;
    }

    public void Detach(PlayerCard card)
    {
        // Re-grabbing is allowed again after 0.25 s, so the piece is not picked straight back up.
        // An inactive object cannot run the coroutine, so in that case it is allowed at once.
        if (gameObject.activeInHierarchy) StartCoroutine(AllowAttachingWithDelay());
        else canAttachToCard = true;

        // This variant does not check IsAttachedToCard, which is still true here. The landing
        // square is registered before the strategy detaches.
        TrySetupCurrentAttachedPoint();

        Strategies.CurrentStrategy.Detach(card);
        CardAttachedTo = null;
    }
    
    private IEnumerator AllowAttachingWithDelay()
    {
        yield return new WaitForSeconds(0.25f);
        
        canAttachToCard = true;
    }

    #endregion

    #region BeatMe

    /// <summary>
    /// Runs on the hit piece, with the held attacker as other. Example: an attacker 0.3 units away,
    /// moving at 0.5 and tilted 10 degrees, captures a piece that has been fallen for under 0.5 s.
    /// At speed 0.2 or a 30 degree tilt nothing happens.
    /// </summary>
    private void AttachIfBeaten(ChessPiece other)
    {
        if (other.IsAttachedToCard && other.CardAttachedTo.BeatenPiece == null)
        {
            if ((transform.position - other.transform.position).magnitude < 0.5f)
            {
                var speed = other.SpeedTracker.Speed;

                if (speed > 0.3f && other.GetTiltAngle() < 20 && fallenTime < 0.5f)
                {
                    other.CardAttachedTo.CallTakeBeatenPiece(this);
                }
            }
        }
    }

    #endregion

    #region Management

    /// <summary>
    /// Freezing always succeeds. Unfreezing is refused before the pieces are ready, while the piece
    /// is held, or while the board is not visible, so the piece can stay kinematic.
    /// </summary>
    public void TrySetKinematic(bool toEnable)
    {
        if (toEnable)
        {
            Rigidbody.isKinematic = true;
        }
        else if (Singleton<ChessPiecesHolder>.Instance.PiecesAreReady && !IsAttachedToCard &&
                 ChessboardTrackingHandler.Instance.IsVisible)
        {
            Rigidbody.isKinematic = false;
        }
    }


    void SetActive(bool toEnable)
    {
        // A held piece is placed through its card before it is deactivated.
        if (!toEnable && IsAttachedToCard) CardAttachedTo.CallPlacePiece(this);

        gameObject.SetActive(toEnable);
    }

    public void ResetPiece()
    {
        // A held piece is left where it is.
        if (IsAttachedToCard) return;

        transform.parent = DefaultParent;
        // The mode's default position is snapped to its square centre, keeping the stored height.
        transform.localPosition = Board.BoardToLocalPositionCentered(Board.LocalToBoardPoint(ModeDefaultPosition)).SetY(ModeDefaultPosition.y);
        transform.localRotation = DefaultRotation;

        // The square is registered from the restored pose; then velocities are cleared and physics
        // is released.
        TrySetupCurrentPoint();

        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;
        TrySetKinematic(false);

        Collider.enabled = true;
        GravityForce.enabled = true;

        Strategies.ResetAll();
    }

    #endregion

    #region Board Data

    public ChessPieceData ToChessData()
    {
        return new ChessPieceData(this);
    }

    public void FromChessData(ChessPieceData pieceData)
    {
        // The pose and activation are set first so the square is computed from the loaded
        // position and activation.
        transform.localPosition = pieceData.position;
        transform.localRotation = pieceData.rotation;
        ActiveInCurrentMode = pieceData.activeInCurrentMode;
        TrySetupCurrentPoint();
        


        // A live piece has its magic strategy reset. A dead piece is loaded as dead only if that
        // strategy is still active, so a magic piece that is already dead is left untouched.
        if (!pieceData.isDead)
            Strategies.MagicStrategy.ResetStrategy();
        else if (Strategies.MagicStrategy.IsActive)
            Strategies.MagicStrategy.LoadAsDead();
    }

    #endregion

    #region SetMeshFilter

    public void SetMeshFilter(MeshFilter meshFilter)
        => MeshFilter = meshFilter;

    #endregion
    
    /// <summary>
    /// Measured against world up, unlike IsFallen, which uses the holder's axis.
    /// </summary>
    public float GetTiltAngle()
        => Vector3.Angle(transform.up, Vector3.up);
    
}

/*
 * Holds one player card's piece state and links it to the other cards. Awake sets the static
 * Local, Remote or RemoteSpare from serialized flags and pairs the local card with a remote card
 * through Other. Actions are split into Call* methods, which check gates such as CanInteract and
 * tracking visibility and then forward to Components.Logic, and *Internal methods, which change
 * CurrentPiece, BeatenPiece and the grabber collider and raise the static events. CanInteract is a
 * timestamp: setting it to false starts a 0.75 s delay, and setting it to true clears it.
 */
using Scripts.Extensions;
using UnityEngine;

public class PlayerCard : Photon.MonoBehaviour
{
    /// <summary>
    /// Each event passes the card's IsLocal flag and the piece.
    /// </summary>
    public static event System.Action<bool, ChessPiece> PieceAttached;
    public static event System.Action<bool, ChessPiece> PieceDetached;
    public static event System.Action<bool, ChessPiece> BeatenPieceDetached;

    public static PlayerCard Local { get; private set; }
    public static PlayerCard Remote { get; private set; }
    public static PlayerCard RemoteSpare { get; private set; }

    /// <summary>
    /// Shared by all cards: whichever card's Update ran its activity check last decides the value.
    /// </summary>
    public static bool IsPlayerActive { get; private set; }

    public PlayerCard Other { get; private set; }

    [SerializeField] private bool isLocal;
    [SerializeField] private bool isSpare;

    public bool IsLocal { get { return isLocal; } }
    public bool IsSpareRemoteCard { get { return isSpare; } }

    public ChessPiece CurrentPiece { get; set; }
    public ChessPiece BeatenPiece { get; set; }

    public PlayerCardComponents Components { get; private set; }

    public bool IsNetwork
    {
        get { return Components.Logic is NetworkPlayerCardLogic; }
    }

    private const float INTERACTION_DELAY = .75f;
    private float lastInteractionTime = 0;

    public bool CanInteract
    {
        // Set to false at t = 10, it reads false until t passes 10.75; set to true, it stores 0,
        // so it reads true once Time.time exceeds 0.75.
        get { return Time.time - lastInteractionTime > INTERACTION_DELAY; }
        set { lastInteractionTime = value ? 0 : Time.time; }
    }

    private const float CHECK_ACTIVITY_TIME = 1f;
    private Vector3 lastCheckedPosition = new Vector3();
    private float lastCheckActivityTime = 0;

    private void Awake()
    {
        Components = GetComponent<PlayerCardComponents>();
        Components.Init();

        if (IsLocal)
        {
            Local = this;

            // Whichever card of a pair wakes second links both; when the spare wakes after Remote,
            // Remote.Other is pointed at the spare.
            if (Remote != null && Other == null)
            {
                Other = Remote;
                Remote.Other = this;
            }
        }
        else if (isSpare)
        {
            RemoteSpare = this;

            if (Remote != null && Other == null)
            {
                Other = Remote;
                Remote.Other = this;
            }
        }
        else
        {
            Remote = this;

            if (Local != null && Other == null)
            {
                Other = Local;
                Local.Other = this;
            }
        }

        if (IsSpareRemoteCard)
        {
            NetworkController.SpectatorJoinedToRoom += OnSpectatorJoinedToRoom;

            // The spare card starts inactive; the static event subscription stays live while it is
            // inactive and re-activates it only when this client is a spectator.
            gameObject.SetActive(false);
        }
    }

    private void OnSpectatorJoinedToRoom()
    {
        if (NetworkController.IsPlayerSpectator)
        {
            gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (Time.time - lastCheckActivityTime > CHECK_ACTIVITY_TIME)
        {
            // Movement over 0.05 units since the last check (about 1 s earlier) counts as active;
            // 0.03 units gives false.
            IsPlayerActive = GetCoveredDistance() > .05f;

            lastCheckActivityTime = Time.time;
        }
    }

    public void ConvertToRemote_Editor()
    {
        // An exception stops the conversion before isLocal is changed, but any components
        // destroyed before the failure stay destroyed.
        try
        {
            DestroyImmediate(GetComponent<ShakeChecker>());
            DestroyImmediate(GetComponent<PlayerCardLogic>());
            DestroyImmediate(GetComponent<GlobalCalls>());

            var vibrations = GetComponentInChildren<PlayerCardVibrations>();

            DestroyImmediate(vibrations.GetComponent<Rigidbody>());
            DestroyImmediate(vibrations);

            DestroyImmediate(GetComponentInChildren<CardTooltip>().gameObject);
            DestroyImmediate(Components.GrabberCollider.gameObject);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Couldn't convert card to remote type. Exception: " + e.Message);
            return;
        }

        isLocal = false;

        Debug.Log(gameObject.name + " converted to remote card");
    }

    private void Start()
    {
        if (!IsLocal)
        {
            return;
        }

        // Only the local card uses the grabber collider: it is disabled while the board reveal
        // runs and re-enabled after the delayed reveal end.
        Components.GrabberCollider.enabled = true;

        BoardRevealer.RevealBegan += OnBoardRevealBegan;
        BoardRevealer.RevealEndedDelayed += OnBoardRevealEndedDelayed;
    }

    private void OnDestroy()
    {
        BoardRevealer.RevealBegan -= OnBoardRevealBegan;
        BoardRevealer.RevealEndedDelayed -= OnBoardRevealEndedDelayed;
        NetworkController.SpectatorJoinedToRoom -= OnSpectatorJoinedToRoom;
    }

    private void OnBoardRevealBegan()
    {
        Components.GrabberCollider.enabled = false;
    }

    private void OnBoardRevealEndedDelayed()
    {
        Components.GrabberCollider.enabled = true;
    }

    public void CallTryTakePiece(ChessPiece piece)
    {
        if (CanInteract && ManipulatorTrackingHandler.Instance.IsVisible && ChessboardTrackingHandler.Instance.IsVisible)
        {
            CanInteract = false;

            Components.Logic.CallTakePiece(piece);
        }
    }

    public void TakePieceInternal(ChessPiece piece)
    {
        // Before taking a piece, a different held piece or a piece still in the joint is placed,
        // and then the take continues. If the other card holds this piece instead, it is only
        // asked to place it, and this call takes nothing.
        if (CurrentPiece != null && CurrentPiece != piece)
        {
            PlacePieceInternal(CurrentPiece);
        }
        else if (Components.ChessJoint.CurrentPiece != null)
        {
            PlacePieceInternal(Components.ChessJoint.CurrentPiece);
        }
        else if (piece.CardAttachedTo == Other)
        {
            Other.CallPlacePiece(piece);

            return;
        }

        BeatenPiece = null;
        CurrentPiece = piece;

        if (IsLocal)
        {
            // The local grabber collider stays off while a piece is held; PlacePieceInternal turns
            // it back on.
            Components.GrabberCollider.enabled = false;
        }

        PieceAttached.SafeInvoke(IsLocal, piece);

        piece.Attach(this);
    }

    public void CallTakeBeatenPiece(ChessPiece piece)
    {
        Components.Logic.CallTakeBeatenPiece(piece);
    }

    public void TakeBeatenPieceInternal(ChessPiece piece)
    {
        // Replacing a beaten piece first disconnects the old one from the joint.
        if (BeatenPiece != null)
        {
            Components.ChessJoint.DisconnectBeatenPiece(BeatenPiece);
            BeatenPiece = null;
        }

        BeatenPiece = piece;
        Components.ChessJoint.ConnectBeatenPiece(piece);

        BeatenPiece.SetPlayerCard(this);
    }

    /// <summary>
    /// Started by PlacePieceInternal while a beaten piece waits. Its collider is off for 0.5 s, and
    /// then it is taken as the regular piece, which clears BeatenPiece.
    /// </summary>
    private System.Collections.IEnumerator TakeBeatenPieceAsRegular()
    {
        BeatenPiece.Collider.enabled = false;

        yield return new WaitForSeconds(.5f);
        
        BeatenPiece.Collider.enabled = true;

        TakePieceInternal(BeatenPiece);
    }

    public void GrabberAttach()
    {
        Components.Strategies.CurrentStrategy.AttachPiece(CurrentPiece);
    }

    /// <summary>
    /// Any type other than Default uses the magic grabber.
    /// </summary>
    public void GrabberAttach(StrategyType type)
    {
        if (type == StrategyType.Default)
        {
            Components.Strategies.defaultGrabber.AttachPiece(CurrentPiece);
        }
        else
        {
            Components.Strategies.magicGrabber.AttachPiece(CurrentPiece);
        }
    }

    public void CallTryPlacePiece(ChessPiece piece)
    {
        if (CanInteract && ManipulatorTrackingHandler.Instance.IsVisible && ChessboardTrackingHandler.Instance.IsVisible
            && !BoardRevealer.InTransition)
        {
            CallPlacePiece(piece);
        }
    }

    public void CallPlacePiece(ChessPiece piece)
    {
        // Unlike CallTryPlacePiece, this skips all gates but still stamps the interaction delay;
        // TakePieceInternal calls it on the other card.
        CanInteract = false;

        Components.Logic.CallPlacePiece(piece);
    }

    public void PlacePieceInternal(ChessPiece piece)
    {
        // A mismatch or an unattached piece logs an error when something is held, but the piece is
        // still detached; only a null piece stops here.
        if (CurrentPiece != piece || piece == null || !piece.IsAttachedToCard)
        {
            if (CurrentPiece != null)
            {
                Debug.LogError("Current: " + CurrentPiece + "; To place: " + piece);
            }

            if (piece == null)
            {
                return;
            }
        }

        piece.GravityForce.enabled = true;

        piece.Detach(this);
        CurrentPiece = null;

        if (IsLocal)
        {
            Components.GrabberCollider.enabled = true;
        }

        PieceDetached.SafeInvoke(IsLocal, piece);

        // A beaten piece waiting in the joint becomes the next regular piece after this detach.
        if (BeatenPiece != null)
        {
            StartCoroutine(TakeBeatenPieceAsRegular());
        }
    }

    public void PlaceBeatenPieceInternal(ChessPiece piece)
    {
        BeatenPieceDetached.SafeInvoke(IsLocal, piece);
    }

    public void CallSetMagicValuesAndPlace(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        Components.Logic.CallSetMagicValuesAndPlace(enemyName, toCancel, targetPosition);
    }

    public void SetMagicValuesAndPlaceInternal(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        // Magic values are stored, and the magic grabber reset, before the piece is detached.
        Components.Strategies.magicGrabber.SetMagicValues(enemyName, toCancel, targetPosition);

        PlacePieceInternal(CurrentPiece);
    }

    public void CallPlacePieceAndPush(string name, Vector3 force, Vector3 torque)
    {
        Components.Logic.CallPlacePieceAndPush(name, force, torque);
    }

    /// <summary>
    /// The impulse comes after PlacePieceInternal, so it acts on a detached piece with gravity
    /// enabled.
    /// </summary>
    public void PlacePieceAndPushInternal(string name, Vector3 force, Vector3 torque)
    {
        CanInteract = false;

        ChessPiece piece = Singleton<ChessPiecesHolder>.Instance.Controllers[name];

        PlacePieceInternal(piece);

        piece.Rigidbody.AddForce(force, ForceMode.Impulse);
        piece.Rigidbody.AddTorque(torque, ForceMode.Impulse);
    }

    public void GrabberDetach()
    {
        Components.Strategies.CurrentStrategy.DetachPiece(CurrentPiece);
    }

    public void GrabberDetach(StrategyType type)
    {
        if (type == StrategyType.Default)
        {
            Components.Strategies.defaultGrabber.DetachPiece(CurrentPiece);
        }
        else
        {
            Components.Strategies.magicGrabber.DetachPiece(CurrentPiece);
        }
    }

    public void CallResetAttachedPiece()
    {
        Components.Logic.CallResetAttachedPiece();
    }

    public void ResetAttachedPieceInternal()
    {
        if (CurrentPiece == null)
        {
            return;
        }

        // The reference is kept because PlacePieceInternal sets CurrentPiece to null before
        // ResetPiece runs.
        ChessPiece currentPiece = CurrentPiece;

        PlacePieceInternal(CurrentPiece);
        currentPiece.ResetPiece();
    }

    private float GetCoveredDistance()
    {
        // Returns the distance since the previous call and moves the reference point, so the
        // result depends on the spacing of calls (one per second from Update).
        float distance = (transform.position - lastCheckedPosition).magnitude;

        lastCheckedPosition = transform.position;

        return distance;
    }

    public bool IsAboveSettings()
    {
        // Tested at the strategies transform with a radius argument of 10; without strategies the
        // answer is false.
        return Components.Strategies != null && SettingsController.IsAboveSettings(Components.Strategies.transform.position, 10f);
    }

    public bool IsAboveSwitchButton()
    {
        return Components.Strategies != null && 
            Singleton<ClockController>.Instance.ClockPanel.IsAboveSwitchButton(Components.Strategies.transform.position, 10f);
    }

    public UIButton3D GetButtonAbove()
    {
        // Unlike the two checks above, there is no null check on Components.Strategies here, and
        // the tolerance argument is 0.25.
        return Singleton<SettingsController>.Instance.GetButtonAbove(Components.Strategies.transform.position, 0.25f);
    }
}

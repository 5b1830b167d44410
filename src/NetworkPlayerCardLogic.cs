/*
 * Drives one player card over Photon: each instance binds itself to a local, remote or spare card
 * and registers as that card's Logic. The owner streams the card's pose, and remote copies ease
 * toward the received pose in Update. Every Call override broadcasts an RPC whose handler runs the
 * base implementation, so all clients apply the same action through the base logic. A new remote
 * copy asks its peers to resend their state, and OnDestroy hands the card back to its own
 * PlayerCardLogic.
 */
using UnityEngine;
using Photon;

public class NetworkPlayerCardLogic : PlayerCardLogic
{
    #region RPC keys
    private const string RPC_TAKEPIECE = "RPC_TakePiece";
    private const string RPC_TAKEBEATENPIECE = "RPC_TakeBeatenPiece";
    private const string RPC_PLACEPIECE = "RPC_PlacePiece";
    private const string RPC_SETMAGICVALUESANDPLACE = "RPC_SetMagicValuesAndPlace";
    private const string RPC_PLACEPIECEANDPUSH = "RPC_PlacePieceAndPush";
    private const string RPC_RESETATTACHEDPIECE = "RPC_ResetAttachedPiece";
    private const string RPC_SETHAND = "RPC_SetHand";
    private const string RPC_CHANGESTATE = "RPC_ChangeState";
    private const string RPC_UPDATESTATE = "RPC_UpdateState";
    #endregion

    PhotonView photonView;
    RemotePlayerCardView remoteCardView = null;

    Vector3 networkPosition;
    Vector3 networkRotation;

    private static int occupiedPlaces = 0;
    private float lastSynchronizationTime;
    private float syncDelay;
    private float syncTime;

    #region Base Voids
    protected override void Awake()
    {
        photonView = GetComponent<PhotonView>();
        // A spectator owns neither card, so the first instance created takes the remote slot and
        // every later one the spare slot; the counter is static and shared by all instances.
        if (NetworkController.IsPlayerSpectator)
        {
            card = occupiedPlaces == 0 ? PlayerCard.Remote : PlayerCard.RemoteSpare;
            occupiedPlaces++;
        }
        else
        {
            card = photonView.isMine ? PlayerCard.Local : PlayerCard.Remote;
        }
        transform.parent = card.transform;
        IsNetworkLogic = true;
        card.Components.Logic = this;
        
        if(!card.IsLocal)
        {
            remoteCardView = card.GetComponentInChildren<RemotePlayerCardView>(true);
        }
    }
    private void Start()
    {
        if (card.IsLocal)
        {
            // The owner broadcasts its tracking visibility at once; a non-master client that
            // already holds a piece places it in its own scene.
            CallChangeState(ManipulatorTrackingHandler.Instance.IsVisible);
            if (PhotonNetwork.isNonMasterClientInRoom && card.CurrentPiece != null)
            {
                card.PlacePieceInternal(card.CurrentPiece);
            }
        }
        else
        {
            // A new remote copy asks the other clients to resend their state, and the master also
            // rebroadcasts the piece it holds so the joining peer sees it taken.
            RequestRemoteCardUpdate();
            if (PhotonNetwork.isMasterClient && PlayerCard.Local.CurrentPiece != null)
            {
                PlayerCard.Local.Components.Logic.CallTakePiece(PlayerCard.Local.CurrentPiece);
            }
        }
    }
    private void Update()
    {
        if (!card.IsLocal)
        {
            remoteCardView.SetMarkerVisibility(NetworkController.SyncDevice);

            //Check if marker was found again and reposition to it
            float dist = (card.transform.position - networkPosition).magnitude;
            // Past half a unit, each frame covers a tenth of the remaining gap, recomputed every
            // frame: a 2-unit gap moves 0.2 units and turns up to 36 degrees, so the catch-up
            // slows as the gap closes.
            if (dist > 0.5f)
            {
                float speed = dist / 10f;
                card.transform.position = Vector3.MoveTowards(card.transform.position, networkPosition, speed);
                Quaternion rot = Quaternion.identity;
                rot.eulerAngles = networkRotation;
                card.transform.rotation = Quaternion.RotateTowards(card.transform.rotation, rot, speed * 180f);
            }
            else
            {
                syncTime += Time.deltaTime;
                // Small gaps are closed within about one send interval: syncTime grows from 0
                // after each packet, so syncTime / syncDelay reaches 1 when the next packet is
                // due; the rotation's step is that share of 180 degrees, as in the jump above.
                card.transform.position = Vector3.MoveTowards(card.transform.position, networkPosition, syncTime / syncDelay);
                Quaternion rot = Quaternion.identity;
                rot.eulerAngles = networkRotation;
                card.transform.rotation = Quaternion.RotateTowards(card.transform.rotation, rot, syncTime / syncDelay * 180f);
            }
        }
    }
    private void OnDestroy()
    {
        // Hands control back to the PlayerCardLogic on the card itself; for a remote card the held
        // piece is put down and the card hidden through the base call, which acts only on this
        // client and sends no RPC.
        card.Components.Logic = card.GetComponent<PlayerCardLogic>();
        if (!card.IsLocal)
        {
            if (card.CurrentPiece != null)
                card.PlacePieceInternal(card.CurrentPiece);
            base.CallChangeState(false);
        }
    }
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Only the owner writes its pose, and the reader must take position and Euler angles in
        // the same order they were sent.
        if (stream.isWriting && card.IsLocal)
        {
            stream.SendNext(card.transform.position);
            stream.SendNext(card.transform.eulerAngles);
        }
        else
        {
            networkPosition = (Vector3)stream.ReceiveNext();
            networkRotation = (Vector3)stream.ReceiveNext();
            // syncDelay is the measured gap between the last two packets and serves Update as its
            // interpolation period; at 20 sends per second it is about 0.05 s.
            syncTime = 0f;
            syncDelay = Time.time - lastSynchronizationTime;
            lastSynchronizationTime = Time.time;
        } 
    }
    #endregion

    #region RPC caller voids
    /// <summary>
    /// Each caller sends to PhotonTargets.All, the sender included, so the base action runs on
    /// every client, this one too, only when the RPC arrives; pieces travel by name and are looked
    /// up in ChessPiecesHolder.Instance.Controllers, so names must match across clients.
    /// </summary>
    public override void CallTakePiece(ChessPiece piece)
    {
        photonView.RPC(RPC_TAKEPIECE, PhotonTargets.All, piece.name);
    }
    [PunRPC]
    void RPC_TakePiece(string name)
    {
        base.CallTakePiece(ChessPiecesHolder.Instance.Controllers[name]);
    }
    public override void CallTakeBeatenPiece(ChessPiece piece)
    {
        photonView.RPC(RPC_TAKEBEATENPIECE, PhotonTargets.All, piece.name);
    }
    [PunRPC]
    void RPC_TakeBeatenPiece(string name)
    {
        base.CallTakeBeatenPiece(ChessPiecesHolder.Instance.Controllers[name]);
    }
    public override void CallPlacePiece(ChessPiece piece)
    {
        photonView.RPC(RPC_PLACEPIECE, PhotonTargets.All, piece.name);
    }
    [PunRPC]
    void RPC_PlacePiece(string name)
    {
        base.CallPlacePiece(ChessPiecesHolder.Instance.Controllers[name]);
    }
    public override void CallSetMagicValuesAndPlace(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        photonView.RPC(RPC_SETMAGICVALUESANDPLACE, PhotonTargets.All, enemyName, toCancel, targetPosition);
    }
    [PunRPC]
    void RPC_SetMagicValuesAndPlace(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        base.CallSetMagicValuesAndPlace(enemyName, toCancel, targetPosition);
    }
    public override void CallPlacePieceAndPush(string name, Vector3 force, Vector3 torque)
    {
        photonView.RPC(RPC_PLACEPIECEANDPUSH, PhotonTargets.All, name, force, torque);
    }
    [PunRPC]
    void RPC_PlacePieceAndPush(string name, Vector3 force, Vector3 torque)
    {
        base.CallPlacePieceAndPush(name, force, torque);
    }
    public override void CallResetAttachedPiece()
    {
        photonView.RPC(RPC_RESETATTACHEDPIECE, PhotonTargets.All);
    }
    [PunRPC]
    void RPC_ResetAttachedPiece()
    {
        base.CallResetAttachedPiece();
    }
    public override void CallSetHand(bool isLeft)
    {
        photonView.RPC(RPC_SETHAND, PhotonTargets.All, isLeft);
    }
    [PunRPC]
    private void RPC_SetHand(bool isLeft)
    {
        base.CallSetHand(isLeft);
    }
    public override void CallChangeState(bool isVisible)
    {
        photonView.RPC(RPC_CHANGESTATE, PhotonTargets.All, isVisible);
    }
    [PunRPC]
    public void RPC_ChangeState(bool isVisible)
    {
        base.CallChangeState(isVisible);
    }
    private void RequestRemoteCardUpdate()
    {
        // Sent to Others only, because the requester has no state of its own to report for this
        // card.
        photonView.RPC(RPC_UPDATESTATE, PhotonTargets.Others);
    }
    [PunRPC]
    public void RPC_UpdateState()
    {
        // Only the owner answers: another phone's copy, a spectator's included, would send its own
        // visibility and hand for this card.
        if (!card.IsLocal)
        {
            return;
        }

        // Both replies go through the broadcasting callers, so every client receives them, not
        // only the one that asked.
        CallChangeState(ManipulatorTrackingHandler.Instance.IsVisible);
        CallSetHand(card.Components.HandSwitch.IsLeft);
    }
    #endregion
}

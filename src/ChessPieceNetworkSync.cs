/*
 * Keeps a chess piece's pose in step between peers. Update runs in one of two modes. While the
 * piece is on the remote card, or is still receiving, it moves the transform toward the last
 * received pose. Otherwise it sends when local movement passes a threshold, then keeps sending at
 * a fixed interval while Sending is set. ReceiveUpdate accepts network poses, settles send/receive
 * conflicts and raises drag. SendUpdate records the sent pose and hands it to GlobalCalls. Both
 * skip while the piece's magic strategy is walking or waiting for a target.
 */
using UnityEngine;

public class ChessPieceNetworkSync : MonoBehaviour
{
    [SerializeField]
    private float teleportDistance;
    public bool Receiving { get; private set; }
    public bool Sending { get; private set; }

    private ChessPiece piece;
    private float syncInterval;
    private float lastSendingTime;
    private int positionUpdatedCount;
    private float lastSendingInitiatedTime;
    private float lastReceiveTime;
    private int receivingCount;
    private Vector3 receivedPosition;
    private Quaternion receivedRotation;

    private Vector3 sentPosition;
    private Quaternion sentRotation;

    private float lastSynchronizationTime;
    private float syncDelay;
    private float syncTime;

    private void Awake()
    {
        piece = GetComponent<ChessPiece>();
        // At 0.05 s the periodic send runs at most about 20 times per second.
        syncInterval = 0.05f;

        // Squared once so Update can compare against sqrMagnitude. For example, 0.5 becomes 0.25.
        teleportDistance *= teleportDistance;
    }

    private void Start()
    {
        // Using the current pose as both sent and received means the first Update sees no movement
        // and sends nothing.
        receivedPosition = transform.position;
        receivedRotation = transform.rotation;
        sentPosition = receivedPosition;
        sentRotation = receivedRotation;
        Receiving = false;
    }

    private void Update()
    {
        if (!Singleton<ChessPiecesHolder>.Instance.PiecesAreReady)
            return;

        // A piece held by the remote card counts as remote even if the same piece is also the
        // local card's.
        bool isRemote = piece == PlayerCard.Remote.CurrentPiece;
        bool isLocal = !isRemote && piece == PlayerCard.Local.CurrentPiece;

        if (isRemote || (!isLocal && Receiving))
        {
            if (Receiving)
            {
                // No update for over a second ends receiving. Drag values are restored, the piece
                // snaps to the last received pose, and the sent pose is aligned so the movement
                // check below does not fire at once.
                if (Time.time - lastReceiveTime > 1)
                {
                    // Something went wrong. Stop receiving
                    piece.Rigidbody.drag = 0;
                    piece.Rigidbody.angularDrag = 0.05f;
                    Receiving = false;

                    sentPosition = receivedPosition;
                    sentRotation = receivedRotation;

                    transform.position = receivedPosition;
                    transform.rotation = receivedRotation;
                }
                else if ((transform.position - receivedPosition).sqrMagnitude > teleportDistance)
                {
                    transform.position = receivedPosition;
                    transform.rotation = receivedRotation;
                }
                else
                {
                    // The step grows with time since the last accepted update, divided by the gap
                    // between the last two. For example, with syncDelay 0.1 and 0.02 s frames, the
                    // step is 0.2, then 0.4, and so on. Rotation turns at up to 180 degrees per
                    // second.
                    syncTime += Time.deltaTime;
                    transform.position = Vector3.MoveTowards(transform.position, receivedPosition, syncTime / syncDelay);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, receivedRotation, 180 * Time.deltaTime);
                }
            }

            // Pieces in receive mode never reach the sending code.
            return;
        }

        // Moving more than 0.05 units or turning more than 15 degrees since the last send sends at
        // once and restarts both timers.
        if ((sentPosition - transform.position).magnitude > 0.05f ||
            Quaternion.Angle(sentRotation, transform.rotation) > 15)
        {
            lastSendingInitiatedTime = Time.time;
            lastSendingTime = lastSendingInitiatedTime;
            SendUpdate();
            return;
        }

        // An idle piece that no card holds and that is not sending stays silent.
        if (!Sending && !isLocal)
            return;

        // Periodic resend while sending, even without further movement.
        if (Time.time - lastSendingTime > syncInterval)
        {
            lastSendingTime = Time.time;
            SendUpdate();
        }

        // A piece held by the local card keeps the timer fresh, so it never stops sending. Other
        // pieces stop one second after the last threshold send; under zero gravity they stop only
        // once their speed falls below 0.001.
        if (isLocal)
            lastSendingInitiatedTime = Time.time;
        else if (Time.time - lastSendingInitiatedTime > 1)
        {
            if (Singleton<GameModesController>.Instance.featureStatuses[GameFeature.ZeroGravity])
            {
                if (piece.Rigidbody.velocity.magnitude < 0.001f)
                    Sending = false;
            }
            else
                Sending = false;
        }
    }

    public void ReceiveUpdate(Vector3 pos, Quaternion rot)
    {
        // Poses from the network are ignored while the magic strategy drives the piece.
        if (piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WalkingToEnemy ||
            piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WalkingToPoint ||
            piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WaitingForTarget)
        {
            return;
        }
        // With the counter starting at zero, the first seven calls are discarded, because values 0
        // to 6 are all below the limit.
        if (receivingCount < 6.6666665f)
        {
            receivingCount++;
            return;
        }

        // Both sides may be sending. The master client yields only for the piece on the remote
        // card. Other clients yield unless the piece is on their own local card.
        if (Sending)
        {
            if (PhotonNetwork.isMasterClient)
            {
                if (piece != PlayerCard.Remote.CurrentPiece)
                    return;

                Sending = false;
            }
            else
            {
                if (piece != PlayerCard.Local.CurrentPiece)
                    Sending = false;
                else
                    return;
            }
        }

        // Updates within a second of this side's last send are dropped.
        if (Time.time - lastSendingTime < 1)
            return;

        syncTime = 0;
        // On the first accepted update lastSynchronizationTime is zero, so syncDelay equals the
        // current time.
        syncDelay = Time.time - lastSynchronizationTime;
        lastSynchronizationTime = Time.time;

        if (PhotonNetwork.logLevel == PhotonLogLevel.Full)
            Debug.Log(string.Format("Receive update for {0}", piece.name));

        lastReceiveTime = Time.time;

        Receiving = true;
        // The high drag keeps physics from pulling against the driven transform. The one-second
        // timeout in Update restores it.
        piece.Rigidbody.drag = 100;
        piece.Rigidbody.angularDrag = 100;

        receivedPosition = pos;
        receivedRotation = rot;
    }

    private void SendUpdate()
    {
        if (piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WalkingToEnemy ||
            piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WalkingToPoint ||
            piece.Strategies.MagicStrategy.CurrentState == MagicPieceState.WaitingForTarget)
        {
            return;
        }
        if (PhotonNetwork.logLevel == PhotonLogLevel.Full)
            Debug.Log(string.Format("Send update for {0}", piece.name));

        // Set before the network call, so ReceiveUpdate's conflict rules apply from this frame.
        Sending = true;
        sentPosition = transform.position;
        sentRotation = transform.rotation;

        GlobalCalls.Instance.SendPieceUpdate(piece, sentPosition, sentRotation);
    }
}

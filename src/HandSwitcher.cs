/*
 * Mirrors a card's grabber parts between left-hand and right-hand layouts. For the local card,
 * Start subscribes to manipulator visibility changes. Each time the card becomes visible,
 * CheckIfSwitchToLeftHand picks a side and passes it to the card logic's CallSetHand.
 * SetHandInternal applies a side: it flips the sign of the x position of the joint holder and the
 * strategies transform, sets fixed grabber and wand rotations, and, on the local card only, moves
 * the grabber collider and mirrors the hand mask.
 */
using Scripts.Extensions;
using UnityEngine;

public class HandSwitcher : Photon.MonoBehaviour
{
    [SerializeField] private Transform jointHolder;
    [SerializeField] private Transform magicWand;
    [SerializeField] private Transform handMask;

    private static readonly Quaternion LEFT_HAND_GRABBER_ROTATION = Quaternion.Euler(90.0f, 0f, 35.0f);
    private static readonly Quaternion RIGHT_HAND_GRABBER_ROTATION = Quaternion.Euler(90.0f, 0f, -35.0f);
    private static readonly Quaternion LEFT_HAND_WAND_ROTATION = Quaternion.Euler(0f, 0f, 45.0f);
    private static readonly Quaternion RIGHT_HAND_WAND_ROTATION = Quaternion.Euler(0f, 0f, 0f);

    private PlayerCard card;
    private PlayerCardComponents components;

    private Camera cam;

    public bool IsLeft { get; private set; }

    private void Start()
    {
        cam = Camera.main;

        card = GetComponent<PlayerCard>();
        components = card.Components;

        // Only the card named like PlayerCard.Local subscribes; other cards keep the side given to
        // SetHandInternal.
        if (name != PlayerCard.Local.name)
        {
            return;
        }

        ManipulatorTrackingHandler.VisibilityChanged += OnVisibilityChanged;
    }

    private void OnDestroy()
    {
        // This runs on every card; removing a handler that was never added has no effect on a C#
        // event.
        ManipulatorTrackingHandler.VisibilityChanged -= OnVisibilityChanged;
    }

    private void OnVisibilityChanged(bool isCardVisible)
    {
        if (isCardVisible)
        {
            components.Logic.CallSetHand(CheckIfSwitchToLeftHand(ManipulatorTrackingHandler.Instance.transform));
        }
    }

    public void SetHandInternal(bool isLeft)
    {
        IsLeft = isLeft;

        if (isLeft)
        {
            SetLeftHand();
        }
        else
        {
            SetRightHand();
        }
    }

    private bool CheckIfSwitchToLeftHand(Transform cardTransform)
    {
        // When the card's forward axis points downward (dot with up below -0.1), the side found
        // below is inverted at the return.
        bool orientationRight = Vector3.Dot(Vector3.up, cardTransform.forward) < -0.1f;

        bool isLeft;

        if (ChessboardTrackingHandler.Instance.IsVisible)
        {
            // With the board tracked, the camera's forward and the camera-to-card vector are both
            // flattened to y = 0 and compared. A card 30° to the left gives -30, which is below
            // -10, so left. A card 5° to the left gives -5, so right.
            Vector3 cardDirection = (cardTransform.position - cam.transform.position);

            Vector3 projectedCamVector = cam.transform.forward.SetY(0);
            Vector3 projectedCardVector = cardDirection.SetY(0);

            isLeft = SignedAngle(projectedCamVector, projectedCardVector) < -10;
        }
        else
        {
            // Without the board, the screen position decides: on a 1080 px wide view, a card at x
            // = 400 is left of 540, so left.
            isLeft = cam.WorldToScreenPoint(cardTransform.position).x < cam.pixelWidth / 2f;
        }


        return orientationRight ? !isLeft : isLeft;
    }

    /// <summary>
    /// The magnitude comes from Vector3.Angle (0 to 180) and the sign from the y of the cross
    /// product. In Unity's axes, a `to` vector on the left of `from` gives a negative y, so a
    /// negative angle.
    /// </summary>
    private static float SignedAngle(Vector3 from, Vector3 to)
    {
        float unsignedAngle = Vector3.Angle(from, to);

        return Vector3.Cross(from, to).y < 0 ? -unsignedAngle : unsignedAngle;
    }

    private void SetLeftHand()
    {
        SetJointPosition(true);
        SetGrabberAndMaskPosition(true);

        magicWand.localRotation = LEFT_HAND_WAND_ROTATION;
    }

    private void SetRightHand()
    {
        SetJointPosition(false);
        SetGrabberAndMaskPosition(false);

        magicWand.localRotation = RIGHT_HAND_WAND_ROTATION;
    }

    private void SetJointPosition(bool isLeft)
    {
        int sign = isLeft ? 1 : -1;

        Vector3 position = jointHolder.localPosition;

        // Using Abs times sign makes the call idempotent: left always gives positive x and right
        // negative x, however often it is applied.
        position.x = Mathf.Abs(position.x) * sign;

        jointHolder.localPosition = position;

        // Only the z angle of the beaten-piece holder changes: 90 for left, -90 for right.
        components.ChessJoint.beatenPieceHolder.localEulerAngles = components.ChessJoint.beatenPieceHolder.localEulerAngles
            .SetZ(isLeft ? 90f : -90);
    }

    private void SetGrabberAndMaskPosition(bool isLeft)
    {
        int sign = isLeft ? 1 : -1;

        Vector3 localPosition = components.Strategies.transform.localPosition;
        localPosition.x = Mathf.Abs(localPosition.x) * sign;

        Quaternion rotation = sign > 0
            ? LEFT_HAND_GRABBER_ROTATION
            : RIGHT_HAND_GRABBER_ROTATION;

        components.Strategies.transform.localPosition = localPosition;
        components.Strategies.transform.localRotation = rotation;

        if (card.IsLocal)
        {
            components.GrabberCollider.transform.localPosition = localPosition;
            components.GrabberCollider.transform.localRotation = rotation;

            // The mask's x scale is -1 for the left hand and +1 for the right.
            handMask.localScale = Vector3.one.SetX(-sign);
        }
    }
}

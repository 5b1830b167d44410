/*
 * Routes each card action to the matching internal method on PlayerCard. Every Call method is
 * virtual, so a subclass can send actions another way; IsNetworkLogic starts false here.
 */
using UnityEngine;

public class PlayerCardLogic : MonoBehaviour
{
    protected PlayerCard card;

    public bool IsNetworkLogic { get; protected set; }

    protected virtual void Awake()
    {
        card = GetComponent<PlayerCard>();
        IsNetworkLogic = false;

        // The component removes itself from non-local cards; Destroy is deferred to frame end, so
        // Awake still finishes.
        if (!card.IsLocal)
            Destroy(this);
    }

    public virtual void CallTakePiece(ChessPiece piece)
    {
        card.TakePieceInternal(piece);
    }

    public virtual void CallTakeBeatenPiece(ChessPiece piece)
    {
        card.TakeBeatenPieceInternal(piece);
    }

    public virtual void CallPlacePiece(ChessPiece piece)
    {
        card.PlacePieceInternal(piece);
    }

    public virtual void CallSetMagicValuesAndPlace(string enemyName, bool toCancel, Vector2 targetPosition)
    {
        card.SetMagicValuesAndPlaceInternal(enemyName, toCancel, targetPosition);
    }

    public virtual void CallPlacePieceAndPush(string name, Vector3 force, Vector3 torque)
    {
        card.PlacePieceAndPushInternal(name, force, torque);
    }

    public virtual void CallResetAttachedPiece()
    {
        card.ResetAttachedPieceInternal();
    }

    public virtual void CallSetHand(bool isLeft)
    {
        card.Components.HandSwitch.SetHandInternal(isLeft);
    }

    public virtual void CallChangeState(bool isVisible)
    {
        // On a local card, or when NetworkController.LocalNetworkConnection is set, the visibility
        // change is applied directly. In every other case it goes to the remote-card visibility
        // handler.
        if (card.IsLocal || NetworkController.LocalNetworkConnection)
        {
            card.Components.CardSync.ChangeStateInternal(isVisible);
            return;
        }

        card.Components.CardSync.RemoteCardVisibilityHandler(isVisible);
    }
}

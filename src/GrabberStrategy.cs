using UnityEngine;

/// <summary>
/// Base of the card's grabbers (magnet and magic). GrabberStrategies keeps exactly one of them
/// enabled, and the enabled one is the only one active in the scene. The base keeps the piece the
/// grabber holds.
/// </summary>
public class GrabberStrategy : MonoBehaviour
{
    protected PlayerCard card;
    protected ChessPiece currentPiece;

    /// <summary>
    /// The grabber sits under its card, so the card is known before the grabber's first OnEnable.
    /// </summary>
    protected virtual void Awake()
    {
        card = GetComponentInParent<PlayerCard>();
    }

    public virtual void Enable()
    {
        gameObject.SetActive(true);
    }

    public virtual void Disable()
    {
        gameObject.SetActive(false);
    }

    public virtual void AttachPiece(ChessPiece piece)
    {
        currentPiece = piece;
    }

    public virtual void DetachPiece(ChessPiece piece)
    {
        currentPiece = null;
    }
}

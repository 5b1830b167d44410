/*
 * Base play style that holds its piece, toggles its own GameObject, and on enabling moves a
 * card-attached piece so its top anchor meets its parent.
 */
using UnityEngine;

/// <summary>
/// Base class representing chess piece strategy.
/// </summary>
public class ChessPieceStrategy : MonoBehaviour
{
    protected ChessPiece piece;
    [SerializeField]
    protected Transform defaultTopPoint;
    public Transform TopPoint { get; set; }

    public virtual bool IsActive { get { return true; } }
    public virtual bool CanBePlaced { get { return true; } }

    /// <summary>
    /// Must run before Enable, which dereferences piece.
    /// </summary>
    public virtual void Init(ChessPiece piece)
    {
        this.piece = piece;
        TopPoint = defaultTopPoint;
    }

    public virtual void Attach(PlayerCard card)
    {
    }

    public virtual void Detach(PlayerCard card)
    {
    }

    public virtual void ResetStrategy()
    {
    }

    public virtual void Enable()
    {
        // Each enable restores the serialized anchor, replacing any TopPoint set earlier.
        TopPoint = defaultTopPoint;
        this.gameObject.SetActive(true);

        if (piece.IsAttachedToCard)
        {
            piece.CardAttachedTo.Components.ChessJoint.UpdateTopPoint();

            // Shifts by parent minus anchor: parent at y 0 and anchor at y 2 moves the piece down
            // 2.
            piece.transform.position +=
                piece.transform.parent.position - TopPoint.position;
        }
    }

    public virtual void Disable()
    {
        this.gameObject.SetActive(false);
    }
}

/*
 * Default strategy: after the base handling it forwards attach and detach to the card's grabber,
 * and it swaps the top point to match the active skin.
 */
using UnityEngine;

public class DefaultChessPieceStrategy : ChessPieceStrategy
{
    [SerializeField] private Transform medievalTopPoint;

    public void SwitchTopPoint(Skin skin)
    {
        // Skins other than these two leave TopPoint unchanged.
        switch (skin)
        {
            case Skin.Default:
                TopPoint = defaultTopPoint;
                break;
            case Skin.Medieval:
                TopPoint = medievalTopPoint;
                break;
        }
    }

    public override void Attach(PlayerCard card)
    {
        base.Attach(card);
        card.GrabberAttach();
    }

    public override void Detach(PlayerCard card)
    {
        base.Detach(card);
        card.GrabberDetach();
    }
}

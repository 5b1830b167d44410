/*
 * Gathers a card's parts in one place: serialized references exposed read-only, plus sibling
 * components that Init looks up on this object. CardSync, Logic, HandSwitch and ShakeChecker stay
 * null until Init runs, and Logic can also be replaced through its public setter.
 */
using Scripts.Extensions;
using UnityEngine;

public class PlayerCardComponents : MonoBehaviour
{
    [SerializeField] private Collider grabberCollider;
    [SerializeField] GrabberStrategies strategies;
    [SerializeField] private CustomJoint chessJoint;
    [SerializeField] private CardTooltip tooltip;

    public Collider GrabberCollider { get { return grabberCollider; } }
    public CustomJoint ChessJoint { get { return chessJoint; } }
    public GrabberStrategies Strategies { get { return strategies; } }

    public CardNetworkSync CardSync { get; private set; }
    public HandSwitcher HandSwitch { get; private set; }
    public PlayerCardLogic Logic { get; set; }
    public ShakeChecker ShakeChecker { get; private set; }

    public CardTooltip Tooltip { get { return tooltip; } }

    public void Init()
    {
        CardSync = GetComponent<CardNetworkSync>();
        Logic = GetComponent<PlayerCardLogic>();
        HandSwitch = GetComponent<HandSwitcher>();
        ShakeChecker = GetComponent<ShakeChecker>();
    }
}

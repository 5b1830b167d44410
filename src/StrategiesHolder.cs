/*
 * Holds a piece's default and magic strategy components, found among its children including
 * inactive ones, and enables one of them at a time. InitAll must run before SetStrategy or
 * ResetAll, because both use the components it looks up.
 */
using UnityEngine;

public class StrategiesHolder : MonoBehaviour
{
    public DefaultChessPieceStrategy DefaultStrategy { get; private set; }
    public MagicChessPieceStrategy MagicStrategy { get; private set; }
    public ChessPieceStrategy CurrentStrategy { get; private set; }

    public void InitAll(ChessPiece piece)
    {
        DefaultStrategy = GetComponentInChildren<DefaultChessPieceStrategy>(true);
        MagicStrategy = GetComponentInChildren<MagicChessPieceStrategy>(true);

        CurrentStrategy = DefaultStrategy;

        DefaultStrategy.Init(piece);
        MagicStrategy.Init(piece);
    }

    public void ResetAll()
    {
        DefaultStrategy.ResetStrategy();
        MagicStrategy.ResetStrategy();
    }

    public void SetStrategy(StrategyType strategy)
    {
        // The old strategy is disabled before switching. For an unknown type, a warning is logged
        // and the same strategy is enabled again.
        if (CurrentStrategy != null)
            CurrentStrategy.Disable();

        switch (strategy)
        {
            case StrategyType.Default:
                CurrentStrategy = DefaultStrategy;
                break;
            case StrategyType.Magic:
                CurrentStrategy = MagicStrategy;
                break;
            default:
                Debug.LogWarning("WRONG STRATEGY");
                break;
        }

        CurrentStrategy.Enable();
    }
}

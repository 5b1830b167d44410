/*
 * Switches the card's grabber between the default and magic strategies. It disables the previous
 * strategy before enabling the new one, and starts with Default in Awake.
 */
using UnityEngine;

public class GrabberStrategies : MonoBehaviour
{
    public DefaultGrabberStrategy defaultGrabber;
    public MagicGrabberStrategy magicGrabber;

    public GrabberStrategy CurrentStrategy { get; private set; }

    private void Awake()
    {
        SetStrategy(StrategyType.Default);
    }

    public void SetStrategy(StrategyType strategy)
    {
        if (CurrentStrategy != null)
        {
            CurrentStrategy.Disable();
        }

        if (strategy == StrategyType.Default)
        {
            CurrentStrategy = defaultGrabber;
        }
        else if (strategy == StrategyType.Magic)
        {
            CurrentStrategy = magicGrabber;
        }
        else
        {
            // Any other value falls back to the type reported by the global StrategiesController,
            // through a recursive call that assigns CurrentStrategy before the Enable below.
            Debug.LogWarning("WRONG STRATEGY");
            SetStrategy(Singleton<StrategiesController>.Instance.CurrentStrategyType == StrategyType.Magic ? 
                StrategyType.Magic : StrategyType.Default);
        }

        CurrentStrategy.Enable();
    }
}

/// <summary>
/// Strategy kinds: Default at 0, Magic at 1, and None at 2.
/// </summary>
public enum StrategyType {Default, Magic, None}

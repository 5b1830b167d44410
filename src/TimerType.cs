using UnityEngine;

/// <summary>
/// Timer purposes, with None at 0 and Clock at 4.
/// </summary>
public enum TimerType { None, TempUsage, TempDiscount, TempBlock, Clock}

using UnityEngine;

/// <summary>
/// Quadratic easing: t squared, eased in and out over t from 0 to 1.
/// </summary>
public static class Quadratic
{
    /// <summary>
    /// Speeds up over the first half and slows down over the second: 0 at t = 0, 0.5 at 0.5, 1 at
    /// 1. Past 1 the second half's curve goes on, turning back below 1 (1.15 gives 0.955).
    /// </summary>
    public static float InOut(float t)
    {
        if (t < 0.5f)
        {
            return 2f * t * t;
        }

        float fromEnd = 1f - t;
        return 1f - 2f * fromEnd * fromEnd;
    }
}

/// <summary>
/// Exponential easing: 2 to the power 10 (t - 1).
/// </summary>
public static class Exponential
{
    /// <summary>
    /// Starts almost still and speeds up sharply: 0 at t = 0, 1 at t = 1.
    /// </summary>
    public static float In(float t)
    {
        if (t <= 0f)
        {
            return 0f;
        }

        return Mathf.Pow(2f, 10f * (t - 1f));
    }
}

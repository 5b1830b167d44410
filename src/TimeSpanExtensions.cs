using System;

/// <summary>
/// Text of a chess clock's time.
/// </summary>
public static class TimeSpanExtensions
{
    /// <summary>
    /// Minutes and seconds, with the hours in front when there are any: 05:00, 1:30:00, 99:59:00.
    /// The seconds are whole seconds, the fraction is dropped.
    /// </summary>
    public static string ToClockTime(this TimeSpan time)
    {
        int hours = (int)time.TotalHours;
        return hours > 0
            ? string.Format("{0}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds)
            : string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
    }
}

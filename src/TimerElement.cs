/*
 * A serializable countdown with an id and type. It holds the remaining time, which can be lowered
 * a second at a time, extended, or set outright.
 */
using System;

[Serializable]
public class TimerElement
{
    public int Id { get; private set; }
    public TimeSpan LeftTime { get; private set; }
    public TimerType Type { get; private set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// True at zero or below. SubtractSecond keeps going past zero, so LeftTime can turn negative.
    /// </summary>
    public bool Elapsed => LeftTime.TotalSeconds <= 0;

    private static readonly TimeSpan ONE_SECOND = TimeSpan.FromSeconds(1);

    public TimerElement(int id, TimerType type, TimeSpan duration)
    {
        Id = id;
        Type = type;
        LeftTime = duration;
        IsActive = true;
    }

    public void SubtractSecond()
    {
        LeftTime -= ONE_SECOND;
    }

    public void AddTime(TimeSpan time)
    {
        LeftTime += time;
    }

    /// <summary>
    /// Both this and SetLeftTime overwrite the remaining time instead of adjusting it.
    /// </summary>
    public void Skip(float leftSeconds)
    {
        LeftTime = TimeSpan.FromSeconds(leftSeconds);
    }

    public void SetLeftTime(double seconds)
    {
        LeftTime = TimeSpan.FromSeconds(seconds);
    }
}

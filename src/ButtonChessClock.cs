using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The clock shown on a switch place: writes one side's remaining time on the switch button's
/// label. Bottom places follow Black's timer and the others White's, as ClockPanel fills them.
/// </summary>
public class ButtonChessClock : MonoBehaviour
{
    private const string DELAY_TEXT = "\nDelay: {0}";

    private TextMeshPro clockText;
    private ClockTimerHandler followedClock;

    private TextMeshPro ClockText
    {
        get
        {
            // Resolved lazily, inactive label included, so the clock can be written before Awake
            // and while the button hides its label.
            if (clockText == null)
            {
                clockText = GetComponentInChildren<TextMeshPro>(true);
            }
            return clockText;
        }
    }

    private void Start()
    {
        ClockButtonSwitchPlace place = GetComponentInParent<ClockButtonSwitchPlace>();
        bool isBlack = place.GetSide() == BoardSide.Bottom;

        followedClock = isBlack ? Singleton<ClockController>.Instance.BlackClock : Singleton<ClockController>.Instance.WhiteClock;
        followedClock.TimerUpdated += OnClockUpdated;
        followedClock.TimerElapsed += OnClockElapsed;

        if (followedClock.Timer != null)
        {
            ClockController.ClockSettings settings = isBlack ? Singleton<ClockController>.Instance.BlackClockSettings : Singleton<ClockController>.Instance.WhiteClockSettings;
            OnClockUpdated(followedClock.Timer.LeftTime, settings.Delay);
        }
    }

    private void OnDestroy()
    {
        if (followedClock != null)
        {
            followedClock.TimerUpdated -= OnClockUpdated;
            followedClock.TimerElapsed -= OnClockElapsed;
        }
    }

    /// <summary>
    /// Shows the time left; the delay line is shown for every type except Standard, as on the
    /// clock panel, but only for a delay above 0.
    /// </summary>
    public void OnClockUpdated(TimeSpan leftTime, int delay)
    {
        string text = leftTime.ToClockTime();
        if (Singleton<ClockController>.Instance.CurrentType != ClockController.ClockType.Standard && delay > 0)
        {
            text += string.Format(DELAY_TEXT, delay);
        }

        ClockText.text = text;
    }

    /// <summary>
    /// A clock reset at once on the timeout already shows its new time.
    /// </summary>
    private void OnClockElapsed()
    {
        if (followedClock.Timer == null)
        {
            OnClockUpdated(TimeSpan.Zero, 0);
        }
    }
}

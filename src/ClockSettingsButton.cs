/*
 * Each instance is a 3D step control that raises or lowers one part of a clock's setup by the
 * panel's current step: hours and minutes together, seconds, or the per-move delay. It acts on the
 * black clock, the white clock, or both when its type is Common. A click first raises
 * SettingsButtonPressed and only then reads ClockSettingsPanel.SettingsStep, so the panel's
 * handler can change the step for that very click. The click then reads the side's settings from
 * ClockController, clamps the changed part, rewrites the linked text frame and hands the result
 * back through the matching setter. InitializeValues redraws the text whenever the controller
 * raises ClockSettingsChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class ClockSettingsButton: MonoBehaviour
{
    [SerializeField] private ClockButtonType clockButtonType;
    [SerializeField] private TimeType clockButtonTimeType;
    [SerializeField] private ActionType actionType;
    /// <summary>
    /// Frames are found by timeType with First, which throws if none matches. A button of
    /// TimeType.Increment writes its delay into the frame tagged Seconds, so that entry must exist
    /// for it as well.
    /// </summary>
    [SerializeField] private List<ClockTextFrame> associatedFrames3D;

    public event Action<ClockSettingsButton> SettingsButtonPressed;

    public enum ClockButtonType
    {
        Common,
        Black,
        White
    }

    public enum TimeType
    {
        Minutes,
        Seconds,
        Increment
    }

    public enum ActionType
    {
        Increment,
        Decrement
    }

    [Serializable]
    public struct ClockTextFrame
    {
        public TimeType timeType;
        public UITextFrame3D textFrames3D;
    }


    private void Awake()
    {
        // The GameObject must also carry a UIButton3D; clicks reach OnClicked through its
        // OnClickBeforeDelay event.
        UIButton3D button = GetComponent<UIButton3D>();
        button.OnClickBeforeDelay += OnClicked;
    }

    private void Start()
    {
        ClockController.Instance.ClockSettingsChanged += InitializeValues;
        InitializeValues();
    }

    private void InitializeValues()
    {
        ClockController.ClockSettings clockSettings;
        // Common controls read the black clock's values and later write both clocks through
        // SetBothClockSettings.
        if (clockButtonType == ClockButtonType.Common || clockButtonType == ClockButtonType.Black)
        {
            clockSettings = ClockController.Instance.BlackClockSettings;
        }
        else
        {
            clockSettings = ClockController.Instance.WhiteClockSettings;
        }

        if (clockButtonTimeType == TimeType.Minutes)
        {
            UITextFrame3D minutes = associatedFrames3D.First(f => f.timeType == TimeType.Minutes).textFrames3D;
            // Hours come from TotalHours, so values past a day stay as hours: 25 h 3 min shows
            // 25:03, not 01:03.
            minutes.Text = $"{(int)clockSettings.Time.TotalHours:00}:{clockSettings.Time.Minutes:00}";
        }
        else if (clockButtonTimeType == TimeType.Seconds)
        {
            UITextFrame3D seconds = associatedFrames3D.First(f => f.timeType == TimeType.Seconds).textFrames3D;
            seconds.Text = clockSettings.Time.Seconds.ToString("00");
        }
        else if (clockButtonTimeType == TimeType.Increment)
        {
            UITextFrame3D seconds = associatedFrames3D.First(f => f.timeType == TimeType.Seconds).textFrames3D;
            seconds.Text = clockSettings.Delay.ToString("00");
        }
    }

    /// <summary>
    /// A null or destroyed pressedButton skips the GlobalCalls notice but still applies the change,
    /// since Unity objects test false once destroyed.
    /// </summary>
    public void OnClicked(UIButton3D pressedButton)
    {
        if (pressedButton)
        {
            GlobalCalls.Instance.CallClockSettingsChange(name);
        }
        SettingsButtonPressed.SafeInvoke(this);

        // The step is 1, or 5 after enough repeat presses of this same button, as set by the
        // panel's handler during the event just raised.
        int increment = ClockSettingsPanel.SettingsStep;

        ClockController.ClockSettings clockSettings;
        if (clockButtonType == ClockButtonType.Common || clockButtonType == ClockButtonType.Black)
        {
            clockSettings = ClockController.Instance.BlackClockSettings;
        }
        else
        {
            clockSettings = ClockController.Instance.WhiteClockSettings;
        }

        if (clockButtonTimeType == TimeType.Minutes)
        {
            UITextFrame3D minutes = associatedFrames3D.First(f => f.timeType == TimeType.Minutes).textFrames3D;

            if (actionType == ActionType.Increment)
            {
                // Overflowing minutes carry into the hours: 1:58 plus 5 gives 63, so the result is
                // 2:03. At 99 hours the carry is refused and the time clamps to 99:59 with the
                // seconds kept.
                if (clockSettings.Time.Minutes + increment < 60)
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes + increment, clockSettings.Time.Seconds);
                }
                else if ((int)clockSettings.Time.TotalHours < 99)
                {
                    int remainingMinutes = clockSettings.Time.Minutes + increment - 60;
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours + 1, remainingMinutes, clockSettings.Time.Seconds);
                }
                else
                {
                    clockSettings.Time = new TimeSpan(99, 59, clockSettings.Time.Seconds);
                }
            } else {
                // Borrowing from hours: 2:03 minus 5 gives 60 - (5 - 3) = 58, so the result is
                // 1:58. An exact zero also borrows: 1:05 minus 5 gives 0 h 60 min, that is 1:00.
                if (clockSettings.Time.Minutes - increment > 0)
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes - increment, clockSettings.Time.Seconds);
                }
                else if ((int)clockSettings.Time.TotalHours > 0)
                {
                    int remainingMinutes = 60 - (increment - clockSettings.Time.Minutes);
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours - 1, remainingMinutes, clockSettings.Time.Seconds);
                }
                else
                {
                    // At zero hours with minutes at or below the step, the minutes clamp to 0:
                    // 0:03 minus 5 gives 0:00, with the seconds kept.
                    clockSettings.Time = new TimeSpan(0, 0, clockSettings.Time.Seconds);
                }
            }

            minutes.Text = $"{(int)clockSettings.Time.TotalHours:00}:{clockSettings.Time.Minutes:00}";
        }
        else if (clockButtonTimeType == TimeType.Seconds)
        {
            UITextFrame3D seconds = associatedFrames3D.First(f => f.timeType == TimeType.Seconds).textFrames3D;

            if (actionType == ActionType.Increment)
            {
                // Seconds never carry into minutes. They clamp to 59 going up (57 plus 5 gives 59)
                // and to 0 going down, so 5 minus 5 also lands on 0 through the else branch.
                if (clockSettings.Time.Seconds + increment < 60)
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes, clockSettings.Time.Seconds + increment);
                }
                else
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes, 59);
                }

            }
            else
            {
                if (clockSettings.Time.Seconds - increment > 0)
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes, clockSettings.Time.Seconds - increment);
                }
                else
                {
                    clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes, 0);
                }
            }

            seconds.Text = clockSettings.Time.Seconds.ToString("00");
        }
        else if (clockButtonTimeType == TimeType.Increment)
        {
            UITextFrame3D seconds = associatedFrames3D.First(f => f.timeType == TimeType.Seconds).textFrames3D;

            if (actionType == ActionType.Increment)
            {
                // The delay follows the same 0 to 59 clamping as seconds, in whole seconds: 58
                // plus 5 gives 59, and 3 minus 5 gives 0.
                if (clockSettings.Delay + increment < 60)
                {
                    clockSettings.Delay = clockSettings.Delay + increment;
                }
                else
                {
                    clockSettings.Delay = 59;
                }
            }
            else
            {
                if (clockSettings.Delay - increment > 0)
                {
                    clockSettings.Delay = clockSettings.Delay - increment;
                }
                else
                {
                    clockSettings.Delay = 0;
                }
            }

            seconds.Text = clockSettings.Delay.ToString("00");
        }

        // Routing mirrors the read above: Common passes the edited values to both clocks, while
        // Black and White pass them only to their own clock.
        if (clockButtonType == ClockButtonType.Common)
        {
            ClockController.Instance.SetBothClockSettings(clockSettings);
        }
        else if (clockButtonType == ClockButtonType.Black)
        {
            ClockController.Instance.SetBlackClockSettings(clockSettings);
        }
        else if (clockButtonType == ClockButtonType.White)
        {
            ClockController.Instance.SetWhiteClockSettings(clockSettings);
        }
    }
}

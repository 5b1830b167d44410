/*
 * Counts down one side's time in a coroutine run on SettingsTrackingHandler and applies the
 * per-move rule of the clock type captured at Init. Fischer adds the delay before or after a move,
 * Bronstein refunds the seconds used up to the delay, and Delay holds the countdown for the delay
 * after each resume. Resume and Pause mark turn boundaries with these rules, while the Simple
 * variants only switch the timer on or off. Remove deletes the save file and stops the loop, after
 * which Resume and Pause do nothing until Init runs again.
 */
using System;
using System.Collections;
using UnityEngine;

public class ClockTimerHandler
{
    private const int CLOCK_ID_OFFSET = 200;

    private ClockController.ClockSettings clockSettings;
    private ClockController.ClockType type;

    private float startTimeForDelayMode;
    private int bronsteinTurnTime;
    private TimeSpan bronsteinMaxTime;

    private Coroutine activeTimerCoroutine;

    public TimerElement Timer { get; private set; }
    public bool IsLaunched { get; private set; }
    public string SaveFileName { get; private set; }
    public event Action TimerStarted;
    public event Action<TimeSpan, int> TimerUpdated;
    public event Action TimerElapsed;

    public void Init(int id, ClockController.ClockSettings clockSettings)
    {
        // Ids are offset, so clock 1 gets timer id 201. A saved timer found by RestoreClockTimers
        // replaces this one.
        Timer = new TimerElement(CLOCK_ID_OFFSET + id, TimerType.Clock, clockSettings.Time);
        Timer.IsActive = false;

        this.clockSettings = clockSettings;
        type = ClockController.Instance.CurrentType;
        bronsteinTurnTime = 0;
        SaveFileName = "clockTimer_" + id;

        // A saved timer that had already run out is deleted and this fresh timer is kept.
        // TimerElapsed is raised inside Init, so it reaches only handlers attached before the
        // call.
        RestoreClockTimers();
    }

    public void Launch()
    {
        TimerStarted.SafeInvoke();
        // Stopping the old coroutine first keeps a second Launch from running two loops that would
        // each subtract a second.
        SettingsTrackingHandler.Instance.SafeStopCoroutine(activeTimerCoroutine);
        activeTimerCoroutine = SettingsTrackingHandler.Instance.StartCoroutine(UpdateTimer());
        IsLaunched = true;
    }

    public void Resume()
    {
        if (Timer == null)
        {
            return;
        }

        if (!IsLaunched)
        {
            Launch();
        }

        if (type == ClockController.ClockType.Bronstein)
        {
            // The left time at turn start bounds the Bronstein refund to the seconds actually
            // spent this turn.
            bronsteinMaxTime = Timer.LeftTime;
        }
        else if (type == ClockController.ClockType.Fischer && clockSettings.DelayType == ClockController.ClockDelayType.Before)
        {
            Timer.AddTime(TimeSpan.FromSeconds(clockSettings.Delay));
        }
        else if (type == ClockController.ClockType.Delay)
        {
            // The loop holds off subtracting until this moment: resuming at 10.0 s with a 5 s
            // delay starts ticking at 15.0 s.
            startTimeForDelayMode = Time.time + clockSettings.Delay;
        }
        
        Timer.IsActive = true;
        TimerUpdated.SafeInvoke(Timer.LeftTime, clockSettings.Delay);
    }

    public void SimpleResume()
    {
        if (Timer == null)
        {
            return;
        }

        if (!IsLaunched)
        {
            Launch();
        }

        Timer.IsActive = true;
        TimerUpdated.SafeInvoke(Timer.LeftTime, clockSettings.Delay);
    }

    public void Pause()
    {
        if (Timer == null)
        {
            return;
        }

        if (type == ClockController.ClockType.Fischer && clockSettings.DelayType == ClockController.ClockDelayType.After)
        {
            Timer.AddTime(TimeSpan.FromSeconds(clockSettings.Delay));
        }
        else if (type == ClockController.ClockType.Bronstein)
        {
            Timer.AddTime(TimeSpan.FromSeconds(bronsteinTurnTime));
            bronsteinTurnTime = 0;
        }

        Timer.IsActive = false;
        TimerUpdated.SafeInvoke(Timer.LeftTime, clockSettings.Delay);
    }

    public void SimplePause()
    {
        if (Timer != null)
        {
            Timer.IsActive = false;
            TimerUpdated.SafeInvoke(Timer.LeftTime, clockSettings.Delay);
        }
    }

    private IEnumerator UpdateTimer()
    {
        // An inactive timer is polled every frame, so the first second is taken on the first
        // active frame, then one per WaitForSeconds(1).
        while (Timer != null)
        {
            if (!Timer.IsActive)
            {
                yield return null;
            }
            else if (type == ClockController.ClockType.Delay && Time.time < startTimeForDelayMode)
            {
                 yield return null;
            }
            else
            {
                Timer.SubtractSecond();
                if (type == ClockController.ClockType.Bronstein)
                {
                    bronsteinTurnTime++;
                    // The refund per turn is the lesser of the delay and the seconds spent: with
                    // delay 5, a 3 s move refunds 3 and an 8 s move refunds 5.
                    if (bronsteinTurnTime > clockSettings.Delay)
                    {
                        bronsteinTurnTime = clockSettings.Delay;
                    }
                    if (bronsteinTurnTime > (int)(bronsteinMaxTime - Timer.LeftTime).TotalSeconds)
                    {
                        bronsteinTurnTime = (int)(bronsteinMaxTime - Timer.LeftTime).TotalSeconds;
                    }
                }

                if (Timer.Elapsed)
                {
                    Remove();
                    TimerElapsed.SafeInvoke();
                    yield break;
                }

                TimerUpdated.SafeInvoke(Timer.LeftTime, clockSettings.Delay);
                yield return new WaitForSeconds(1);
            }
        }
    }

    public void Remove()
    {
        DataSaver.Delete(SaveFileName);
        Timer = null;
        SettingsTrackingHandler.Instance.SafeStopCoroutine(activeTimerCoroutine);
        IsLaunched = false;
        bronsteinTurnTime = 0;
    }

    private void RestoreClockTimers()
    {
        TimerElement timer = DataSaver.Load<TimerElement>(SaveFileName);
        if (timer == null)
        {
            return;
        }

        if (timer.Elapsed)
        {
            DataSaver.Delete(SaveFileName);
            TimerElapsed.SafeInvoke();
        }
        else
        {
            Timer = timer;
            Timer.IsActive = false;
        }
    }
}

/*
 * Runs a countdown for one shop item and restores it from a file named from the item's id, so a
 * timer interrupted by a restart resumes on Init. Init attaches the caller's three handlers and
 * then loads any saved timer. Launch replaces the current timer and starts a ticking coroutine on
 * SettingsTrackingHandler.Instance. That coroutine fires the updated event each second and, once
 * the timer has elapsed, deletes the file and fires the elapsed event. Pause, Resume and Skip act
 * on the current timer in place.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimerHandler : MonoBehaviour
{
    public static readonly TimeSpan FIRST_START_TEMP_USAGE_TIME = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan TEMP_USAGE_TIME = TimeSpan.FromMinutes(10);

    public TimerElement Timer { get; private set; }
    public string SaveFileName { get; private set; }

    private event Action<TimerType> TimerStarted;
    private event Action<TimeSpan> TimerUpdated;
    private event Action<TimerType> TimerElapsed;

    private ShopItem shopItem;
    private Coroutine activeTimerCoroutine;

    public void Init(ShopItem item, Action<TimerType> timerStartedHandler,
        Action<TimeSpan> timerUpdatedHandler, Action<TimerType> timerElapsedHandler)
    {
        shopItem = item;
        // The file name is fixed per item, so an id of 7 gives "t_7"; Remove and
        // ContinueInterruptedTimers use the same name.
        SaveFileName = "t_" + shopItem.Id;
        TimerStarted += timerStartedHandler;
        TimerUpdated += timerUpdatedHandler;
        TimerElapsed += timerElapsedHandler;

        // The handlers must be attached before this call, because a saved timer that has already
        // elapsed fires TimerElapsed straight away.
        ContinueInterruptedTimers();
    }

    /// <summary>
    /// Returns true only when a non-null timer was given and it is active after Launch, so a paused
    /// timer still starts its loop but returns false. Passing null clears Timer, which ends any
    /// running tick loop at its next check.
    /// </summary>
    public bool TrySetTimerAndLaunch(TimerElement timer)
    {
        Timer = timer;
        if (Timer != null)
        {
            Launch(Timer);
            return Timer.IsActive;
        }
        else
            return false;
    }

    public void Launch(TimerType type, TimeSpan duration)
    {
        Launch(new TimerElement(shopItem.Id, type, duration));
    }

    private void Launch(TimerElement timer)
    {
        Timer = timer;

        TimerStarted.SafeInvoke(Timer.Type);

        // The loop runs on the shared SettingsTrackingHandler instance, so ticking doesn't depend
        // on this GameObject staying active. Any previous loop is stopped first, so two loops
        // never count down the same timer.
        SettingsTrackingHandler.Instance.SafeStopCoroutine(activeTimerCoroutine);
        activeTimerCoroutine = SettingsTrackingHandler.Instance.StartCoroutine(UpdateTimer());
    }

    private IEnumerator UpdateTimer()
    {
        while (Timer != null)
        {
            // While paused, the loop only polls every half second, so Resume takes effect within
            // 0.5 s.
            if (!Timer.IsActive)
                yield return new WaitForSeconds(0.5f);
            else
            {
                Timer.SubtractSecond();
                // The type is copied because Remove clears Timer. Remove runs before the event, so
                // handlers already see Timer as null and the file as gone.
                if (Timer.Elapsed)
                {
                    TimerType type = Timer.Type;
                    Remove();
                    TimerElapsed.SafeInvoke(type);
                    yield break;
                }
                else
                    TimerUpdated.SafeInvoke(Timer.LeftTime);

                // One SubtractSecond per WaitForSeconds(1), so the countdown follows scaled game
                // time.
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    public void Remove()
    {
        DataSaver.Delete(SaveFileName);
        Timer = null;

        SettingsTrackingHandler.Instance.SafeStopCoroutine(activeTimerCoroutine);
    }

    public void Pause()
    {
        if (Timer != null)
        {
            Timer.IsActive = false;
            // Pausing with under five seconds left ends the timer at once; for example, 4 s left
            // removes it and fires TimerElapsed.
            if (Timer.LeftTime.TotalSeconds < 5.0)
            {
                TimerType type = Timer.Type;
                Remove();
                TimerElapsed.SafeInvoke(type);
            }
        }
        else
            Debug.LogError("Can't pause, timer == null (" + shopItem.name + ")");
    }

    public void Resume()
    {
        if (Timer != null)
            Timer.IsActive = true;
        else
            Debug.LogError("Can't resume, timer == null (" + shopItem.name + ")");
    }

    public void Skip()
    {
        // A null timer is ignored without logging, unlike Pause and Resume.
        if (Timer != null)
            Timer.Skip(5);
    }

    private void ContinueInterruptedTimers()
    {
        // If the loaded timer already reports Elapsed, its file is deleted and only the elapsed
        // event fires; Launch is not called.
        TimerElement timer = DataSaver.Load<TimerElement>(SaveFileName);
        if (timer == null)
            return;

        if (timer.Elapsed)
        {
            DataSaver.Delete(SaveFileName);
            TimerElapsed.SafeInvoke(timer.Type);
        }
        else
            Launch(timer);
    }
}

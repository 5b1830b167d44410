using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The chess clock shown on the player's card: both sides' remaining times, following the two
/// clock timers. It is shown while the switch buttons are, and hidden while a custom tooltip is up.
/// </summary>
public class CardChessClock : Singleton<CardChessClock>
{
    [SerializeField]
    private GameObject clockView;

    [SerializeField]
    private TextMeshPro blackClockText;

    [SerializeField]
    private TextMeshPro whiteClockText;

    private bool isActive;
    private ClockTimerHandler blackClock;
    private ClockTimerHandler whiteClock;

    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// Raised once the card's clock is set up and following the timers.
    /// </summary>
    public static event Action CardChessClockDetected;

    /// <summary>
    /// Raised with the new visibility whenever it changes.
    /// </summary>
    public event Action<bool> CardChessClockStateChanged;

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        // Hidden until the switch buttons are shown.
        isActive = false;
        clockView.SetActive(false);
    }

    private void Start()
    {
        blackClock = Singleton<ClockController>.Instance.BlackClock;
        whiteClock = Singleton<ClockController>.Instance.WhiteClock;

        blackClock.TimerUpdated += OnBlackClockUpdated;
        whiteClock.TimerUpdated += OnWhiteClockUpdated;
        blackClock.TimerElapsed += OnBlackClockElapsed;
        whiteClock.TimerElapsed += OnWhiteClockElapsed;

        if (blackClock.Timer != null)
        {
            OnBlackClockUpdated(blackClock.Timer.LeftTime, 0);
        }
        if (whiteClock.Timer != null)
        {
            OnWhiteClockUpdated(whiteClock.Timer.LeftTime, 0);
        }

        IsInitialized = true;
        CardChessClockDetected.SafeInvoke();
    }

    public override void OnDestroy()
    {
        if (blackClock != null)
        {
            blackClock.TimerUpdated -= OnBlackClockUpdated;
            blackClock.TimerElapsed -= OnBlackClockElapsed;
        }
        if (whiteClock != null)
        {
            whiteClock.TimerUpdated -= OnWhiteClockUpdated;
            whiteClock.TimerElapsed -= OnWhiteClockElapsed;
        }

        IsInitialized = false;

        base.OnDestroy();
    }

    public void SetActive(bool active)
    {
        clockView.SetActive(active);

        if (isActive != active)
        {
            isActive = active;
            CardChessClockStateChanged.SafeInvoke(active);
        }
    }

    /// <summary>
    /// The card shows only the times; the delay is left to the switch places.
    /// </summary>
    public void OnBlackClockUpdated(TimeSpan leftTime, int delay)
    {
        blackClockText.text = leftTime.ToClockTime();
    }

    public void OnWhiteClockUpdated(TimeSpan leftTime, int delay)
    {
        whiteClockText.text = leftTime.ToClockTime();
    }

    /// <summary>
    /// A clock reset at once on the timeout already shows its new time.
    /// </summary>
    private void OnBlackClockElapsed()
    {
        if (blackClock.Timer == null)
        {
            OnBlackClockUpdated(TimeSpan.Zero, 0);
        }
    }

    private void OnWhiteClockElapsed()
    {
        if (whiteClock.Timer == null)
        {
            OnWhiteClockUpdated(TimeSpan.Zero, 0);
        }
    }
}

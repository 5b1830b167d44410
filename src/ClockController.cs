/*
 * Runs a two-sided chess clock as a singleton: it holds the clock type, the per-side settings and
 * the two timer handlers, and drives a ClockPanel and an optional CardChessClock. Changing the
 * type loads that type's default settings, and any settings change resets the clock unless a
 * restore is in progress. Reset goes through an optional ad step and then removes and re-creates
 * both timers via Init, which leaves the clock paused. SwitchTimer, Pause and Resume keep only the
 * side to move running, while hiding the switch buttons pauses and showing them resumes. ClockData
 * snapshots the configuration for save and restore.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ClockController : Singleton<ClockController>
{
    /// <summary>
    /// Per-side configuration: Time is the side's starting time. Delay and DelayType are shown by
    /// ClockPanel only for non-Standard types and are applied by the timer handlers.
    /// </summary>
    [Serializable]
    public struct ClockSettings
    {
        public TimeSpan Time;
        public int Delay;
        public ClockDelayType DelayType;
    }

    public enum ClockType
    {
        Standard,
        Fischer,
        Bronstein,
        Delay,
    }

    public enum ClockState
    {
        None,
        WhiteTurn,
        BlackTurn,
    }

    public enum ClockDelayType
    {
        None,
        Before,
        After,
    }

    /// <summary>
    /// Raised from property setters and methods below; SafeInvoke is used so raising with no
    /// subscribers is harmless.
    /// </summary>
    public event Action PauseStatusChanged;
    public event Action ClockSettingsChanged;
    public event Action ClockTypeChanged;
    public event Action ClockInitialized;
    public event Action ClockSwitched;
    public event Action ClockActivated;

    public ClockType CurrentType { get; private set; }

    public ClockSettings BlackClockSettings { get; private set; }
    public ClockSettings WhiteClockSettings { get; private set; }

    public ClockPanel ClockPanel { get; private set; }
    public ClockSettingsPanel ClockSettingsPanel { get; private set; }

    public ClockTimerHandler BlackClock { get; private set; }
    public ClockTimerHandler WhiteClock { get; private set; }

    public bool IsInitialized { get; private set; }

    public bool IsActive { get; set; }

    public ClockState State { get; set; }

    public bool IsPaused
    {
        get => isPaused;
        private set
        {
            isPaused = value;
            PauseStatusChanged.SafeInvoke();
        }
    }

    /// <summary>
    /// Type that was current when hiding the switch buttons paused the clock; showing them resumes
    /// only if the type still matches.
    /// </summary>
    private ClockType previousClockType;
    /// <summary>
    /// Whether hiding the switch buttons paused a running clock, so showing them resumes only then.
    /// </summary>
    private bool isPausedBySwitchButtons;
    private bool isPaused;
    /// <summary>
    /// Set while FromClockData applies saved type and settings, so OnClockSettingsChanged does not
    /// reset the clock once per step.
    /// </summary>
    private bool isRestoringData;

    /// <summary>
    /// The self-subscriptions must come before raising ClockTypeChanged. That call chains through
    /// OnTypeChanged, SetBothClockSettings and OnClockSettingsChanged into ResetClock(false), which
    /// removes the handlers and calls Init.
    /// </summary>
    private void Awake()
    {
        ClockTypeChanged += OnTypeChanged;
        ClockSettingsChanged += OnClockSettingsChanged;

        BlackClock = new ClockTimerHandler();
        WhiteClock = new ClockTimerHandler();

        CurrentType = ClockType.Standard;

        ClockTypeChanged.SafeInvoke();

        InitEvents();
    }

    /// <summary>
    /// The card tooltip subscription needs PlayerCard.Local to exist when this runs.
    /// </summary>
    private void InitEvents()
    {
        SkinsController.SkinChangeStarted += OnSkinChangeStarted;
        SkinsController.SkinChanged += OnSkinChanged;

        ClockPanel.SwitchButtonsStateChanged += OnSwitchButtonsStateChanged;

        BlackClock.TimerElapsed += OnClockTimerElapsed;
        WhiteClock.TimerElapsed += OnClockTimerElapsed;

        PlayerCard.Local.Components.Tooltip.CustomTooltipStateChanged += OnCustomTooltipStateChanged;
    }

    /// <summary>
    /// While the switch buttons are shown, the card clock is hidden for as long as a custom tooltip
    /// is up and reappears when it goes.
    /// </summary>
    private void OnCustomTooltipStateChanged(bool enabled)
    {
        if (ClockPanel.IsSwitchButtonsShown)
        {
            CardChessClock.Instance.SetActive(!enabled);
        }
    }

    /// <summary>
    /// Starts both handlers from the current settings and leaves the clock stopped: IsActive false,
    /// pause button off and IsPaused true. ClockInitialized is raised before IsInitialized becomes
    /// true, so handlers of that event still see false.
    /// </summary>
    public void Init()
    {
        IsActive = false;

        BlackClock.Init(1, BlackClockSettings);
        WhiteClock.Init(2, WhiteClockSettings);

        if (CardChessClock.Instance != null)
        {
            CardChessClock.Instance.OnBlackClockUpdated(BlackClock.Timer.LeftTime, 0);
            CardChessClock.Instance.OnWhiteClockUpdated(WhiteClock.Timer.LeftTime, 0);
        }

        ClockPanel.SetPauseButtonActive(false);
        ClockPanel.SetActiveSwitchButtons(true);

        ClockInitialized.SafeInvoke();
        IsInitialized = true;

        IsPaused = true;
    }

    /// <summary>
    /// Unlike SimplePause, this first writes the given left times (in seconds) into both timers, so
    /// both sides stop at the passed values rather than at their local ones.
    /// </summary>
    public void Pause(double blackLeftTime, double whiteLeftTime)
    {
        if (BlackClock.Timer != null)
        {
            BlackClock.Timer.SetLeftTime(blackLeftTime);
        }
        if (WhiteClock.Timer != null)
        {
            WhiteClock.Timer.SetLeftTime(whiteLeftTime);
        }

        BlackClock.Pause();
        WhiteClock.Pause();

        ClockPanel.SetPauseButtonActive(false);

        IsPaused = true;
    }

    /// <summary>
    /// Pauses both handlers without touching their left times; used only when hiding the switch
    /// buttons.
    /// </summary>
    private void SimplePause()
    {
        BlackClock.SimplePause();
        WhiteClock.SimplePause();

        ClockPanel.SetPauseButtonActive(false);

        IsPaused = true;
    }

    /// <summary>
    /// Resumes only the side to move. With State None neither timer runs, but IsPaused still
    /// becomes false and the pause button is enabled.
    /// </summary>
    private void SimpleResume()
    {
        IsPaused = false;
        if (State == ClockState.WhiteTurn)
        {
            WhiteClock.SimpleResume();
        }
        else if (State == ClockState.BlackTurn)
        {
            BlackClock.SimpleResume();
        }

        ClockPanel.SetPauseButtonActive(true);
    }

    public void Resume()
    {
        IsPaused = false;
        if (State == ClockState.WhiteTurn)
        {
            WhiteClock.Resume();
        }
        else if (State == ClockState.BlackTurn)
        {
            BlackClock.Resume();
        }

        ClockPanel.SetPauseButtonActive(true);
    }

    /// <summary>
    /// Snapshot for save and restore. The remaining times are not in it: the session saver writes
    /// them to the timers' own files, and Init reads them back.
    /// </summary>
    public ClockData ToClockData()
    {
        return new ClockData()
        {
            ClockType = CurrentType,
            BlackClockSettings = BlackClockSettings,
            WhiteClockSettings = WhiteClockSettings,
            IsActive = IsActive,
            IsSwitchButtonShown = ClockPanel.IsSwitchButtonsShown,
            IsSwitchButtonsActive = ClockPanel.IsSwitchButtonsActive,
            ClockState = State,
        };
    }

    /// <summary>
    /// With null data, the switch buttons are marked active and nothing else is restored.
    /// </summary>
    public void FromClockData(ClockData clockData)
    {
        if (clockData == null)
        {
            ClockPanel.IsSwitchButtonsActive = true;
            Debug.LogError("No clock data to restore");
            return;
        }

        isRestoringData = true;

        previousClockType = clockData.ClockType;
        // The saved data does not hold the pause, so a clock restored with its buttons hidden
        // resumes when they are shown.
        isPausedBySwitchButtons = true;
        CurrentType = clockData.ClockType;

        // OnTypeChanged loads the type's defaults here, and the two calls below then overwrite
        // them with the saved settings. None of this resets the clock, because isRestoringData is
        // set.
        ClockTypeChanged.SafeInvoke();

        SetBlackClockSettings(clockData.BlackClockSettings);
        SetWhiteClockSettings(clockData.WhiteClockSettings);

        State = clockData.ClockState;

        isRestoringData = false;

        // One Init after all settings are in place, in place of the resets the suppressed events
        // would have caused.
        Init();

        ClockPanel.IsSwitchButtonsActive = clockData.IsSwitchButtonsActive;
        if (clockData.IsSwitchButtonShown && clockData.IsSwitchButtonsActive)
        {
            ClockPanel.ShowSwitchButtons();
        }
        else
        {
            ClockPanel.HideSwitchButtons();
        }

        ClockPanel.SetActivateDeactivateButtonLabel();

        if (State != ClockState.None)
        {
            ClockPanel.OnClockSwitched();
        }

        ClockPanel.OnPauseClick();
    }

    /// <summary>
    /// State is set first, so the Resume call below already resumes the side given by the new
    /// state. The first switch marks the clock active, and ClockActivated is raised then only on
    /// the default skin.
    /// </summary>
    public void SwitchTimer(double blackLeftTime, double whiteLeftTime, ClockState state)
    {
        State = state;

        if (!IsActive)
        {
            if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Default)
            {
                ClockActivated.SafeInvoke();
            }
            IsActive = true;
        }

        if (IsPaused)
        {
            IsPaused = false;
            Resume();
        }

        // Left times (seconds) are applied after resuming and before the per-side pause and
        // resume, so the running side continues from the passed value.
        if (BlackClock.Timer != null)
        {
            BlackClock.Timer.SetLeftTime(blackLeftTime);
        }
        if (WhiteClock.Timer != null)
        {
            WhiteClock.Timer.SetLeftTime(whiteLeftTime);
        }

        if (State == ClockState.WhiteTurn)
        {
            BlackClock.Pause();
            WhiteClock.Resume();
        }
        else if (State == ClockState.BlackTurn)
        {
            WhiteClock.Pause();
            BlackClock.Resume();
        }

        ClockSwitched.SafeInvoke();
    }

    /// <summary>
    /// If the incoming skin cannot use the clock, the timers are torn down and rebuilt stopped, the
    /// card clock is hidden, and a purchase tooltip is shown for 5 seconds.
    /// </summary>
    private void OnSkinChangeStarted(Skin skin)
    {
        if (IsClockAvailable(skin))
        {
            return;
        }

        BlackClock.Remove();
        WhiteClock.Remove();

        if (CardChessClock.Instance)
        {
            CardChessClock.Instance.SetActive(false);
        }

        Init();

        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Purchase theme to remove ads and enable clock!", CardTooltip.DEFAULT_FONT_SIZE, 5f);
    }

    /// <summary>
    /// Once the switch completes on a skin without clock access, the settings view is moved off the
    /// Clock or ClockSettings panels.
    /// </summary>
    private void OnSkinChanged(bool immediately)
    {
        if (IsClockAvailable(Singleton<SkinsController>.Instance.CurrentSkin))
        {
            return;
        }

        if (Singleton<SettingsController>.Instance.CurrentPanel == PanelType.ClockSettings || Singleton<SettingsController>.Instance.CurrentPanel == PanelType.Clock)
        {
            Singleton<SettingsController>.Instance.Rotator.RotateToPanel(PanelType.Settings);
        }
    }

    /// <summary>
    /// Hiding the buttons (raised with true, the state before the toggle) pauses a running clock;
    /// showing them resumes only a clock that hiding paused, and only if the type has not changed
    /// while hidden.
    /// </summary>
    private void OnSwitchButtonsStateChanged(bool isSwitchButtonsShown)
    {
        // The argument is the shown state before ChangeSwitchButtonsState toggles it, so true
        // means the buttons are about to hide. Example: running Fischer clock, hide →
        // isPausedBySwitchButtons true and previousClockType Fischer; the type changes to
        // Bronstein; show → no resume.
        if (isSwitchButtonsShown)
        {
            isPausedBySwitchButtons = !IsPaused;
            if (!IsPaused)
            {
                previousClockType = CurrentType;
                SimplePause();
            }
        }
        else
        {
            if (isPausedBySwitchButtons && CurrentType == previousClockType)
            {
                SimpleResume();
            }
        }
    }

    /// <summary>
    /// The ad path needs all four conditions: an active clock with an unpurchased theme on the
    /// default skin, showsAd, network, and the debug ads flag. Otherwise OnAdShown runs at once
    /// with Finished.
    /// </summary>
    public void ResetClock(bool showsAd)
    {
        if (IsItTimeToShowAd() && showsAd && NetworkStatus.NetworkAvailable && DebugUI.debugAdsEnabled)
        {
            Singleton<ShopManager>.Instance.Ads.LocalAdPrepare(OnAdShown);
        }
        else
        {
            OnAdShown(UnityEngine.Advertisements.ShowResult.Finished);
        }
    }

    /// <summary>
    /// Acts only once both handlers' timers are null. This path skips the IsItTimeToShowAd check
    /// that ResetClock applies.
    /// </summary>
    private void OnClockTimerElapsed()
    {
        if (WhiteClock.Timer == null && BlackClock.Timer == null)
        {
            if (NetworkStatus.NetworkAvailable && DebugUI.debugAdsEnabled)
            {
                Singleton<ShopManager>.Instance.Ads.LocalAdPrepare(OnAdShown);
            }
            else
            {
                OnAdShown(UnityEngine.Advertisements.ShowResult.Finished);
            }
        }
    }

    /// <summary>
    /// The ad result is ignored; every outcome removes both timers and re-initialises the stopped
    /// clock.
    /// </summary>
    private void OnAdShown(UnityEngine.Advertisements.ShowResult result)
    {
        BlackClock.Remove();
        WhiteClock.Remove();

        Init();
    }

    /// <summary>
    /// Switch buttons are updated before ClockTypeChanged, whose handler resets the settings to the
    /// new type's defaults.
    /// </summary>
    public void SetClockType(ClockType type)
    {
        CurrentType = type;

        ClockPanel.UpdateSwitchButtons();

        ClockTypeChanged.SafeInvoke();
    }

    public void SetBlackClockSettings(ClockSettings newSettings)
    {
        BlackClockSettings = newSettings;

        ClockSettingsChanged.SafeInvoke();
    }

    public void SetWhiteClockSettings(ClockSettings newSettings)
    {
        WhiteClockSettings = newSettings;

        ClockSettingsChanged.SafeInvoke();
    }

    public void SetBothClockSettings(ClockSettings newSettings)
    {
        BlackClockSettings = newSettings;
        WhiteClockSettings = newSettings;

        ClockSettingsChanged.SafeInvoke();
    }

    /// <summary>
    /// In shared mode the white settings become a copy of black's. The change event then resets the
    /// clock.
    /// </summary>
    public void UpdateSettings(bool isSeparate)
    {
        if (!isSeparate) WhiteClockSettings = BlackClockSettings;

        ClockSettingsChanged.SafeInvoke();
    }

    /// <summary>
    /// ClockSettings is a struct, so each property value is copied, changed and assigned back;
    /// setting DelayType directly on the property would not compile. The delay type always ends up
    /// equal on both sides.
    /// </summary>
    public void SetDelayType(ClockDelayType delayType)
    {
        ClockSettings blackSettings = BlackClockSettings;
        blackSettings.DelayType = delayType;
        BlackClockSettings = blackSettings;

        ClockSettings whiteSettings = WhiteClockSettings;
        whiteSettings.DelayType = delayType;
        WhiteClockSettings = whiteSettings;

        ClockSettingsChanged.SafeInvoke();
    }

    public void SetClockPanel(ClockPanel clockPanel)
    {
        ClockPanel = clockPanel;
    }

    public void SetClockState(ClockState state)
    {
        State = state;
    }

    public void SetClockSettingsPanel(ClockSettingsPanel clockSettingsPanel)
    {
        ClockSettingsPanel = clockSettingsPanel;

        ClockSettingsPanel.SettingsModeChanged += UpdateSettings;
    }

    /// <summary>
    /// Any type change pauses and replaces both sides' settings with the defaults for CurrentType,
    /// which in turn resets the clock.
    /// </summary>
    private void OnTypeChanged()
    {
        IsPaused = true;

        SetBothClockSettings(DefaultClockSettings.defaultSettings[CurrentType]);
    }

    private void OnClockSettingsChanged()
    {
        if (isRestoringData)
        {
            return;
        }

        ResetClock(false);
    }

    /// <summary>
    /// Seconds used by both sides together. Example: 300 s setting with 200 s left on black, and
    /// 300 s with 250 s left on white, gives 100 + 50 = 150. Both timers must be non-null.
    /// </summary>
    private double GetTotalUsedTime()
    {
        double blackUsedTime = (BlackClockSettings.Time - BlackClock.Timer.LeftTime).TotalSeconds;
        double whiteUsedTime = (WhiteClockSettings.Time - WhiteClock.Timer.LeftTime).TotalSeconds;

        return blackUsedTime + whiteUsedTime;
    }

    /// <summary>
    /// An inactive clock never shows an ad; otherwise an ad is due only on the default skin without
    /// the current theme purchased.
    /// </summary>
    private bool IsItTimeToShowAd()
    {
        if (!IsActive)
        {
            return false;
        }

        return !ShopPanel.Instance.IsCurrentThemePurchased() && Singleton<SkinsController>.Instance.CurrentSkin == Skin.Default;
    }

    private bool IsClockAvailable(Skin skin)
    {
        return ShopPanel.Instance.IsSpecificThemePurchased(skin) || skin == Skin.Default;
    }
}

/// <summary>
/// Serializable snapshot produced by ToClockData and applied by FromClockData.
/// </summary>
[Serializable]
public class ClockData
{
    public ClockController.ClockType ClockType { get; set; }
    public ClockController.ClockSettings BlackClockSettings { get; set; }
    public ClockController.ClockSettings WhiteClockSettings { get; set; }

    public bool IsActive { get; set; }
    public bool IsSwitchButtonShown { get; set; }
    public bool IsSwitchButtonsActive { get; set; }

    public ClockController.ClockState ClockState { get; set; }
}

/*
 * Builds the in-world clock panel that turns button presses into GlobalCalls requests and mirrors
 * ClockController state back onto 3D buttons, labels and the switch-button places. It registers
 * itself with the controller in Awake and listens for settings, initialisation, switch and type
 * events. The activate/deactivate flow flips the switch buttons, tells the controller the prior
 * shown state, and rotates back to this panel with a one-shot guard in AfterOpen.
 * IsSwitchButtonsShown tracks what is visible, while IsSwitchButtonsActive tracks whether the user
 * enabled them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ClockPanel : CustomPanel
{
    private const string PAUSE = "PAUSE";

    private const string DEACTIVATE = "DEACTIVATE";
    private const string ACTIVATE = "ACTIVATE";
    private const string RESET = "RESET";
    private const string RESET_AD = "RESET (AD)";

    private const string SETTING_TEXT_BLACK = "Black: {0}\n";
    private const string SETTING_TEXT_DELAY = "Delay: {0}\n";
    private const string SETTING_TEXT_WHITE = "White: {0}\n";
    private const string SETTING_TEXT_DELAY_TYPE = "{0}";

    /// <summary>
    /// Layer mask for layer 26 alone, used by IsAboveSwitchButton.
    /// </summary>
    private const int SWITCH_BUTTON_MASK = 1 << 26;

    [SerializeField]
    private UITextFrame3D currentSettings;

    [SerializeField]
    private UIButton3D pauseButton;

    [SerializeField]
    private UIButton3D activateDeactivateButton;

    [SerializeField]
    private UIButton3D resetButton;

    [SerializeField]
    private UIButton3DRadioGroup buttonRadioGroup;

    [SerializeField]
    private List<ClockTypeButton> clockTypeButtons;

    [Serializable]
    struct ClockTypeButton
    {
        public ClockController.ClockType ClockType;
        public UIButton3D Button;
    }

    [SerializeField]
    private List<ClockButtonSwitchPlace> switchButtonPlaces;

    /// <summary>
    /// Set by ChangeSwitchButtonsState so the rotation back to this panel does not re-run the full
    /// AfterOpen setup.
    /// </summary>
    private bool isActivateDeactivateButtonPressed;

    public event Action<bool> SwitchButtonsStateChanged;

    /// <summary>
    /// Whether the switch buttons are currently visible; Show/HideSwitchButtons keep it in step
    /// with the places.
    /// </summary>
    public bool IsSwitchButtonsShown { get; set; }
    /// <summary>
    /// Whether the user has enabled the switch buttons; AfterOpen shows them only when this is
    /// true.
    /// </summary>
    public bool IsSwitchButtonsActive { get; set; }

    /// <summary>
    /// First throws if no entry in clockTypeButtons matches the current type. The matching button
    /// is deactivated, and SyncPanelButtons later clicks a type button only while it is still
    /// active.
    /// </summary>
    private void Awake()
    {
        Singleton<ClockController>.Instance.SetClockPanel(this);

        pauseButton.SetDelayBeforeAction(0);

        UpdateSettingsText();

        clockTypeButtons.First(b => b.ClockType == Singleton<ClockController>.Instance.CurrentType).Button.SetActive(false);

        Singleton<ClockController>.Instance.ClockSettingsChanged += UpdateSettingsText;

        Singleton<ClockController>.Instance.ClockInitialized += OnClockInitialized;

        Singleton<ClockController>.Instance.ClockSwitched += OnClockSwitched;

        Singleton<ClockController>.Instance.ClockTypeChanged += SyncPanelButtons;

        CardChessClock.CardChessClockDetected += OnCardChessClockDetected;
    }

    /// <summary>
    /// Skips the rest exactly once after an activate/deactivate rotation, clearing the flag.
    /// Otherwise it initialises the controller on first open and refreshes visibility and labels.
    /// </summary>
    public override void AfterOpen()
    {
        base.AfterOpen();

        if (isActivateDeactivateButtonPressed)
        {
            isActivateDeactivateButtonPressed = false;
            return;
        }

        if (!Singleton<ClockController>.Instance.IsInitialized)
        {
            Singleton<ClockController>.Instance.Init();
        }

        if (IsSwitchButtonsActive)
        {
            ShowSwitchButtons();
        }

        if (CardChessClock.Instance)
        {
            CardChessClock.Instance.SetActive(true);
        }

        SetActivateDeactivateButtonLabel();

        SetResetButtonLabel();
    }

    #region Button Callbacks

    /// <summary>
    /// Acts only while running and captures each side's left seconds, using 0 for a missing timer,
    /// so the pause carries explicit times.
    /// </summary>
    public void OnPauseClick()
    {
        if (!Singleton<ClockController>.Instance.IsPaused)
        {
            ClockTimerHandler blackTimer = Singleton<ClockController>.Instance.BlackClock;
            ClockTimerHandler whiteTimer = Singleton<ClockController>.Instance.WhiteClock;

            double blackLeftTime = 0;
            double whiteLeftTime = 0;
            if (blackTimer.Timer != null)
            {
                blackLeftTime = blackTimer.Timer.LeftTime.TotalSeconds;
            }
            if (whiteTimer.Timer != null)
            {
                whiteLeftTime = whiteTimer.Timer.LeftTime.TotalSeconds;
            }
        
            GlobalCalls.Instance.CallPauseClock(blackLeftTime, whiteLeftTime);
        }
    }

    public void OnResetClick()
    {
        GlobalCalls.Instance.CallResetClock(true);
    }

    public void OnChangeSettingsClick()
    {
    }

    public void OnStandardTypeClick()
    {
        GlobalCalls.Instance.CallSetClockType(ClockController.ClockType.Standard);
    }

    public void OnFischerTypeClick()
    {
        GlobalCalls.Instance.CallSetClockType(ClockController.ClockType.Fischer);
    }

    public void OnBronsteinTypeClick()
    {
        GlobalCalls.Instance.CallSetClockType(ClockController.ClockType.Bronstein);
    }

    public void OnDelayTypeClick()
    {
        GlobalCalls.Instance.CallSetClockType(ClockController.ClockType.Delay);
    }

    /// <summary>
    /// Sends the current State along with both sides' left seconds, using 0 for a missing timer.
    /// </summary>
    public void OnSwitchTimerClick()
    {
        ClockTimerHandler blackTimer = Singleton<ClockController>.Instance.BlackClock;
        ClockTimerHandler whiteTimer = Singleton<ClockController>.Instance.WhiteClock;

        double blackLeftTime = 0;
        double whiteLeftTime = 0;
        if (blackTimer.Timer != null)
        {
            blackLeftTime = blackTimer.Timer.LeftTime.TotalSeconds;
        }

        if (whiteTimer.Timer != null)
        {
            whiteLeftTime = whiteTimer.Timer.LeftTime.TotalSeconds;
        }

        ClockController.ClockState state = Singleton<ClockController>.Instance.State;

        GlobalCalls.Instance.CallSwitchTimer(blackLeftTime, whiteLeftTime, state);
    }

    public void OnActiveDeactiveButtonClick()
    {
        GlobalCalls.Instance.CallChangeSwitchButtonsState();
    }

    /// <summary>
    /// The event gets the shown state before toggling: true means the buttons are about to hide.
    /// The label handler is attached for a single rotation and updates midway, and
    /// ResetRotatorEvents detaches both handlers when the reveal ends.
    /// </summary>
    public void ChangeSwitchButtonsState()
    {
        IsSwitchButtonsActive = !IsSwitchButtonsActive;

        isActivateDeactivateButtonPressed = true;

        SwitchButtonsStateChanged.SafeInvoke(IsSwitchButtonsShown);

        if (IsSwitchButtonsShown)
        {
            HideSwitchButtons();
        }
        else
        {
            ShowSwitchButtons();
        }

        SettingsPanelRotator.RevealOnMiddle += SetActivateDeactivateButtonLabel;
        SettingsPanelRotator.RevealOnEnded += ResetRotatorEvents;

        Singleton<SettingsController>.Instance.Rotator.RotateToPanel(PanelType.Clock);
    }

    private void ResetRotatorEvents()
    {
        SettingsPanelRotator.RevealOnMiddle -= SetActivateDeactivateButtonLabel;
        SettingsPanelRotator.RevealOnEnded -= ResetRotatorEvents;
    }

    public void SetActivateDeactivateButtonLabel()
    {
        activateDeactivateButton.SetLabel(IsSwitchButtonsShown ? DEACTIVATE : ACTIVATE);
    }

    #endregion

    #region UI Update

    /// <summary>
    /// Example for a non-Standard type: a Black line, a Delay line, a White line and another Delay
    /// line, each ending in a newline. Fischer then appends the delay type, read from white only;
    /// SetDelayType keeps both sides equal.
    /// </summary>
    private void UpdateSettingsText()
    {
        currentSettings.Text = string.Format(SETTING_TEXT_BLACK, Singleton<ClockController>.Instance.BlackClockSettings.Time.ToClockTime());
        if (Singleton<ClockController>.Instance.CurrentType != ClockController.ClockType.Standard)
        {
            currentSettings.Text += string.Format(SETTING_TEXT_DELAY, Singleton<ClockController>.Instance.BlackClockSettings.Delay);
        }

        currentSettings.Text += string.Format(SETTING_TEXT_WHITE, Singleton<ClockController>.Instance.WhiteClockSettings.Time.ToClockTime());
        if (Singleton<ClockController>.Instance.CurrentType != ClockController.ClockType.Standard)
        {
            currentSettings.Text += string.Format(SETTING_TEXT_DELAY, Singleton<ClockController>.Instance.WhiteClockSettings.Delay);
        }

        if (Singleton<ClockController>.Instance.CurrentType == ClockController.ClockType.Fischer)
        {
            currentSettings.Text += string.Format(SETTING_TEXT_DELAY_TYPE, Singleton<ClockController>.Instance.WhiteClockSettings.DelayType);
        }
    }

    #endregion

    #region Chess Clock Interactions

    /// <summary>
    /// Places on the bottom side show black's time and delay, and all others show white's. This
    /// reads Timer.LeftTime, so it relies on Init having created both timers before raising the
    /// event.
    /// </summary>
    private void OnClockInitialized()
    {
        ClockTimerHandler whiteTimer = Singleton<ClockController>.Instance.WhiteClock;
        ClockTimerHandler blackTimer = Singleton<ClockController>.Instance.BlackClock;

        foreach (ClockButtonSwitchPlace buttonPlace in switchButtonPlaces)
        {
            ButtonChessClock buttonClock = buttonPlace.GetClock();
            if (buttonPlace.GetSide() == BoardSide.Bottom)
            {
                buttonClock.OnClockUpdated(blackTimer.Timer.LeftTime, Singleton<ClockController>.Instance.BlackClockSettings.Delay);
            }
            else
            {
                buttonClock.OnClockUpdated(whiteTimer.Timer.LeftTime, Singleton<ClockController>.Instance.WhiteClockSettings.Delay);
            }
        }
    }

    /// <summary>
    /// No-op when already shown, so repeated calls do not re-run the places' Show; the card clock
    /// is touched only once it is initialised.
    /// </summary>
    public void ShowSwitchButtons()
    {
        if (IsSwitchButtonsShown)
        {
            return;
        }

        foreach (ClockButtonSwitchPlace place in switchButtonPlaces)
        {
            place.Show();
        }

        if (CardChessClock.IsInitialized)
        {
            CardChessClock.Instance.SetActive(true);
        }

        IsSwitchButtonsShown = true;
    }

    public void HideSwitchButtons()
    {
        if (!IsSwitchButtonsShown)
        {
            return;
        }

        foreach (ClockButtonSwitchPlace place in switchButtonPlaces)
        {
            place.Hide();
        }

        if (CardChessClock.IsInitialized)
        {
            CardChessClock.Instance.SetActive(false);
        }

        IsSwitchButtonsShown = false;
    }

    /// <summary>
    /// A card clock detected later takes the current visibility of the switch buttons.
    /// </summary>
    private void OnCardChessClockDetected()
    {
        CardChessClock.Instance.SetActive(IsSwitchButtonsShown);
    }

    public void OnClockSwitched()
    {
        foreach (ClockButtonSwitchPlace place in switchButtonPlaces)
        {
            place.SetActiveUsingClockState();
        }
    }

    /// <summary>
    /// Selects the current type's button through the radio group only while it is active; First
    /// throws if no button matches.
    /// </summary>
    public void SyncPanelButtons()
    {
        ClockController.ClockType clockType = Singleton<ClockController>.Instance.CurrentType;
        UIButton3D button = clockTypeButtons.First(b => b.ClockType == clockType).Button;
        if (button.IsActive())
        {
            buttonRadioGroup.OnButtonClick(button);
        }
    }

    public void SetActiveSwitchButtons(bool active)
    {
        foreach (ClockButtonSwitchPlace place in switchButtonPlaces)
        {
            place.SetActiveDirectly(active);
        }
    }

    public void UpdateSwitchButtons()
    {
        foreach (ClockButtonSwitchPlace place in switchButtonPlaces)
        {
            place.UpdateButtonSettings();
        }
    }
    #endregion

    public void SetPauseButtonActive(bool active)
    {
        pauseButton.SetActive(active);
    }

    /// <summary>
    /// Shows the ad variant of the reset label unless the current theme is purchased, matching
    /// ResetClock's ad condition.
    /// </summary>
    public void SetResetButtonLabel()
    {
        bool boardIsPurchased = ShopPanel.Instance.IsCurrentThemePurchased();
        resetButton.SetLabel(boardIsPurchased ? RESET : RESET_AD);
    }

    /// <summary>
    /// With board tracking initialised, this casts straight down up to maxDistance. Otherwise it
    /// tests a radius-1 sphere at pos and ignores maxDistance. Both consider layer 26 only.
    /// </summary>
    public bool IsAboveSwitchButton(Vector3 pos, float maxDistance)
    {
        if (ChessboardTrackingHandler.Instance.Initialized)
        {
            return Physics.Raycast(pos, Vector3.down, maxDistance, SWITCH_BUTTON_MASK);
        }

        return Physics.OverlapSphere(pos, 1, SWITCH_BUTTON_MASK).Length > 0;
    }
}

using System;
using UnityEngine;

/// <summary>
/// A place beside the board holding one chess clock switch: a ButtonCube3D pressed with the card
/// and the clock of its side on it. Pressing it ends its side's turn and passes the turn to the
/// other side for every player. The button is up and pressable only while the place is shown and
/// active.
/// </summary>
public class ClockButtonSwitchPlace : MonoBehaviour
{
    [SerializeField]
    private BoardSide side;

    [SerializeField]
    private ButtonCube3D button;

    [SerializeField]
    private ButtonChessClock clock;

    private bool isShown;
    private bool isActive = true;

    private void Awake()
    {
        button.ButtonClicked += OnButtonClicked;
    }

    private void OnDestroy()
    {
        button.ButtonClicked -= OnButtonClicked;
    }

    public ButtonChessClock GetClock()
    {
        return clock;
    }

    public BoardSide GetSide()
    {
        return side;
    }

    public void Show()
    {
        isShown = true;
        button.TextVisibility = true;
        UpdateButtonState();
    }

    public void Hide()
    {
        isShown = false;
        button.TextVisibility = false;
        UpdateButtonState();
    }

    /// <summary>
    /// Only the side whose turn it is can press; before the first switch both sides can.
    /// </summary>
    public void SetActiveUsingClockState()
    {
        ClockController.ClockState state = Singleton<ClockController>.Instance.State;
        SetActiveDirectly(state == ClockController.ClockState.None || state == GetOwnTurn());
    }

    public void SetActiveDirectly(bool active)
    {
        isActive = active;
        UpdateButtonState();
    }

    /// <summary>
    /// Redraws the clock for the current clock type from this side's timer, or from its settings
    /// while the timer is removed.
    /// </summary>
    public void UpdateButtonSettings()
    {
        ClockController controller = Singleton<ClockController>.Instance;
        bool isBlack = side == BoardSide.Bottom;

        ClockTimerHandler timer = isBlack ? controller.BlackClock : controller.WhiteClock;
        ClockController.ClockSettings settings = isBlack ? controller.BlackClockSettings : controller.WhiteClockSettings;

        TimeSpan leftTime = timer.Timer != null ? timer.Timer.LeftTime : settings.Time;
        clock.OnClockUpdated(leftTime, settings.Delay);
    }

    /// <summary>
    /// ResetButton lifts a pressed button again; an inactive or hidden place keeps it sunk.
    /// </summary>
    private void UpdateButtonState()
    {
        if (isShown && isActive)
        {
            button.ResetButton();
        }
        else
        {
            button.Active = false;
        }
    }

    private ClockController.ClockState GetOwnTurn()
    {
        return side == BoardSide.Bottom ? ClockController.ClockState.BlackTurn : ClockController.ClockState.WhiteTurn;
    }

    private ClockController.ClockState GetOtherTurn()
    {
        return side == BoardSide.Bottom ? ClockController.ClockState.WhiteTurn : ClockController.ClockState.BlackTurn;
    }

    /// <summary>
    /// The panel sends both times and the new state to every player, who switch the clocks.
    /// </summary>
    private void OnButtonClicked(ButtonCube3D pressedButton)
    {
        Singleton<ClockController>.Instance.SetClockState(GetOtherTurn());
        Singleton<ClockController>.Instance.ClockPanel.OnSwitchTimerClick();
    }
}

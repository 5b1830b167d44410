/*
 * Swaps the clock settings screen between one shared set of controls and per-side controls, and
 * sets up the increment widgets for the current clock type. In Awake it registers with
 * ClockController, indexes every active ClockSettingsButton by GameObject name and hooks each
 * one's press event. Those presses drive the static SettingsStep, which the buttons read right
 * after raising the event. Repeat presses of one button raise the step from 1 to 5, and any other
 * button brings it back to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClockSettingsPanel : CustomPanel
{
    private const float CONTROLLERS_OFFSET_X = -0.075f;

    /// <summary>
    /// Counts the repeat presses after the first that are needed before the step becomes 5. With 3,
    /// a new button starts at step 1 and count 0, and the fourth press in a row reaches count 3 and
    /// uses step 5.
    /// </summary>
    [SerializeField] private int clicksInRowForStepIncreasing;
    [SerializeField] private UIToggle3D differentSettingsToggle;
    [SerializeField] private GameObject commonClockSettings;
    [SerializeField] private GameObject separateClockSettings;
    [SerializeField] private GameObject addIncrementBeforeMoveToggle;
    [SerializeField] private GameObject[] incrementFields;
    [SerializeField] private GameObject[] separateControllers;

    private Dictionary<string, ClockSettingsButton> clockSettingsButtons;
    private ClockSettingsButton lastPressedButton;
    private int sameButtonClickedInRow;
    private bool isSeparateMode;

    public static int SettingsStep { get; private set; }
    public event Action<bool> SettingsModeChanged;

    private void Awake()
    {
        ClockController.Instance.SetClockSettingsPanel(this);
        ClockController.Instance.ClockTypeChanged += OnClockTypeChanged;
        InitSettingsButtons();
    }

    protected override void Start()
    {
        base.Start();
        isSeparateMode = differentSettingsToggle.IsEnabled;
        // Only the layout: telling the controller the mode would reset the clock and drop the
        // times restored from the last session.
        commonClockSettings.SetActive(!isSeparateMode);
        separateClockSettings.SetActive(isSeparateMode);
        OnClockTypeChanged();
    }

    private void InitSettingsButtons()
    {
        // FindObjectsOfType skips inactive objects, so only buttons active at Awake are indexed.
        // Two buttons with the same name make Add throw.
        ClockSettingsButton[] buttons = FindObjectsOfType<ClockSettingsButton>();

        clockSettingsButtons = new Dictionary<string, ClockSettingsButton>();

        foreach (ClockSettingsButton button in buttons)
        {
            clockSettingsButtons.Add(button.name, button);
            button.SettingsButtonPressed += OnSettingsButtonPressed;
        }
    }

    public ClockSettingsButton GetSettingsButton(string name)
    {
        return clockSettingsButtons.ContainsKey(name) ? clockSettingsButtons[name] : null;
    }

    public void ToggleSettingsMode(bool isSeparate)
    {
        isSeparateMode = isSeparate;

        // While this panel is on screen, the layout swap waits for the middle of the rotator's
        // reveal. ResetRotatorEvents unhooks both handlers when the reveal ends, so later
        // rotations do not swap again. Otherwise the swap applies at once.
        if (SettingsController.Instance.Rotator.CurrentPanelType == PanelType.ClockSettings)
        {
            SettingsPanelRotator.RevealOnMiddle += SetPanelOptions;
            SettingsPanelRotator.RevealOnEnded += ResetRotatorEvents;
            SettingsController.Instance.Rotator.RotateToPanel(PanelType.ClockSettings);
        }
        else
        {
            SetPanelOptions();
        }
    }

    private void ResetRotatorEvents()
    {
        SettingsPanelRotator.RevealOnMiddle -= SetPanelOptions;
        SettingsPanelRotator.RevealOnEnded -= ResetRotatorEvents;
    }

    private void SetPanelOptions()
    {
        commonClockSettings.SetActive(!isSeparateMode);
        separateClockSettings.SetActive(isSeparateMode);
        SettingsModeChanged.SafeInvoke(isSeparateMode);
    }

    public void ToggleIncrementMode(bool isBefore)
    {
        ClockController.Instance.SetDelayType(isBefore ? ClockController.ClockDelayType.Before : ClockController.ClockDelayType.After);
    }

    private void OnClockTypeChanged()
    {
        // Only Fischer shows the before-or-after toggle. Every type but Standard shows the
        // increment fields and moves the side controllers to x = -0.075 in local space.
        addIncrementBeforeMoveToggle.SetActive(ClockController.Instance.CurrentType == ClockController.ClockType.Fischer);

        foreach (GameObject incrementField in incrementFields)
        {
            incrementField.SetActive(ClockController.Instance.CurrentType != ClockController.ClockType.Standard);
        }

        if (ClockController.Instance.CurrentType == ClockController.ClockType.Standard)
        {
            foreach (GameObject separateController in separateControllers)
            {
                separateController.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            foreach (GameObject separateController in separateControllers)
            {
                separateController.transform.localPosition = CONTROLLERS_OFFSET_X * Vector3.right;
            }
        }
    }

    private void OnSettingsButtonPressed(ClockSettingsButton settingsButton)
    {
        // An ad is only prepared when a press happens while the clock is not paused, the network
        // is up and the debug ad switch is on.
        if (!ClockController.Instance.IsPaused && NetworkStatus.NetworkAvailable && DebugUI.debugAdsEnabled)
        {
            ShopManager.Instance.Ads.LocalAdPrepare();
        }

        if (settingsButton == lastPressedButton)
        {
            sameButtonClickedInRow++;
            if (sameButtonClickedInRow >= clicksInRowForStepIncreasing)
            {
                SettingsStep = 5;
            }
        }
        else
        {
            SettingsStep = 1;
            sameButtonClickedInRow = 0;
        }

        lastPressedButton = settingsButton;
    }
}

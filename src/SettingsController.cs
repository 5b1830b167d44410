/*
 * Owner of the settings box: its panel rotator, its 3D switches found by GameObject name, and the
 * hit tests that tell whether the card's grabber is over the box's buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsController : Singleton<SettingsController>
{
    #region Constants

    /// <summary>
    /// Single physics layer, layer 16, that holds the settings box's buttons and switches.
    /// </summary>
    private const int SETTINGS_BUTTON_MASK = 1 << 16;

    #endregion

    private Dictionary<string, UIToggle3D> toggles;

    public SettingsPanelRotator Rotator { get; private set; }

    /// <summary>
    /// The panel facing up, or the last real one while the box turns to none.
    /// </summary>
    public PanelType CurrentPanel
    {
        get { return Rotator.CurrentPanelType; }
    }

    /// <summary>
    /// Set once the box has shown a panel here or on the partner's phone; later tracking of the box
    /// then places it without the reveal rotation.
    /// </summary>
    public bool SettingsPanelShown { get; set; }

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        Rotator = GetComponentInChildren<SettingsPanelRotator>(true);

        // Switches on hidden panels are included; each switch needs a name of its own.
        toggles = new Dictionary<string, UIToggle3D>();
        foreach (UIToggle3D toggle in GetComponentsInChildren<UIToggle3D>(true))
            toggles.Add(toggle.name, toggle);
    }

    #region Toggles

    public UIToggle3D GetToggle(string name)
    {
        return toggles[name];
    }

    /// <summary>
    /// Puts every switch back to its starting state.
    /// </summary>
    public void ResetToggles()
    {
        foreach (UIToggle3D toggle in toggles.Values)
            toggle.Toggle(toggle.ToggleOnAwake);
    }

    /// <summary>
    /// The states of the switches a session keeps; those that forbid saving are left out.
    /// </summary>
    public List<ToggleData> GetTogglesData()
    {
        List<ToggleData> togglesData = new List<ToggleData>();
        foreach (UIToggle3D toggle in toggles.Values)
        {
            if (!toggle.ForbidSaving)
                togglesData.Add(new ToggleData(toggle.name, toggle.IsEnabled));
        }

        return togglesData;
    }

    /// <summary>
    /// Restores a session's switches. A new session has no data: its saved switches start as they
    /// do at launch. Switches that forbid saving keep their state either way.
    /// </summary>
    public void SetTogglesStatus(List<ToggleData> togglesData)
    {
        if (togglesData == null)
        {
            foreach (UIToggle3D toggle in toggles.Values)
            {
                if (!toggle.ForbidSaving)
                    toggle.Toggle(toggle.ToggleOnAwake);
            }

            return;
        }

        foreach (ToggleData data in togglesData)
        {
            UIToggle3D toggle;
            if (toggles.TryGetValue(data.name, out toggle) && !toggle.ForbidSaving)
                toggle.Toggle(data.isEnabled);
        }
    }

    #endregion

    #region Panels

    /// <summary>
    /// Panels a loaded session may reopen. The lobby depends on a connection the session does not
    /// restore, and None shows no panel.
    /// </summary>
    public static bool IsPanelSavable(PanelType type)
    {
        switch (type)
        {
            case PanelType.Settings:
            case PanelType.Shop:
            case PanelType.GameModes:
            case PanelType.Clock:
            case PanelType.ClockSettings:
                return true;
            default:
                return false;
        }
    }

    #endregion

    #region Hit tests

    /// <summary>
    /// With board tracking ready it casts 'maxDistance' straight down; otherwise it checks a sphere
    /// of radius 1 and ignores maxDistance, as ClockPanel.IsAboveSwitchButton does for its layer.
    /// </summary>
    public static bool IsAboveSettings(Vector3 position, float maxDistance)
    {
        if (ChessboardTrackingHandler.Instance.Initialized)
        {
            return Physics.Raycast(position, Vector3.down, maxDistance, SETTINGS_BUTTON_MASK);
        }

        return Physics.OverlapSphere(position, 1, SETTINGS_BUTTON_MASK).Length > 0;
    }

    /// <summary>
    /// The button straight below the position, within maxDistance, or null. Switches and other
    /// parts of the box on the same layer give null.
    /// </summary>
    public UIButton3D GetButtonAbove(Vector3 position, float maxDistance)
    {
        RaycastHit hit;
        if (Physics.Raycast(position, Vector3.down, out hit, maxDistance, SETTINGS_BUTTON_MASK))
        {
            return hit.collider.GetComponent<UIButton3D>();
        }

        return null;
    }

    #endregion
}

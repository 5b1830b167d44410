/*
 * Drives the lobby face of the 3D settings panel: the local player number, the partner-number
 * entry while connecting, and the room controls with voice toggles once in a room. SwitchToState
 * records the target state at once but, while the panel is active, applies the layout through a
 * coroutine hosted on the SettingsController that first waits for the panel rotator to settle.
 * When the lobby face is in front, the change is hidden by rotating away, applying it and rotating
 * back. In a room, the two voice toggles are ordered by numeric player code, and push-to-talk or
 * continuous mode drive the local phone's VoiceRecorder.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class LobbyPanel : CustomPanel
{
    // === FIELDS === //
    [SerializeField]
    private TextMeshPro playerText;
    [SerializeField]
    private TextMeshPro partnerText;
    [SerializeField]
    private GameObject inRoomControls;
    [SerializeField]
    private GameObject connectControls;
    [SerializeField]
    private UIButton3D enterRoomButton;
    [SerializeField]
    private UIButton3D leaveRoomButton;
    [SerializeField]
    private UIPushButton3D pushToTalkButton;
    [SerializeField]
    private UIToggle3D voiceToggle1;
    [SerializeField]
    private UIToggle3D voiceToggle2;
    [SerializeField]
    private UIToggle3D deviceDisplayToggle;

    /// <summary>
    /// Pending state-change coroutine; it runs on the SettingsController instance, so it must also
    /// be stopped through that instance.
    /// </summary>
    private Coroutine switchStateCoroutine;

    // === PROPERTIES === //
    public DigitsPanel Digits { get; private set; }

    /// <summary>
    /// Target state, set before any deferred coroutine applies it, so it can run ahead of what is
    /// on screen.
    /// </summary>
    public State CurrentState { get; private set; }


    // === METHODS === //
    // Runtime methods
    private void Awake()
    {
        // The digits entry sits under the connect controls and is looked up once here.
        Digits = connectControls.GetComponentInChildren<DigitsPanel>();
        pushToTalkButton.OnClick.AddListener(PushToTalkButtonClick);
        pushToTalkButton.OnClickEnd.AddListener(PushToTalkButtonClickEnd);
    }

    protected override void Start()
    {
       base.Start();
        // Start always lays out the Connecting view; CurrentState already defaults to Connecting
        // as the enum's first member.
        SetState(State.Connecting);
        NetworkController.LocalNetworkConnectionChanged += SwitchDeviceDisplayToggle;
    }

    // Public API
    public void SwitchToState(State state)
    {
        // A request for the current state is ignored, so a pending transition is not restarted.
        if (CurrentState == state)
            return;

        CurrentState = state;

        // With the panel out of the active hierarchy there is nothing to animate, so the layout is
        // applied at once.
        if (!gameObject.activeInHierarchy)
        {
            SetState(state);
            return;
        }

        // Any earlier pending change is stopped first so only the newest request is applied.
        Singleton<SettingsController>.Instance.SafeStopCoroutine(switchStateCoroutine);

        if (Singleton<SettingsController>.Instance.CurrentPanel != PanelType.Lobby)
            switchStateCoroutine = Singleton<SettingsController>.Instance.StartCoroutine(SetStateAfterRotation(state));
        else
            switchStateCoroutine = Singleton<SettingsController>.Instance.StartCoroutine(RotateToState(state));
    }

    // Private behavior methods
    private IEnumerator RotateToState(State state)
    {
        // Rotating to None turns the lobby face away so the layout swap is not seen.
        Singleton<SettingsController>.Instance.Rotator.RotateToPanel(PanelType.None);

        yield return SetStateAfterRotation(state);

        Singleton<SettingsController>.Instance.Rotator.RotateToPanel(PanelType.Lobby);
    }

    private IEnumerator SetStateAfterRotation(State state)
    {
        // Polls once per frame until the rotator reports no transition.
        while (SettingsPanelRotator.InTransition)
            yield return null;

        SetState(state);
    }

    private void SetState(State state)
    {
        // The player label is refreshed on every layout pass.
        playerText.text = "PLAYER #" + LobbyController.PlayerCode;

        switch (state)
        {
            case State.Connecting:
                inRoomControls.SetActive(false);
                connectControls.SetActive(true);

                enterRoomButton.SetLabel("ENTER ROOM");
                leaveRoomButton.SetLabel("LAST ROOM");

                UpdatePartnerCode(LobbyController.PartnerCode);

                if (LobbyController.State == LobbyState.WaitingForPartner)
                {
                    // The tooltip duration is float.MaxValue, so it stays until another tooltip
                    // replaces it.
                    PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Your player number is " +
                    LobbyController.PlayerCode + "\nEnter other player number: " + LobbyController.PartnerCode,
                    CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
                }

                break;

            case State.InRoom:
                inRoomControls.SetActive(true);
                connectControls.SetActive(false);
                enterRoomButton.SetLabel("ROOM");
                leaveRoomButton.SetLabel("EXIT ROOM");

                // On a local network connection both voice toggles are forced off, locked and
                // given a generic label.
                if (NetworkController.LocalNetworkConnection)
                {
                    partnerText.text = "LOCAL NETWORK";

                    voiceToggle1.AllowToggle = false;
                    voiceToggle1.Toggle(false);
                    voiceToggle2.AllowToggle = false;
                    voiceToggle2.Toggle(false);
                    voiceToggle1.SetLabel("VOICE");
                    voiceToggle2.SetLabel("VOICE");
                }
                else
                {
                    partnerText.text = "ALONE IN ROOM";
                    SetVoiceToggles();
                }

                break;
        }
    }

    /// <summary>
    /// On a local network connection the device display toggle is switched off and locked;
    /// otherwise it is switched on and unlocked.
    /// </summary>
    private void SwitchDeviceDisplayToggle(bool localNetworkConnection)
    {
        deviceDisplayToggle.Toggle(!localNetworkConnection);
        deviceDisplayToggle.AllowToggle = !localNetworkConnection;
    }

    private void SetVoiceToggles()
    {
        voiceToggle1.Toggle(false);
        voiceToggle2.Toggle(false);

        // Both codes must parse as integers or int.Parse throws. Example: player "412", partner
        // "731": 412 < 731, so voiceToggle1 shows 412; on the partner's device the comparison
        // flips and 412 still lands on voiceToggle1. Equal codes take the else branch.
        if (int.Parse(LobbyController.PlayerCode) < int.Parse(LobbyController.PartnerCode))
        {
            SetPlayerToggle(voiceToggle1);
            SetPartnerToggle(voiceToggle2);
        }
        else
        {
            SetPlayerToggle(voiceToggle2);
            SetPartnerToggle(voiceToggle1);
        }
    }

    private void SetPlayerToggle(UIToggle3D toggle)
    {
        toggle.SetLabel(LobbyController.PlayerCode);
        toggle.AllowToggle = true;
        // Only the local player's toggle is interactive, and it drives continuous transmission.
        toggle.OnToggle.AddListener(SetContinuousVoiceTransmission);
    }

    private void SetPartnerToggle(UIToggle3D toggle)
    {
        toggle.SetLabel(LobbyController.PartnerCode);
        toggle.AllowToggle = false;
        // The partner's toggle is display only, so its listeners are cleared.
        toggle.OnToggle.RemoveAllListeners();
    }

    public void UpdatePartnerCode(string code)
    {
        partnerText.text = "JOIN PLAYER #" + code;
    }

    public void SetTextToPartnerTextField(string text)
    {
        partnerText.text = text;
    }

    /// <summary>
    /// Continuous mode sets Transmit and Detect together and hides the push-to-talk button, because
    /// the two modes exclude each other.
    /// </summary>
    public void SetContinuousVoiceTransmission(bool toEnable)
    {
        PhoneNetworkSync.LocalPhone.VoiceRecorder.Transmit = toEnable;
        PhoneNetworkSync.LocalPhone.VoiceRecorder.Detect = toEnable;
        pushToTalkButton.SetActive(!toEnable);
    }

    /// <summary>
    /// Transmission lasts only while the push-to-talk button is held; OnClickEnd turns it off.
    /// </summary>
    public void PushToTalkButtonClick()
    {
        PhoneNetworkSync.LocalPhone.VoiceRecorder.Transmit = true;
    }

    public void PushToTalkButtonClickEnd()
    {
        PhoneNetworkSync.LocalPhone.VoiceRecorder.Transmit = false;
    }

    // === NESTED === //
    // Types //
    public enum State { Connecting, InRoom }
}

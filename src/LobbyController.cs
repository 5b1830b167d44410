/*
 * Pairs two players through four-digit player codes. Each player's own code is generated once and
 * kept in PlayerPrefs. The partner's code is typed digit by digit and merged with the player's own
 * code into an eight-character room code, with the same result on both sides. Coroutines leave any
 * current room, wait for the master connection, join or create the room, then wait up to about a
 * minute for the partner. Other paths rejoin the last saved room, pick singleplayer or
 * local-network rooms on master connection, and after a disconnect grace period fall back to
 * waiting for a partner. Lobby state and codes are static, so other classes read them without the
 * instance.
 */
using UnityEngine;
using UnityEngine.Android;

public class LobbyController : MonoBehaviour
{
    private const string PLAYER_CODE_PREF = "PlayerCode";
    private const string PARTNER_CODE_PREF = "PartnerCode";
    private const string LAST_LOCAL_ROOM_CODE = "LastLocalRoomCode";
    private const string LAST_SIMPLE_ROOM_CODE = "LastSimpleRoomCode";
    private const string LATEST_ROOM_CODE = "LatestRoomCode";

    private const int PLAYER_CODE_LENGTH = 4;
    private const int SIMPLE_CODE_LENGTH = 8;

    public static LobbyState State { get; private set; }
    public static string PlayerCode { get; private set; }
    public static string PartnerCode { get; private set; }
    /// <summary>
    /// A one-shot request read by OnConnectedToMaster and reset there.
    /// </summary>
    public static bool createSingleplayerRoom;

    private bool isPartnerDisconnected;

    public static LobbyController Instance { get; private set; }

    public LobbyPanel LobbyPanel;

    private Coroutine disconnectCoroutine;
    private string roomCode;

    private void Awake()
    {
        // Instance points at whichever controller woke most recently.
        Instance = this;
        State = LobbyState.NotInLobby;

        NetworkController.PlayerConnected += OnConnectionRecovered;
        NetworkController.PlayerDisconnected += OnDisconnected;

        LobbyPanel.Digits.DigitPressed += OnDigitPressed;

        // The stored partner code is blanked first, so the read in CheckCodes finds it empty and
        // roomCode stays empty at startup.
        ClearPartnerCode();
        CheckCodes();
    }

    private string CreatePlayerCode()
    {
        // Each of the four characters is an independent uniform pick from DigitsPanel.DIGITS.
        int numberOfDigits = DigitsPanel.DIGITS.Length;
        string code = string.Empty;

        System.Random r = new System.Random();
        for (int i = 0; i < PLAYER_CODE_LENGTH; i++)
        {
            code += DigitsPanel.DIGITS[r.Next(0, numberOfDigits)];
        }

        return code;
    }

    private string CreateRoomCode(string part1, string part2)
    {
        // Both parts must parse as integers, or int.Parse throws. The numerically smaller code
        // goes first so both players build the same name. For example, "2048" and "0731" give
        // "07312048" on either side.
        if (int.Parse(part1) < int.Parse(part2))
            return part1 + part2;

        return part2 + part1;
    }

    private void ClearPartnerCode()
    {
        PartnerCode = string.Empty;
        roomCode = string.Empty;
        PlayerPrefs.SetString(PARTNER_CODE_PREF, PartnerCode);
    }

    private void CheckCodes()
    {
        // The first run creates and saves a code. Later runs keep it and try to restore the
        // partner.
        PlayerCode = PlayerPrefs.GetString(PLAYER_CODE_PREF, string.Empty);
        if (string.IsNullOrEmpty(PlayerCode))
        {
            PlayerCode = CreatePlayerCode();
            PlayerPrefs.SetString(PLAYER_CODE_PREF, PlayerCode);
        }
        else
        {
            PartnerCode = PlayerPrefs.GetString(PARTNER_CODE_PREF, string.Empty);
            if (!string.IsNullOrEmpty(PartnerCode))
                roomCode = CreateRoomCode(PlayerCode, PartnerCode);
        }
    }

    private void OnConnectedToMaster()
    {
        // Ignored while a pairing attempt is in progress.
        if (State == LobbyState.WaitingForPartner)
            return;

        // The singleplayer branch catches any connection not on a local network. So the next two
        // branches run only on a LAN, where IsLocalNetworkAvailable reduces to its room-code
        // check.
        if (createSingleplayerRoom || !IsLocalNetwork())
        {
            Debug.LogError("CreateSingleplayerRoom");
            NetworkController.CreateSingleplayerRoom();
            LobbyPanel.SwitchToState(LobbyPanel.State.Connecting);
            createSingleplayerRoom = false;
        }
        else if (IsLocalNetworkAvailable())
        {
            Debug.LogError("CreateLocalRoom");
            NetworkController.JoinOrCreateLocalNetworkRoom();
            LobbyPanel.SwitchToState(LobbyPanel.State.InRoom);
        }
        else
        {
            Debug.LogError("CreateRemoteMultiplayerRoom");
            NetworkController.JoinOrCreateMultiplayerRoom(roomCode);
            LobbyPanel.SwitchToState(LobbyPanel.State.InRoom);
        }
    }

    public void OnConnectButtonClick()
    {
        // Ignored until chessboard tracking has initialized.
        if (!ChessboardTrackingHandler.Instance.Initialized)
            return;

        string lastSimpleRoomCode = PlayerPrefs.GetString(LAST_SIMPLE_ROOM_CODE);
        // A saved code room is rejoined directly unless the panel already shows a room. Otherwise
        // the lobby opens.
        if (!string.IsNullOrEmpty(lastSimpleRoomCode) && LobbyPanel.CurrentState != LobbyPanel.State.InRoom)
        {
            JoinRoomWithLatestName(true);
            GlobalCalls.Instance.CallRotateToPanel(PanelType.Lobby);
        }
        else {
            GoToLobby();
        }
    }

    private void GoToLobby()
    {
        GlobalCalls.Instance.CallRotateToPanel(PanelType.Lobby);

        if (State != LobbyState.WaitingForPartner)
            State = LobbyState.InLobby;
        else
            PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Waiting for other player", CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);

        if (LobbyPanel.CurrentState == LobbyPanel.State.Connecting)
            PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Your player number is " + PlayerCode + "\nEnter other player number: " + PartnerCode, CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
    }
        
    private void OnDigitPressed(string digit)
    {
        if (!NetworkStatus.NetworkAvailable)
            return;

        // Digits are appended. Once a fifth arrives the length passes four, so OnPinEntered fires
        // only on reaching exactly four.
        PartnerCode += digit;
        LobbyPanel.UpdatePartnerCode(PartnerCode);

        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Your player number is " + PlayerCode + "\nEnter other player number: " + PartnerCode, CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);

        if (PartnerCode.Length != PLAYER_CODE_LENGTH)
            return;

        OnPinEntered();
    }

    private void JoinRoomWithLatestName(bool noWiFi)
    {
        // The true path always uses the saved code room. The false path looks at the latest room
        // of either kind.
        if (noWiFi)
        {
            CreateRoomByCode();
        }
        else
        {
            string latestRoomCode = PlayerPrefs.GetString(LATEST_ROOM_CODE);

            if (string.IsNullOrEmpty(latestRoomCode))
            {
                PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("You have not visited any room yet!", CardTooltip.DEFAULT_FONT_SIZE, 5);
                return;
            }

            PlayerCard.Local.Components.Tooltip.HideTooltip();

            // An eight-character latest code means a code room. Any other length is treated as a
            // local-network room, tried only on a LAN.
            if (latestRoomCode.Length == SIMPLE_CODE_LENGTH)
                CreateRoomByCode();
            else if (IsLocalNetwork())
                StartCoroutine(CreateRoomByIp());
        }
    }

    private void CreateRoomByCode()
    {
        roomCode = PlayerPrefs.GetString(LAST_SIMPLE_ROOM_CODE);
        
        // The stored code is split into two four-character halves, and the partner is the half
        // that differs from this player's code. For example, "07312048" with player "2048" yields
        // partner "0731".
        string latestPartnerCode = roomCode.Substring(0, PLAYER_CODE_LENGTH);

        PartnerCode = latestPartnerCode.Equals(PlayerCode) ? roomCode.Substring(PLAYER_CODE_LENGTH, PLAYER_CODE_LENGTH) : latestPartnerCode;
        PlayerPrefs.SetString(PARTNER_CODE_PREF, PartnerCode);

        StartCoroutine(CreateRoomAndWaitForPartner(roomCode));
    }

    private System.Collections.IEnumerator CreateRoomByIp()
    {
        // The join is issued only after the client is back on the master server, polled every 0.25
        // s.
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();

        while (PhotonNetwork.connectionStateDetailed != ClientState.ConnectedToMaster)
            yield return new WaitForSeconds(0.25f);

        NetworkController.JoinOrCreateLocalNetworkRoom();
        LobbyPanel.SwitchToState(LobbyPanel.State.InRoom);
    }

    private void OnPinEntered()
    {
        // The microphone request is started but not awaited before the room is created.
        CheckMicrophonePermission();
        roomCode = CreateRoomCode(PlayerCode, PartnerCode);
        StartCoroutine(CreateRoomAndWaitForPartner(roomCode));
    }

    private System.Collections.IEnumerator CreateRoomAndWaitForPartner(string roomCode)
    {
        // UpdateRoomState reads this flag and only handles disconnects when it is false.
        NetworkController.LocalNetworkConnection = false;

        State = LobbyState.WaitingForPartner;
        LobbyPanel.SwitchToState(LobbyPanel.State.InRoom);
        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Waiting for a partner", CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
        // Each nested coroutine runs to completion before the next starts.
        yield return CreateRoom(roomCode);
        yield return WaitForPartner();
    }

    private System.Collections.IEnumerator CreateRoom(string roomCode)
    {
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();

        while (PhotonNetwork.connectionStateDetailed != ClientState.ConnectedToMaster)
            yield return new WaitForSeconds(0.25f);

        NetworkController.JoinOrCreateMultiplayerRoom(roomCode);

        // There is no time limit on the join itself; it is polled every 0.5 s.
        while (!PhotonNetwork.inRoom)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    private System.Collections.IEnumerator WaitForPartner()
    {
        float time = 0;

        // Time is counted in 0.5 s steps, not read from the clock. The timeout comes on the 121st
        // poll, when the total reaches 60.5.
        while (PhotonNetwork.playerList.Length < 2)
        {
            yield return new WaitForSeconds(0.5f);
            time += 0.5f;

            if (time > 60f)
            {
                OnWaitingForPartnerTimeout();
                yield break;
            }
        }

        OnOtherPlayerConnected();
    }

    private void OnOtherPlayerConnected()
    {
        State = LobbyState.InLobby;
        // The partner code is persisted only once the partner has actually joined.
        PlayerPrefs.SetString(PARTNER_CODE_PREF, PartnerCode);
        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Other player connected. Enjoy the game!", CardTooltip.DEFAULT_FONT_SIZE, 5);
        LobbyPanel.SetTextToPartnerTextField("JOINED PLAYER #" + PartnerCode);

        if (State != LobbyState.WaitingForPartner)
            State = LobbyState.NotInLobby;
    }

    private void OnWaitingForPartnerTimeout()
    {
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();

        // Reuses the clear handler, which sets InLobby, blanks the partner code and re-enables the
        // digit buttons.
        OnClearPinButtonClick();
        LobbyPanel.SwitchToState(LobbyPanel.State.Connecting);
        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Other player did not enter the room", CardTooltip.DEFAULT_FONT_SIZE, 10);
    }

    public void OnLastRoomButtonClick()
    {
        // Leaving a room stops every coroutine on this object, including partner waits and the
        // disconnect timer. It also flags the next master connection to create a singleplayer
        // room.
        if (LobbyPanel.CurrentState == LobbyPanel.State.InRoom)
        {
            StopAllCoroutines();

            PartnerCode = string.Empty;
            roomCode = string.Empty;

            createSingleplayerRoom = true;
            LobbyPanel.Digits.SetActiveButtons(true);

            if (!NetworkStatus.NetworkAvailable)
            {
                GoToGame();
                LobbyPanel.SwitchToState(LobbyPanel.State.Connecting);
            }
            else
            {
            
                // After leaving, OnConnectedToMaster reads the singleplayer flag set above.
                PhotonNetwork.LeaveRoom();

                PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Your player number is " + PlayerCode + "\nEnter other player number: " + PartnerCode, CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
                LobbyPanel.SwitchToState(LobbyPanel.State.Connecting);
            }
        }
        else
        {
            JoinRoomWithLatestName(false);
        }
    }

    public void OnClearPinButtonClick()
    {
        State = LobbyState.InLobby;

        ClearPartnerCode();
        LobbyPanel.UpdatePartnerCode(PartnerCode);

        LobbyPanel.Digits.SetActiveButtons(true);

        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Your player number is " + PlayerCode + "\nEnter other player number: ", CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
    }

    public void OnBackButtonClick()
    {
        PlayerCard.Local.Components.Tooltip.HideTooltip();
        GoToGame();
    }

    private void GoToGame()
    {
        GlobalCalls.Instance.CallRotateToPanel(PanelType.Settings);

        // A pending partner wait keeps WaitingForPartner even when the settings panel is shown.
        if (State != LobbyState.WaitingForPartner)
            State = LobbyState.NotInLobby;
    }

    public void SaveRoomCode(string roomCode)
    {
        Debug.LogError("SaveRoomCode => " + roomCode);
        // Eight-character codes are saved as code rooms and all other lengths as local rooms. The
        // latest code is always saved, and its length later picks the path in
        // JoinRoomWithLatestName.
        if (roomCode.Length == SIMPLE_CODE_LENGTH)
        {
            PlayerPrefs.SetString(LAST_SIMPLE_ROOM_CODE, roomCode);
        }
        else
        {
            PlayerPrefs.SetString(LAST_LOCAL_ROOM_CODE, roomCode);
        }

        PlayerPrefs.SetString(LATEST_ROOM_CODE, roomCode);
    }

    private void OnConnectionRecovered(PhotonPlayer player)
    {
        // Acts only after UpdateRoomState has marked the partner as gone.
        if (isPartnerDisconnected)
        {
            OnOtherPlayerConnected();
            isPartnerDisconnected = false;
        }
    }

    private void OnDisconnected(PhotonPlayer player)
    {
        // Repeated disconnects restart the grace period instead of stacking timers.
        if (disconnectCoroutine != null)
            StopCoroutine(disconnectCoroutine);

        disconnectCoroutine = StartCoroutine(DisconnectTimeout());
    }

    private System.Collections.IEnumerator DisconnectTimeout()
    {
        yield return new WaitForSeconds(NetworkController.DISCONNECT_TIMEOUT);
        UpdateRoomState();
    }

    private void UpdateRoomState()
    {
        disconnectCoroutine = null;

        // Only remote multiplayer rooms left with exactly one player fall back to waiting.
        // Local-network connections and singleplayer rooms are ignored.
        if (NetworkController.LocalNetworkConnection || PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 1 || PhotonNetwork.room.MaxPlayers <= 1)
            return;

        State = LobbyState.WaitingForPartner;
        LobbyPanel.SwitchToState(LobbyPanel.State.InRoom);
        LobbyPanel.SetTextToPartnerTextField("ALONE IN ROOM");
        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Waiting for a partner", CardTooltip.DEFAULT_FONT_SIZE, float.MaxValue);
        isPartnerDisconnected = true;
    }

    private void CheckMicrophonePermission()
    {
        if (Permission.HasUserAuthorizedPermission(Permission.Microphone))
        {
        }
        else
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }
    }

    private bool IsLocalNetworkAvailable()
    {
        // True when no code is set or the code is longer than a simple code, and the device is on
        // a LAN.
        return (string.IsNullOrEmpty(roomCode) || roomCode.Length > SIMPLE_CODE_LENGTH) && IsLocalNetwork();
    }

    private bool IsLocalNetwork()
    {
        return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
    }
}

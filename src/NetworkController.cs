using UnityEngine;
using System.Collections;
using Photon;
using System;

public class NetworkController : PunBehaviour
{
    private static bool syncDevice = true;
    public static bool IsPlayerSpectator { get; private set; }
    public static bool SyncDevice { get { return syncDevice; } private set { syncDevice = value; } }
    public static string CheckIpLink { get; private set; }
    public static event Action<PhotonPlayer> PlayerConnected;
    public static event Action<PhotonPlayer> PlayerDisconnected;
    public static event Action SpectatorJoinedToRoom;
    public static event Action<bool> LocalNetworkConnectionChanged;
    public static event Action<PhotonPlayer> MasterClientSwitched;

    private Coroutine waitingForNetworkCoroutine = null;
    private bool disconnectedOnPause = false;
    private Coroutine disconnectCoroutine = null;
    private static string gameOffset = null;

    public static NetworkController Instance;
    public const int SEND_RATE = 20;
    public const float SEND_TIME = 1f;
    public const float DISCONNECT_TIMEOUT = 5f;
    public const int NETWORK_VERSION = 0;

    public static bool LocalNetworkConnection
    {
        get { return localNetworkConnection; }
        set
        {
            localNetworkConnection = value;
            LocalNetworkConnectionChanged.SafeInvoke(localNetworkConnection);
        }
    }
    private static bool localNetworkConnection = false;
    private bool goOfflineAfterDisconnect = true;

    #region Base Scripts
    private void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        PhotonNetwork.sendRate = NetworkController.SEND_RATE;
        PhotonNetwork.sendRateOnSerialize = NetworkController.SEND_RATE;
        PhotonNetwork.autoJoinLobby = false;
        CheckIpLink = "http://checkip.example/ar/ip.php?id=" + SystemInfo.deviceUniqueIdentifier;
    }
    #endregion

    #region Starting room
    public static void StartMultiplayerGame(int boardOffset)
    {
        gameOffset = boardOffset.ToString();
        Instance.ConnectToPhoton();
    }
    public static void LeaveRoomAndCreateNew()
    {
        PhotonNetwork.LeaveRoom(false);
        LobbyController.createSingleplayerRoom = true;
    }
    private void ConnectToPhoton()
    {
        if (gameOffset == null)
        {
#if DEBUG_MODE
            Debug.LogWarning("<color=#00ffffff>Network:</color> No game offset specified");
#endif
            return;
        }

        if(NetworkStatus.NetworkAvailable)
        {
            PhotonNetwork.ConnectUsingSettings(gameOffset + ":" + NETWORK_VERSION);
#if DEBUG_MODE
            Debug.Log("<color=#00ffffff>Network:</color> Connection via " + gameOffset + ":" + NETWORK_VERSION);
#endif
        }
        else
        {
            ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
#if DEBUG_MODE
            Debug.Log("<color=#00ffffff>Network:</color> Network not available; try go offline");
#endif
            if (goOfflineAfterDisconnect)
            {
                GoOfflineAndWaitForNetwork();
            }
            else
            {
#if DEBUG_MODE
                Debug.LogWarning("<color=#00ffffff>Network:</color> Go offline already in progress");
#endif
            }
        }
    }
    public static void CreateSingleplayerRoom()
    {
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Creating new singleplayer room..");
#endif
        RoomOptions roomOptions = new RoomOptions()
        {
            MaxPlayers = 1,
            EmptyRoomTtl = 0,
            PlayerTtl = 0
        };
        PhotonNetwork.CreateRoom(null, roomOptions, null);
        ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
        LocalNetworkConnection = true;
    }
    public static void JoinOrCreateLocalNetworkRoom()
    {
        if (NetworkStatus.NetworkAvailable)
        {
            JoinOrCreateMultiplayerRoom(NetworkStatus.IP.ToString());
            LocalNetworkConnection = true;
        }
        else
        {
            CreateSingleplayerRoom();
        }
    }
    public static void JoinOrCreateMultiplayerRoom(string roomName)
    {
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Creating new multiplayer room..");
#endif
        //Saving networking id
        LobbyController.Instance.SaveRoomCode(roomName);
        //Creating room
        int numberOfPlayers = DebugController.SpectatorsEnabled ? 3 : 2;
        RoomOptions roomOptions = new RoomOptions()
        {
            MaxPlayers = (byte)numberOfPlayers,
            EmptyRoomTtl = 0,
            PlayerTtl = 0
        };
        PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, null);
        LocalNetworkConnection = false;
    }
    #endregion

    #region Network events
    public override void OnConnectedToMaster()
    {
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Connected to master");
#endif
    }
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Failed to join, try to create room");
#endif
        CreateSingleplayerRoom();
    }
    public override void OnJoinedRoom()
    {
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Joined room " + PhotonNetwork.room.Name);
#endif
        if (PhotonNetwork.room.PlayerCount < 3)
        {
            IsPlayerSpectator = false;
            PhotonNetwork.Instantiate("NetworkLogic", Vector3.zero, Quaternion.identity, 0);
            PhotonNetwork.Instantiate("PhoneSync", new Vector3(100f, 100f, 100f), Quaternion.identity, 0);
            if (PhotonNetwork.isMasterClient && PhotonNetwork.room.PlayerCount > 1)
            {
                GlobalCalls.Instance.CallSyncPanel(SettingsPanelRotator.CurrentPanel.Type);
            }
        }
        else
        {
            IsPlayerSpectator = true;
            SetDeviceSyncOverNetwork(true);
            SpectatorJoinedToRoom.SafeInvoke();
            Debug.LogError("Spectator joined! PhotonNetwork.room.PlayerCount => " + PhotonNetwork.room.PlayerCount);
        }
        AnalyticsService.NetworkAction("Joined room");
        MasterClientSwitched.SafeInvoke(PhotonNetwork.masterClient);
    }
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        AnalyticsService.NetworkAction("Photon player connected");
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> New player connected: " + newPlayer);
#endif
        ModeTimeCounterAnalytics.Instance.StartMultiplayerCounter();
        PlayerConnected.SafeInvoke(newPlayer);
    }
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
        AnalyticsService.NetworkAction("Photon player disconnected");
#if DEBUG_MODE
        Debug.Log("<color=#00ffffff>Network:</color> Other player disconnected: " + otherPlayer);
#endif
        PlayerDisconnected.SafeInvoke(otherPlayer);
    }
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
#if DEBUG_MODE 
        Debug.Log("<color=#00ffffff>Network:</color> New master client: " + (newMasterClient == PhotonNetwork.player ? "You" : newMasterClient.ToString()));
#endif
        MasterClientSwitched.SafeInvoke(newMasterClient);
    }
    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        AnalyticsService.Error("Failed to connect to photon " + cause);
#if DEBUG_MODE 
        Debug.LogWarning("<color=#00ffffff>Network:</color> Failed to connect: " + cause);
#endif

        ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
    }
    public override void OnConnectionFail(DisconnectCause cause)
    {
        AnalyticsService.Error("Connection lost " + cause);
#if DEBUG_MODE 
        Debug.LogWarning("<color=#00ffffff>Network:</color> Connection lost: " + cause);
#endif
        ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
    }
    public override void OnDisconnectedFromPhoton()
    {
#if DEBUG_MODE
        Debug.LogWarning("<color=#00ffffff>Network:</color> Disconnected from Photon");
#endif
        AnalyticsService.Error("Disconnected from photon");
        ModeTimeCounterAnalytics.Instance.StartSingleplayerCounter();
        if (goOfflineAfterDisconnect)
        {
            GoOfflineAndWaitForNetwork();
        }
    }
    private void GoOfflineAndWaitForNetwork()
    {
#if DEBUG_MODE
        Debug.LogWarning("<color=#00ffffff>Network:</color> Switched to offline mode");
#endif
        PhotonNetwork.offlineMode = true;
        this.SafeStopCoroutine(ref waitingForNetworkCoroutine);
        waitingForNetworkCoroutine = StartCoroutine(WaitForNetworkAndReconnect());
    }
    private IEnumerator WaitForNetworkAndReconnect()
    {
        while (!NetworkStatus.NetworkAvailable)
        {
            yield return new WaitForSeconds(1f);
        }
        goOfflineAfterDisconnect = false;
        PhotonNetwork.Disconnect();
        yield return WaitForDisconnectAndConnect();
    }
    private IEnumerator WaitForDisconnectAndConnect()
    {
        yield return new WaitForSeconds(0.5f);
        while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            yield return new WaitForSeconds(0.25f);
        }
        yield return new WaitForSeconds(2f);
        goOfflineAfterDisconnect = true;
        ConnectToPhoton();
    }
    #endregion
    #region Manual disconnect processing
    private void OnApplicationPause(bool pause)
    {
        if (pause && PhotonNetwork.connectionState == ConnectionState.Connected
            && !PhotonNetwork.offlineMode)
        {
            disconnectedOnPause = true;
            goOfflineAfterDisconnect = false;
            PhotonNetwork.Disconnect();
        }
        else if (!pause && disconnectedOnPause)
        {
            disconnectedOnPause = false;
            this.SafeStopCoroutine(ref disconnectCoroutine);
            disconnectCoroutine = StartCoroutine(WaitForDisconnectAndConnect());
        }
    }
    #endregion
    public void SetDeviceSyncOverNetwork(bool toSync)
    {
        SyncDevice = toSync;
    }
}

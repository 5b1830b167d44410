/*
 * Sends game actions through Photon RPCs so every player in the room applies them. Most public
 * Call overrides send an RPC named by one of the string constants, and the matching [PunRPC]
 * handler on each receiving client runs the base GlobalCalls version, which does the local work.
 * The target decides who runs it: All includes the sender, Others excludes it, and MasterClient
 * sends it only to the room host. Pieces travel as their names and are looked up in
 * ChessPiecesHolder.Controllers on arrival, while session, history and shop objects travel as
 * bytes from NetworkSerialize and are rebuilt by NetworkDeserialize. Awake makes this instance
 * GlobalCalls.Instance for the owning player or a spectator, and OnDestroy hands that role back to
 * the local player card. The session handshake shares the static serverResponded flag between a
 * five-second wait coroutine and the client-side reply handler.
 */
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Helpers.Serializable;
using UnityEngine;

/// <summary>
/// Inherits the local behaviour from GlobalCalls and overrides its Call methods so they go over the
/// network before that behaviour runs.
/// </summary>
public class NetworkCalls : GlobalCalls
{
    /// <summary>
    /// Photon finds a handler by the method name in the string, so each value must match a [PunRPC]
    /// method below exactly. RPC_SYNCSHOPSIDES, for example, maps to RPC_CallSyncShopSides.
    /// </summary>
    private const string RPC_STARTNEWHIGHLIGHTING = "RPC_StartNewHighlighting";
    private const string RPC_ENDHIGHLIGHTING = "RPC_EndHighlighting";
    private const string RPC_SETGAMEMODE = "RPC_SetGameMode";
    private const string RPC_SETGAMEFEATURE = "RPC_SetGameFeature";
    private const string RPC_TRANSFORMTONEXTTYPE = "RPC_TransformToNextType";
    private const string RPC_SYNCONSERVER = "RPC_SyncOnServer";
    private const string RPC_SYNCONCLIENT = "RPC_SyncOnClient";
    private const string RPC_SERVERHASSESSION = "RPC_ServerHasSession";
    private const string RPC_SERVERHASNOSESSION = "RPC_ServerHasNoSession";
    private const string RPC_LOADSESSION = "RPC_LoadSession";
    private const string RPC_SESSIONREADY = "RPC_SessionReady";
    private const string RPC_LOADSERVERCURRENTSESSION = "RPC_LoadServerCurrentSession";
    private const string RPC_SYNCLOADEDSESSION = "RPC_SyncLoadedSession";
    private const string RPC_ROTATETOPANEL = "RPC_RotateToPanel";
    private const string RPC_TOGGLESWITCH = "RPC_ToggleSwitch";
    private const string RPC_RESETTOGGLES = "RPC_ResetToggles";
    private const string RPC_SETSKIN = "RPC_SetSkin";
    private const string RPC_WATCHADREMOTE = "RPC_WatchAdRemote";
    private const string RPC_RESET = "RPC_Reset";
    private const string RPC_RECEIVEUPDATE = "RPC_ReceiveUpdate";
    private const string RPC_LOADPIECEASDEAD = "RPC_LoadPieceAsDead";
    private const string RPC_HISTORYEVENT = "RPC_HistoryEvent";
    private const string RPC_SAVEHISTORYSTATE = "RPC_SaveHistoryState";
    private const string RPC_SYNCCURRENTSTATE = "RPC_SyncCurrentState";
    private const string RPC_UPDATESHOP = "RPC_UpdateShop";
    private const string RPC_UPDATESHOPITEM = "RPC_UpdateShopItem";
    private const string RPC_SWITCHSIDEBUTTONPRESSED = "RPC_SwitchSideButtonPressed";
    private const string RPC_SYNCSHOPSIDES = "RPC_CallSyncShopSides";
    private const string RPC_MOVEPIECEONFALLENDETACH = "RPC_MovePieceOnFallenDetach";
    private const string RPC_SETCLOCKTYPE = "RPC_SetClockType";
    private const string RPC_PAUSECLOCK = "RPC_PauseClock";
    private const string RPC_RESUMECLOCK = "RPC_ResumeClock";
    private const string RPC_RESETCLOCK = "RPC_ResetClock";
    private const string RPC_SWITCHTIMER = "RPC_SwitchTimer";
    private const string RPC_CLOCKSETTINGSCHANGE = "RPC_ClockSettingsChange";
    private const string RPC_CHANGESWITCHBUTTONSSTATE = "RPC_ChangeSwitchButtonsState";
    private const string RPC_SYNCSHOPITEMLEFTTRIALTIME = "RPC_SyncShopItemLeftTrialTime";
    private const string RPC_PLAYCLICKSOUND = "RPC_PlayClickSound";
    private const string RPC_SYNCPANEL = "RPC_SyncPanel";

    /// <summary>
    /// Both events pass this instance and fire from Awake and OnDestroy.
    /// </summary>
    public static event Action<NetworkCalls> NetworkCallsSpawned;
    public static event Action<NetworkCalls> NetworkCallsDestroyed;

    /// <summary>
    /// Assigned in Awake from the same GameObject; every RPC send in the class goes through it.
    /// </summary>
    public PhotonView photonView { get; private set; }
    /// <summary>
    /// Static, so it is shared by all instances. ServerResponseWaiter clears it, and
    /// RPC_SyncOnClient sets it when a reply arrives.
    /// </summary>
    private static bool serverResponded;

    // The types that the session, history, mode and shop data sent in RPCs are made of; the
    // formatter builds no other type from received bytes.
    private static readonly Type[] networkTypes =
    {
        typeof(SessionData), typeof(Skin), typeof(GameModeType), typeof(PanelType), typeof(ToggleData), typeof(List<ToggleData>),
        typeof(ChessPieceData), typeof(List<ChessPieceData>), typeof(SVector3), typeof(SQuaternion), typeof(HistoryData), typeof(HistoryState),
        typeof(ClockData), typeof(ClockController.ClockType), typeof(ClockController.ClockSettings), typeof(ClockController.ClockDelayType),
        typeof(ClockController.ClockState), typeof(ShopItemNetworkModel), typeof(List<ShopItemNetworkModel>), typeof(ItemState),
        typeof(TimerElement), typeof(TimerType)
    };

    /// <summary>
    /// Copies the highlighter and session manager from the current GlobalCalls.Instance before this
    /// object may replace it. Both instances then drive the same shared components; if the order
    /// were reversed, the copy would come from this object itself.
    /// </summary>
    protected override void Awake()
    {
        photonView = GetComponent<PhotonView>();
        cubesHighlighter = GlobalCalls.Instance.cubesHighlighter;
        sessionsManager = GlobalCalls.Instance.sessionsManager;

        // Other players' copies of this object still exist and receive RPCs, but they never become
        // the global instance for this client.
        if (photonView.isMine || NetworkController.IsPlayerSpectator)
        {
            GlobalCalls.Instance = this;
        }

        NetworkCallsSpawned.SafeInvoke(this);
    }

    private void OnDestroy()
    {
        if (GlobalCalls.Instance == this)
        {
            // Falls back to the GlobalCalls component on the local player card so calls keep a
            // target after this object goes away.
            GlobalCalls.Instance = PlayerCard.Local.GetComponent<GlobalCalls>();
        }

        NetworkCallsDestroyed.SafeInvoke(this);
    }

    /// <summary>
    /// Turns an object into BinaryFormatter bytes, because Photon can carry byte arrays but not
    /// these game types. A null input gives null, not an empty array, and the type must be marked
    /// serializable or Serialize throws.
    /// </summary>
    public static byte[] NetworkSerialize<T>(T data)
    {
        if (data != null)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                binaryFormatter.Serialize(memoryStream, data);
                return memoryStream.ToArray();
            }
        }

        return null;
    }

    /// <summary>
    /// A null array gives null. The binder rejects any type outside networkTypes by throwing
    /// SerializationException. If the stream holds an allowed type that is not T, the "as" cast
    /// returns null rather than throwing.
    /// </summary>
    public static T NetworkDeserialize<T>(byte[] array) where T : class
    {
        if (array != null)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new NetworkTypesBinder() };

            using (MemoryStream memoryStream = new MemoryStream(array))
            {
                return binaryFormatter.Deserialize(memoryStream) as T;
            }
        }

        return null;
    }

    private sealed class NetworkTypesBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Matches on FullName only, so assemblyName is never looked at; Array.Find returns the
            // first matching entry.
            Type type = Array.Find(networkTypes, networkType => networkType.FullName == typeName);

            if (type == null)
            {
                throw new SerializationException("Type " + typeName + " is not sent over the network");
            }

            return type;
        }
    }

    /// <summary>
    /// BoardPoints become Vector2 values, because Photon can send Vector2 and arrays of it. The
    /// piece is sent as its name, and with All the sender highlights through its own handler as
    /// well.
    /// </summary>
    public override void CallStartNewHighlighting(GameObject piece, BoardPoint currentPoint, BoardPoint[] availableMoves)
    {
        Vector2 current = currentPoint.ToVector();
        Vector2[] available = new Vector2[availableMoves.Length];

        for (int i = 0; i < available.Length; i++)
        {
            available[i] = availableMoves[i].ToVector();
        }

        photonView.RPC(RPC_STARTNEWHIGHLIGHTING, PhotonTargets.All, piece.name, current, available);
    }

    /// <summary>
    /// Rebuilds the BoardPoints in the same order. The lookup relies on every client using the same
    /// piece names as keys in ChessPiecesHolder.Controllers.
    /// </summary>
    [PunRPC]
    void RPC_StartNewHighlighting(string name, Vector2 current, Vector2[] available)
    {
        BoardPoint currentPoint = new BoardPoint(current);
        BoardPoint[] availableMoves = new BoardPoint[available.Length];

        for (int i = 0; i < availableMoves.Length; i++)
        {
            availableMoves[i] = new BoardPoint(available[i]);
        }

        base.CallStartNewHighlighting(Singleton<ChessPiecesHolder>.Instance.Controllers[name].gameObject, currentPoint, availableMoves);
    }

    public override void CallEndHighlighting(GameObject piece)
    {
        photonView.RPC(RPC_ENDHIGHLIGHTING, PhotonTargets.All, piece.name);
    }

    [PunRPC]
    void RPC_EndHighlighting(string name)
    {
        base.CallEndHighlighting(Singleton<ChessPiecesHolder>.Instance.Controllers[name].gameObject);
    }

    public override void CallSetGameMode(GameModeType mode)
    {
        photonView.RPC(RPC_SETGAMEMODE, PhotonTargets.All, mode);
    }

    [PunRPC]
    void RPC_SetGameMode(GameModeType mode)
    {
        base.CallSetGameMode(mode);
    }

    public override void CallSetGameFeature(GameFeature feature, bool toEnable)
    {
        photonView.RPC(RPC_SETGAMEFEATURE, PhotonTargets.All, feature, toEnable);
    }

    [PunRPC]
    void RPC_SetGameFeature(GameFeature feature, bool toEnable)
    {
        base.CallSetGameFeature(feature, toEnable);
    }

    public override void CallTransformToNextType(ChessPiece piece)
    {
        photonView.RPC(RPC_TRANSFORMTONEXTTYPE, PhotonTargets.All, piece.name);
    }

    [PunRPC]
    void RPC_TransformToNextType(string name)
    {
        base.CallTransformToNextType(Singleton<ChessPiecesHolder>.Instance.Controllers[name]);
    }

    /// <summary>
    /// The wait is started before the RPC is sent, so the flag is cleared before any reply can set
    /// it. The device identifier goes only to the master client.
    /// </summary>
    public override void CallSyncOnServer()
    {
        StartCoroutine(ServerResponseWaiter());
        photonView.RPC(RPC_SYNCONSERVER, PhotonTargets.MasterClient, SystemInfo.deviceUniqueIdentifier);
    }

    /// <summary>
    /// For example, if the master's RPC_SyncOnClient arrives after 3 seconds, the flag is true at
    /// the 5-second check and nothing happens. If no reply arrives, the client leaves the room and
    /// creates a new one.
    /// </summary>
    IEnumerator ServerResponseWaiter()
    {
        serverResponded = false;
        yield return new WaitForSeconds(5.0f);

        if (!serverResponded)
        {
            NetworkController.LeaveRoomAndCreateNew();
        }
    }

    [PunRPC]
    void RPC_SyncOnServer(string clientId)
    {
        sessionsManager.SyncOnServer(clientId);
    }

    public override void CallSyncOnClient()
    {
        // Sent to everyone but the caller, carrying this device's identifier and whether its
        // settings panel is open, so receivers can mark the server as having responded.
        photonView.RPC(RPC_SYNCONCLIENT, PhotonTargets.Others, SystemInfo.deviceUniqueIdentifier, Singleton<SettingsController>.Instance.SettingsPanelShown);
    }

    [PunRPC]
    void RPC_SyncOnClient(string serverId, bool settingsShown)
    {
        serverResponded = true;
        sessionsManager.SyncOnClient(serverId);

        // Can only open the settings panel on the receiver; a false value leaves its current state
        // alone.
        if (settingsShown)
        {
            Singleton<SettingsController>.Instance.SettingsPanelShown = true;
        }
    }

    public override void CallServerHasSession(int version, DateTime date)
    {
        // DateTime is not a Photon parameter type, so it travels as the long from ToBinary, and
        // the handler rebuilds it with FromBinary.
        photonView.RPC(RPC_SERVERHASSESSION, PhotonTargets.Others, SystemInfo.deviceUniqueIdentifier, version, date.ToBinary());
    }

    [PunRPC]
    void RPC_ServerHasSession(string serverId, int version, long date)
    {
        // Others already excludes the sender's own client, so this check drops the message only
        // where the receiver's device identifier equals the sender's.
        if (SystemInfo.deviceUniqueIdentifier == serverId)
        {
            Debug.Log("Same id");
            return;
        }

        sessionsManager.SyncOnClient(serverId);
        sessionsManager.OnServerHasSession(version, DateTime.FromBinary(date));
    }

    public override void CallServerHasNoSession()
    {
        photonView.RPC(RPC_SERVERHASNOSESSION, PhotonTargets.Others, SystemInfo.deviceUniqueIdentifier);
    }

    [PunRPC]
    void RPC_ServerHasNoSession(string serverId)
    {
        if (SystemInfo.deviceUniqueIdentifier == serverId) return;

        sessionsManager.SyncOnClient(serverId);
        sessionsManager.OnServerHasNoSession();
    }

    public override void CallLoadServerSession()
    {
        // Only the master client rebuilds the game from its stored session.
        photonView.RPC(RPC_LOADSESSION, PhotonTargets.MasterClient);
    }

    [PunRPC]
    void RPC_LoadSession()
    {
        sessionsManager.UpdateGameFromSession();
    }

    public override void CallSessionReady(bool wasLoadedPreviously, SessionData data)
    {
        // With All the sender deserializes its own bytes too. A null session becomes null bytes,
        // and the handler then passes null to OnSessionReady.
        photonView.RPC(RPC_SESSIONREADY, PhotonTargets.All, wasLoadedPreviously, NetworkSerialize<SessionData>(data));
    }

    [PunRPC]
    void RPC_SessionReady(bool wasLoadedPreviously, byte[] sessionData)
    {
        sessionsManager.OnSessionReady(wasLoadedPreviously, NetworkDeserialize<SessionData>(sessionData));
    }

    public override void CallLoadServerCurrentSession()
    {
        photonView.RPC(RPC_LOADSERVERCURRENTSESSION, PhotonTargets.MasterClient);
    }

    /// <summary>
    /// Runs on the master, which replies to Others rather than only to the requester, so every
    /// non-master client resyncs to the master's current session.
    /// </summary>
    [PunRPC]
    void RPC_LoadServerCurrentSession()
    {
        photonView.RPC(RPC_SYNCLOADEDSESSION, PhotonTargets.Others, NetworkSerialize<SessionData>(SessionSaver.GetCurrentSession()));
    }

    [PunRPC]
    void RPC_SyncLoadedSession(byte[] sessionData)
    {
        sessionsManager.SyncSessionOnClient(NetworkDeserialize<SessionData>(sessionData));
    }

    public override void CallRotateToPanel(PanelType type)
    {
        photonView.RPC(RPC_ROTATETOPANEL, PhotonTargets.All, type);
    }

    [PunRPC]
    void RPC_RotateToPanel(PanelType type)
    {
        base.CallRotateToPanel(type);
    }

    public override void CallToggleSwitch(string name, bool toEnable)
    {
        photonView.RPC(RPC_TOGGLESWITCH, PhotonTargets.All, name, toEnable);
    }

    [PunRPC]
    void RPC_ToggleSwitch(string name, bool toEnable)
    {
        base.CallToggleSwitch(name, toEnable);
    }

    public override void CallResetToggles()
    {
        photonView.RPC(RPC_RESETTOGGLES, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_ResetToggles()
    {
        base.CallResetToggles();
    }

    /// <summary>
    /// The master applies the skin directly; any other client asks the master to do it. The
    /// master's RPC_SetSkin then rebroadcasts, so every client applies the change in the order the
    /// master accepts it.
    /// </summary>
    public override void CallSetSkinImmediately(Skin skin)
    {
        if (PhotonNetwork.isMasterClient)
        {
            RPC_SetSkin(skin, true);
        }
        else
        {
            photonView.RPC(RPC_SETSKIN, PhotonTargets.MasterClient, skin, true);
        }
    }

    public override void CallSetSkin(Skin skin)
    {
        if (PhotonNetwork.isMasterClient)
        {
            RPC_SetSkin(skin, false);
        }
        else
        {
            photonView.RPC(RPC_SETSKIN, PhotonTargets.MasterClient, skin, false);
        }
    }

    /// <summary>
    /// For example, when client B calls CallSetSkin(s), the master runs this with false and applies
    /// s, then sends it to Others including B. B applies s once and does not rebroadcast, because
    /// it is not the master.
    /// </summary>
    [PunRPC]
    void RPC_SetSkin(Skin skin, bool immediately)
    {
        if (immediately == false)
        {
            base.CallSetSkin(skin);
        }
        else
        {
            base.CallSetSkinImmediately(skin);
        }

        // Only the master forwards, so a skin change reaches each client once and never loops
        // back.
        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC(RPC_SETSKIN, PhotonTargets.Others, skin, immediately);
        }
    }

    /// <summary>
    /// Sent only to the other players, who open the panel from the same side and get ads ready.
    /// </summary>
    public override void WatchAdClicked(bool isLeft)
    {
        photonView.RPC(RPC_WATCHADREMOTE, PhotonTargets.Others, isLeft);
    }

    [PunRPC]
    void RPC_WatchAdRemote(bool isLeft)
    {
        Singleton<SettingsController>.Instance.Rotator.OpenFromLeft = isLeft;
        Singleton<ShopManager>.Instance.Ads.NetworkAdPrepare();
    }

    public override void CallReset()
    {
        photonView.RPC(RPC_RESET, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_Reset()
    {
        base.CallReset();
    }

    /// <summary>
    /// Undo and redo share one RPC; the bool picks which base method runs on arrival.
    /// </summary>
    public override void CallUndo()
    {
        photonView.RPC(RPC_HISTORYEVENT, PhotonTargets.All, true);
    }

    public override void CallRedo()
    {
        photonView.RPC(RPC_HISTORYEVENT, PhotonTargets.All, false);
    }

    [PunRPC]
    void RPC_HistoryEvent(bool isUndo)
    {
        if (isUndo)
        {
            base.CallUndo();
        }
        else
        {
            base.CallRedo();
        }
    }

    /// <summary>
    /// The sender already has this transform, so only the others receive it and pass it to the
    /// piece's NetworkSync.
    /// </summary>
    public override void SendPieceUpdate(ChessPiece piece, Vector3 position, Quaternion rotation)
    {
        photonView.RPC(RPC_RECEIVEUPDATE, PhotonTargets.Others, piece.name, position, rotation);
    }

    [PunRPC]
    void RPC_ReceiveUpdate(string pieceName, Vector3 position, Quaternion rotation)
    {
        Singleton<ChessPiecesHolder>.Instance.Controllers[pieceName].NetworkSync.ReceiveUpdate(position, rotation);
    }

    public override void CallLoadPieceAsDead(string pieceName)
    {
        photonView.RPC(RPC_LOADPIECEASDEAD, PhotonTargets.All, pieceName);
    }

    [PunRPC]
    void RPC_LoadPieceAsDead(string pieceName)
    {
        base.CallLoadPieceAsDead(pieceName);
    }

    public override void CallMovePieceOnFallenDetach(ChessPiece piece, Vector3 targetPosition, float duration)
    {
        photonView.RPC(RPC_MOVEPIECEONFALLENDETACH, PhotonTargets.All, piece.name, targetPosition, duration);
    }

    [PunRPC]
    void RPC_MovePieceOnFallenDetach(string pieceName, Vector3 position, float duration)
    {
        base.CallMovePieceOnFallenDetach(Singleton<ChessPiecesHolder>.Instance.Controllers[pieceName], position, duration);
    }

    /// <summary>
    /// Sends a snapshot of the sender's current state to the others, who apply it with
    /// Execute(true).
    /// </summary>
    public override void CallSyncCurrentState()
    {
        photonView.RPC(RPC_SYNCCURRENTSTATE, PhotonTargets.Others, NetworkSerialize<HistoryState>(HistoryState.GetCurrentState()));
    }

    [PunRPC]
    void RPC_SyncCurrentState(byte[] state)
    {
        NetworkDeserialize<HistoryState>(state).Execute(true);
    }

    /// <summary>
    /// With All, the sender also stores a state deserialized from the bytes, so every client, the
    /// sender included, keeps an equal rebuilt copy.
    /// </summary>
    public override void CallSaveHistoryState(HistoryState state)
    {
        photonView.RPC(RPC_SAVEHISTORYSTATE, PhotonTargets.All, NetworkSerialize<HistoryState>(state));
    }

    [PunRPC]
    void RPC_SaveHistoryState(byte[] state)
    {
        base.CallSaveHistoryState(NetworkDeserialize<HistoryState>(state));
    }

    /// <summary>
    /// Shop lists and single items go only to the others; the sender's shop already holds these
    /// values.
    /// </summary>
    public override void CallUpdateShop(List<ShopItemNetworkModel> shopItemModels)
    {
        photonView.RPC(RPC_UPDATESHOP, PhotonTargets.Others, NetworkSerialize<List<ShopItemNetworkModel>>(shopItemModels));
    }

    public override void CallUpdateShopItem(ShopItemNetworkModel shopItemModel)
    {
        photonView.RPC(RPC_UPDATESHOPITEM, PhotonTargets.Others, NetworkSerialize<ShopItemNetworkModel>(shopItemModel));
    }

    [PunRPC]
    void RPC_UpdateShop(byte[] shopItemsBytes)
    {
        List<ShopItemNetworkModel> shopItemModels = NetworkDeserialize<List<ShopItemNetworkModel>>(shopItemsBytes);
        ShopPanel.Instance.UpdateShopFromNetwork(shopItemModels);
    }

    [PunRPC]
    void RPC_UpdateShopItem(byte[] shopItemBytes)
    {
        ShopItemNetworkModel shopItemModel = NetworkDeserialize<ShopItemNetworkModel>(shopItemBytes);
        ShopPanel.Instance.UpdateShopItemFromNetwork(shopItemModel);
    }

    public override void CallSwitchSideButtonPressed()
    {
        photonView.RPC(RPC_SWITCHSIDEBUTTONPRESSED, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_SwitchSideButtonPressed()
    {
        base.CallSwitchSideButtonPressed();
    }

    public override void CallSyncShopSides()
    {
        photonView.RPC(RPC_SYNCSHOPSIDES, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_CallSyncShopSides()
    {
        base.CallSyncShopSides();
    }

    public override void CallSetClockType(ClockController.ClockType clockType)
    {
        photonView.RPC(RPC_SETCLOCKTYPE, PhotonTargets.All, clockType);
    }

    [PunRPC]
    void RPC_SetClockType(ClockController.ClockType clockType)
    {
        base.CallSetClockType(clockType);
    }

    /// <summary>
    /// The sender's remaining times travel with the call, so every client pauses on the same values
    /// instead of its own timer.
    /// </summary>
    public override void CallPauseClock(double blackLeftTime, double whiteLeftTime)
    {
        photonView.RPC(RPC_PAUSECLOCK, PhotonTargets.All, blackLeftTime, whiteLeftTime);
    }

    [PunRPC]
    void RPC_PauseClock(double blackLeftTime, double whiteLeftTime)
    {
        base.CallPauseClock(blackLeftTime, whiteLeftTime);
    }

    public override void CallResumeClock()
    {
        photonView.RPC(RPC_RESUMECLOCK, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_ResumeClock()
    {
        base.CallResumeClock();
    }

    public override void CallResetClock(bool showsAd)
    {
        photonView.RPC(RPC_RESETCLOCK, PhotonTargets.All, showsAd);
    }

    [PunRPC]
    void RPC_ResetClock(bool showsAd)
    {
        base.CallResetClock(showsAd);
    }

    /// <summary>
    /// Both remaining times and the new clock state are sent together, so each client switches to
    /// the same values at once.
    /// </summary>
    public override void CallSwitchTimer(double blackLeftTime, double whiteLeftTime, ClockController.ClockState state)
    {
        photonView.RPC(RPC_SWITCHTIMER, PhotonTargets.All, blackLeftTime, whiteLeftTime, state);
    }

    [PunRPC]
    void RPC_SwitchTimer(double blackLeftTime, double whiteLeftTime, ClockController.ClockState state)
    {
        base.CallSwitchTimer(blackLeftTime, whiteLeftTime, state);
    }

    /// <summary>
    /// Only the others apply a clock settings change by name; the sender does not receive this RPC.
    /// </summary>
    public override void CallClockSettingsChange(string name)
    {
        photonView.RPC(RPC_CLOCKSETTINGSCHANGE, PhotonTargets.Others, name);
    }

    [PunRPC]
    void RPC_ClockSettingsChange(string name)
    {
        base.CallClockSettingsChange(name);
    }

    public override void CallChangeSwitchButtonsState()
    {
        photonView.RPC(RPC_CHANGESWITCHBUTTONSSTATE, PhotonTargets.All);
    }

    [PunRPC]
    void RPC_ChangeSwitchButtonsState()
    {
        base.CallChangeSwitchButtonsState();
    }

    /// <summary>
    /// The remaining trial time and its skin go only to the other players.
    /// </summary>
    public override void CallSyncShopItemLeftTrialTime(double leftTime, Skin skin)
    {
        photonView.RPC(RPC_SYNCSHOPITEMLEFTTRIALTIME, PhotonTargets.Others, leftTime, skin);
    }

    [PunRPC]
    public void RPC_SyncShopItemLeftTrialTime(double leftTime, Skin skin)
    {
        base.CallSyncShopItemLeftTrialTime(leftTime, skin);
    }

    public override void CallPlayClickSound(Vector3 holderPosition)
    {
        photonView.RPC(RPC_PLAYCLICKSOUND, PhotonTargets.All, holderPosition);
    }

    [PunRPC]
    void RPC_PlayClickSound(Vector3 holderPosition)
    {
        base.CallPlayClickSound(holderPosition);
    }

    /// <summary>
    /// Only the other players are brought to the given panel; the sender does not run the handler.
    /// </summary>
    public override void CallSyncPanel(PanelType panelType)
    {
        photonView.RPC(RPC_SYNCPANEL, PhotonTargets.Others, panelType);
    }

    [PunRPC]
    void RPC_SyncPanel(PanelType panelType)
    {
        base.CallSyncPanel(panelType);
    }
}

// Stand-in for Photon PUN classic's PhotonNetwork: the client calls of the game, against a plain server in this process (PhotonServer).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The client. Online, each request reaches the server and its answer (state and callbacks) comes on a later frame;
/// in offline mode there is no server and every answer comes at once. Callbacks go to every MonoBehaviour of the scene
/// that declares a method of that name, at any access level.
/// </summary>
public static class PhotonNetwork
{
    private const short ErrorGameFull = 32765;
    private const short ErrorGameIdAlreadyExists = 32766;

    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static bool autoJoinLobby = true;
    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static string gameVersion;

    private static bool offline;
    private static ClientState state = ClientState.PeerCreated;
    private static Room currentRoom;
    private static PhotonPlayer localPlayer = new PhotonPlayer(true);
    // Requests answered by the server carry the connection they were made in; a Disconnect or a new
    // connection makes older answers void.
    private static int connection;
    private static int lastViewNumber;
    private static float lastSerializeTime;
    private static readonly List<GameObject> instantiated = new List<GameObject>();
    // Each Instantiate this client made in its room, to be made again for a partner who joins it.
    private static readonly List<Func<PhotonPlayer, GameObject>> madeInRoom = new List<Func<PhotonPlayer, GameObject>>();

    #region State
    public static ClientState connectionStateDetailed
    {
        get { return state; }
    }

    public static ConnectionState connectionState
    {
        get
        {
            switch (state)
            {
                case ClientState.PeerCreated:
                case ClientState.Disconnected:
                    return ConnectionState.Disconnected;
                case ClientState.ConnectingToMasterserver:
                    return ConnectionState.Connecting;
                case ClientState.Disconnecting:
                    return ConnectionState.Disconnecting;
                default:
                    return ConnectionState.Connected;
            }
        }
    }

    /// <summary>
    /// Offline mode plays without a server. Turning it on when not connected reports OnConnectedToMaster at once;
    /// turning it off leaves the offline room and ends the offline connection without a callback.
    /// </summary>
    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline)
                return;

            if (value)
            {
                if (connectionState != ConnectionState.Disconnected)
                {
                    Debug.LogError("PhotonNetwork: offline mode can't start while connected (" + state + "); disconnect first");
                    return;
                }

                offline = true;
                connection++;
                state = ClientState.ConnectedToMaster;
                Notify("OnConnectedToMaster");
            }
            else
            {
                QuitRoom();
                offline = false;
                connection++;
                state = ClientState.Disconnected;
            }
        }
    }

    public static bool inRoom
    {
        get { return state == ClientState.Joined; }
    }

    /// <summary>The room this client is in (still set while leaving it), or null.</summary>
    public static Room room
    {
        get { return currentRoom; }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (offline)
                return localPlayer;

            return currentRoom == null ? null : currentRoom.MasterClient;
        }
    }

    public static bool isMasterClient
    {
        get { return offline || (currentRoom != null && currentRoom.MasterClient == localPlayer); }
    }

    public static bool isNonMasterClientInRoom
    {
        get { return !isMasterClient && inRoom; }
    }

    /// <summary>The players of the current room, this one included; empty outside a room.</summary>
    public static PhotonPlayer[] playerList
    {
        get { return currentRoom == null ? new PhotonPlayer[0] : currentRoom.Players(); }
    }
    #endregion

    #region Connection
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offline)
        {
            Debug.LogWarning("PhotonNetwork: ConnectUsingSettings() ends the offline mode");
            offlineMode = false;
        }

        if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            Debug.LogWarning("PhotonNetwork: ConnectUsingSettings() while " + state + " is ignored");
            return false;
        }

        PhotonNetwork.gameVersion = gameVersion;
        state = ClientState.ConnectingToMasterserver;
        int at = ++connection;
        PhotonServer.Post(() =>
        {
            if (at != connection)
                return;

            state = ClientState.ConnectedToMaster;
            Notify("OnConnectedToMaster");
        });
        return true;
    }

    /// <summary>Leaves the room, if any, and the server; OnDisconnectedFromPhoton follows (at once when offline).</summary>
    public static void Disconnect()
    {
        if (offline)
        {
            bool wasInRoom = QuitRoom();
            offline = false;
            connection++;
            state = ClientState.Disconnected;
            if (wasInRoom)
                Notify("OnLeftRoom");
            Notify("OnDisconnectedFromPhoton");
            return;
        }

        if (connectionState == ConnectionState.Disconnected || state == ClientState.Disconnecting)
            return;

        state = ClientState.Disconnecting;
        int at = ++connection;
        PhotonServer.Post(() =>
        {
            if (at != connection)
                return;

            bool wasInRoom = QuitRoom();
            state = ClientState.Disconnected;
            if (wasInRoom)
                Notify("OnLeftRoom");
            Notify("OnDisconnectedFromPhoton");
        });
    }
    #endregion

    #region Rooms
    /// <summary>Creates a room (a null name gets one from the server) and enters it: OnCreatedRoom, OnJoinedRoom.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!ReadyForRoomRequest("CreateRoom"))
            return false;

        if (offline)
        {
            EnterRoom(new Room(roomName ?? PhotonServer.NewRoomName(), roomOptions), true);
            return true;
        }

        state = ClientState.Joining;
        int at = connection;
        PhotonServer.Post(() =>
        {
            if (at != connection)
                return;

            string name = roomName ?? PhotonServer.NewRoomName();
            if (PhotonServer.FindRoom(name) != null)
            {
                state = ClientState.ConnectedToMaster;
                Notify("OnPhotonCreateRoomFailed", new object[] { new object[] { ErrorGameIdAlreadyExists, "A room named " + name + " exists already" } });
                return;
            }

            EnterRoom(PhotonServer.OpenRoom(name, roomOptions), true);
        });
        return true;
    }

    /// <summary>Enters the room of that name, creating it when it does not exist (then OnCreatedRoom comes first).</summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("PhotonNetwork: JoinOrCreateRoom() needs a room name");
            return false;
        }

        if (!ReadyForRoomRequest("JoinOrCreateRoom"))
            return false;

        if (offline)
        {
            EnterRoom(new Room(roomName, roomOptions), true);
            return true;
        }

        state = ClientState.Joining;
        int at = connection;
        PhotonServer.Post(() =>
        {
            if (at != connection)
                return;

            Room existing = PhotonServer.FindRoom(roomName);
            if (existing == null)
                EnterRoom(PhotonServer.OpenRoom(roomName, roomOptions), true);
            else if (existing.IsFull)
                JoinFailed(ErrorGameFull, "Room " + roomName + " is full");
            else
                EnterRoom(existing, false);
        });
        return true;
    }

    /// <summary>
    /// Leaves the room: the objects this client instantiated there are destroyed, OnLeftRoom comes, and once back on
    /// the master server, OnConnectedToMaster.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom)
        {
            Debug.LogWarning("PhotonNetwork: LeaveRoom() while " + state + " is ignored");
            return false;
        }

        if (offline)
        {
            QuitRoom();
            state = ClientState.ConnectedToMaster;
            Notify("OnLeftRoom");
            Notify("OnConnectedToMaster");
            return true;
        }

        state = ClientState.Leaving;
        int at = connection;
        PhotonServer.Post(() =>
        {
            if (at != connection)
                return;

            QuitRoom();
            state = ClientState.ConnectingToMasterserver;
            Notify("OnLeftRoom");
            PhotonServer.Post(() =>
            {
                if (at != connection)
                    return;

                state = ClientState.ConnectedToMaster;
                Notify("OnConnectedToMaster");
            });
        });
        return true;
    }

    private static bool ReadyForRoomRequest(string request)
    {
        if (state == ClientState.ConnectedToMaster)
            return true;

        Debug.LogError("PhotonNetwork: " + request + "() needs a client on the master server; it is " + state);
        return false;
    }

    private static void EnterRoom(Room target, bool created)
    {
        target.Enter(localPlayer);
        currentRoom = target;
        state = ClientState.Joined;
        if (created)
            Notify("OnCreatedRoom");
        Notify("OnJoinedRoom");
    }

    private static void JoinFailed(short code, string message)
    {
        state = ClientState.ConnectedToMaster;
        Notify("OnPhotonJoinRoomFailed", new object[] { new object[] { code, message } });
    }

    /// <summary>The connection is lost: this client leaves its room, destroying what it instantiated there, and the server; nothing happens offline or when not connected.</summary>
    internal static void Drop()
    {
        if (offline || connectionState == ConnectionState.Disconnected)
            return;

        connection++;
        bool wasInRoom = QuitRoom();
        state = ClientState.Disconnected;
        if (wasInRoom)
            Notify("OnLeftRoom");
        Notify("OnConnectionFail", DisconnectCause.DisconnectByClientTimeout);
        Notify("OnDisconnectedFromPhoton");
    }

    private static bool QuitRoom()
    {
        if (currentRoom == null)
            return false;

        foreach (GameObject instance in instantiated)
        {
            if (instance != null)
                UnityEngine.Object.Destroy(instance);
        }
        instantiated.Clear();
        madeInRoom.Clear();

        PhotonServer.Exit(currentRoom, localPlayer);
        currentRoom = null;
        localPlayer.ID = -1;
        return true;
    }
    #endregion

    #region Objects and RPCs
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    /// <summary>
    /// Instantiates the prefab of that name (Resources.Load) with every PhotonView in it given a new view id owned by
    /// this client. The object lasts until this client leaves the room.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!inRoom)
        {
            Debug.LogError("PhotonNetwork: Instantiate(\"" + prefabName + "\") outside a room");
            return null;
        }

        GameObject instance = Spawn(prefabName, position, rotation, data, localPlayer);
        if (instance != null)
            madeInRoom.Add(owner => Spawn(prefabName, position, rotation, data, owner));
        return instance;
    }

    /// <summary>The partner who joined runs the same game, so it instantiates what this client did in the room.</summary>
    internal static List<GameObject> InstantiateFor(PhotonPlayer partner)
    {
        return madeInRoom.ConvertAll(make => make(partner));
    }

    private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, PhotonPlayer owner)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork: there is no prefab \"" + prefabName + "\" to instantiate");
            return null;
        }

        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length == 0)
        {
            Debug.LogError("PhotonNetwork: prefab \"" + prefabName + "\" has no PhotonView");
            return null;
        }

        // The ids are set on the prefab for the copy to carry them from its first Awake on.
        int[] ids = new int[prefabViews.Length];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            ids[i] = owner.ID * 1000 + ++lastViewNumber;
            prefabViews[i].Assign(ids[i], owner.ID, data);
        }

        GameObject instance;
        try
        {
            instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            foreach (PhotonView view in prefabViews)
                view.Assign(0, 0, null);
        }

        instantiated.Add(instance);
        return instance;
    }

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (currentRoom == null)
        {
            Debug.LogWarning("PhotonNetwork: RPC " + methodName + " outside a room is not sent");
            return;
        }

        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                view.ExecuteRpc(methodName, parameters, localPlayer);
                break;
            case PhotonTargets.MasterClient:
                // Sent to another phone when this one is not master: nobody runs it here.
                if (isMasterClient)
                    view.ExecuteRpc(methodName, parameters, localPlayer);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                if (offline)
                {
                    view.ExecuteRpc(methodName, parameters, localPlayer);
                    break;
                }

                PhotonServer.Post(() =>
                {
                    if (view != null && inRoom)
                        view.ExecuteRpc(methodName, parameters, localPlayer);
                });
                break;
            default:
                // Others: the other phones only, and none of them runs in this process.
                break;
        }
    }

    internal static PhotonPlayer FindPlayer(int actorNumber)
    {
        if (currentRoom == null)
            return null;

        foreach (PhotonPlayer member in currentRoom.Players())
        {
            if (member.ID == actorNumber)
                return member;
        }
        return null;
    }

    /// <summary>At the send rate, the views this client owns write their observed state while others are in the room.</summary>
    internal static void SerializeOwnViews()
    {
        if (!inRoom || offline || currentRoom.PlayerCount < 2 || sendRateOnSerialize <= 0)
            return;

        if (Time.time - lastSerializeTime < 1f / sendRateOnSerialize)
            return;

        lastSerializeTime = Time.time;
        foreach (GameObject instance in instantiated.ToArray())
        {
            if (instance == null)
                continue;

            foreach (PhotonView view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                if (view.isMine)
                    view.Serialize();
            }
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Calls the method of that name on every MonoBehaviour of the scene that declares one, public or not, with the
    /// arguments (or none, when the method takes none).
    /// </summary>
    internal static void Notify(string methodName, params object[] arguments)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
                continue;

            MethodInfo callback = null;
            for (Type t = behaviour.GetType(); callback == null && t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    int count = method.GetParameters().Length;
                    if (method.Name == methodName && (count == arguments.Length || count == 0))
                    {
                        callback = method;
                        break;
                    }
                }
            }

            if (callback == null)
                continue;

            try
            {
                callback.Invoke(behaviour, callback.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(methodName + " of " + behaviour.GetType().Name + " failed: " + e.InnerException);
            }
        }
    }
    #endregion

    /// <summary>Back to a client that never connected, for a new scene in the same process.</summary>
    internal static void Reset()
    {
        sendRate = 20;
        sendRateOnSerialize = 10;
        autoJoinLobby = true;
        logLevel = PhotonLogLevel.ErrorsOnly;
        gameVersion = null;
        offline = false;
        state = ClientState.PeerCreated;
        currentRoom = null;
        localPlayer = new PhotonPlayer(true);
        connection++;
        lastViewNumber = 0;
        lastSerializeTime = 0;
        instantiated.Clear();
        madeInRoom.Clear();
    }
}

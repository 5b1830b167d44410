// Stand-in for the Photon server that PUN classic connects to: a plain server in this process whose answers arrive on later frames; a partner's phone sends no data of its own.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the rooms and their players and answers the client's requests at the start of a later frame. The host makes
/// a second phone (a partner) enter or leave the current room; the client gets the server's notices and the partner's
/// objects (what this client instantiated there, owned by the partner).
/// </summary>
public static class PhotonServer
{
    private static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    private static List<Action> pending = new List<Action>();
    // The other phones, in the order they came.
    private static readonly List<PhotonPlayer> partners = new List<PhotonPlayer>();
    private static readonly Dictionary<PhotonPlayer, List<GameObject>> partnerObjects = new Dictionary<PhotonPlayer, List<GameObject>>();
    private static int lastRoomNumber;

    static PhotonServer()
    {
        EngineHost.FrameStarted += OnFrameStarted;
    }

    #region Host
    /// <summary>
    /// A second phone enters the room this client is in, on the next frame: the player list grows,
    /// OnPhotonPlayerConnected comes, then the partner's objects. False (and nothing happens) when this client is in no
    /// room of the server or the room is full.
    /// </summary>
    public static bool PartnerJoin()
    {
        Room target = PhotonNetwork.room;
        if (target == null || PhotonNetwork.offlineMode || !PhotonNetwork.inRoom)
        {
            Debug.LogWarning("Photon server: this phone is in no room on the server; no partner can join it");
            return false;
        }

        if (target.IsFull)
        {
            Debug.LogWarning("Photon server: " + target + " is full; the partner can't join");
            return false;
        }

        PhotonPlayer partner = new PhotonPlayer(false);
        partners.Add(partner);
        Post(() =>
        {
            if (FindRoom(target.Name) != target || target.IsFull)
            {
                Debug.LogWarning("Photon server: room " + target.Name + " is gone or full; the partner did not join");
                partners.Remove(partner);
                return;
            }

            target.Enter(partner);
            if (PhotonNetwork.room == target)
            {
                PhotonNetwork.Notify("OnPhotonPlayerConnected", partner);
                partnerObjects[partner] = PhotonNetwork.InstantiateFor(partner);
            }
        });
        return true;
    }

    /// <summary>
    /// The partner who came last leaves its room, on the next frame. When that is this client's room, the player list
    /// shrinks, its objects are destroyed, OnPhotonPlayerDisconnected comes, and OnMasterClientSwitched when the partner
    /// was master client. False when there is no partner.
    /// </summary>
    public static bool PartnerLeave()
    {
        if (partners.Count == 0)
        {
            Debug.LogWarning("Photon server: there is no partner to leave");
            return false;
        }

        PhotonPlayer partner = partners[partners.Count - 1];
        partners.RemoveAt(partners.Count - 1);
        Post(() =>
        {
            foreach (Room candidate in rooms.Values)
            {
                if (!candidate.Contains(partner))
                    continue;

                bool masterSwitched = Exit(candidate, partner);
                if (partnerObjects.Remove(partner, out List<GameObject> objects))
                    objects.ForEach(UnityEngine.Object.Destroy);
                if (PhotonNetwork.room == candidate)
                {
                    PhotonNetwork.Notify("OnPhotonPlayerDisconnected", partner);
                    if (masterSwitched)
                        PhotonNetwork.Notify("OnMasterClientSwitched", candidate.MasterClient);
                }
                return;
            }
        });
        return true;
    }

    /// <summary>
    /// The phone's network goes down: a client connected to the server loses the connection on the next frame
    /// (OnConnectionFail, then OnDisconnectedFromPhoton). The offline mode has no connection to lose.
    /// </summary>
    public static void ConnectionLost()
    {
        Post(PhotonNetwork.Drop);
    }

    /// <summary>An empty server and a client that never connected, for a new scene in the same process.</summary>
    public static void Reset()
    {
        rooms.Clear();
        pending = new List<Action>();
        partners.Clear();
        partnerObjects.Clear();
        lastRoomNumber = 0;
        PhotonNetwork.Reset();

        EngineHost.FrameStarted -= OnFrameStarted;
        EngineHost.FrameStarted += OnFrameStarted;
    }
    #endregion

    #region Server
    /// <summary>Runs the step at the start of the next frame, after the steps posted before it.</summary>
    internal static void Post(Action step)
    {
        pending.Add(step);
    }

    internal static Room FindRoom(string name)
    {
        Room found;
        return name != null && rooms.TryGetValue(name, out found) ? found : null;
    }

    internal static Room OpenRoom(string name, RoomOptions options)
    {
        Room opened = new Room(name, options);
        rooms[name] = opened;
        return opened;
    }

    internal static string NewRoomName()
    {
        string name;
        do
        {
            name = "room-" + (++lastRoomNumber);
        }
        while (rooms.ContainsKey(name));
        return name;
    }

    /// <summary>Takes the player out of the room, which closes when empty; true when the master client changed.</summary>
    internal static bool Exit(Room from, PhotonPlayer member)
    {
        bool masterSwitched = from.Exit(member);
        if (from.PlayerCount == 0 && FindRoom(from.Name) == from)
            rooms.Remove(from.Name);
        return masterSwitched;
    }

    private static void OnFrameStarted()
    {
        if (pending.Count > 0)
        {
            // Steps posted while these run wait for the next frame.
            List<Action> due = pending;
            pending = new List<Action>();
            foreach (Action step in due)
                step();
        }

        PhotonNetwork.SerializeOwnViews();
    }
    #endregion
}

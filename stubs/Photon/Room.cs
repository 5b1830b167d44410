// Stand-in for Photon PUN classic's Room: a room on the server with its players, size and master client.
using System.Collections.Generic;

public class Room
{
    private readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    private int lastActorNumber;

    public string Name { get; private set; }
    public int PlayerCount { get { return players.Count; } }
    /// <summary>How many players the room takes; 0 means no limit.</summary>
    public int MaxPlayers { get; private set; }

    internal PhotonPlayer MasterClient { get; private set; }
    internal bool IsFull { get { return MaxPlayers > 0 && players.Count >= MaxPlayers; } }

    internal Room(string name, RoomOptions options)
    {
        Name = name;
        MaxPlayers = options == null ? 0 : options.MaxPlayers;
    }

    internal PhotonPlayer[] Players()
    {
        return players.ToArray();
    }

    internal bool Contains(PhotonPlayer player)
    {
        return players.Contains(player);
    }

    /// <summary>Gives the player the next actor number; the first player in becomes master client.</summary>
    internal void Enter(PhotonPlayer player)
    {
        player.ID = ++lastActorNumber;
        players.Add(player);
        if (MasterClient == null)
            MasterClient = player;
    }

    /// <summary>Takes the player out; true when the master client changed to another player.</summary>
    internal bool Exit(PhotonPlayer player)
    {
        if (!players.Remove(player))
            return false;

        if (MasterClient != player)
            return false;

        // The player with the lowest actor number still in the room takes over.
        MasterClient = null;
        foreach (PhotonPlayer other in players)
        {
            if (MasterClient == null || other.ID < MasterClient.ID)
                MasterClient = other;
        }
        return MasterClient != null;
    }

    public override string ToString()
    {
        return "Room '" + Name + "' " + PlayerCount + "/" + MaxPlayers;
    }
}

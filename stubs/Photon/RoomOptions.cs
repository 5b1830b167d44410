// Stand-in for Photon PUN classic's RoomOptions: the settings of a room made by CreateRoom or JoinOrCreateRoom.
public class RoomOptions
{
    /// <summary>How many players the room takes; 0 means no limit.</summary>
    public byte MaxPlayers;
    /// <summary>Milliseconds an empty room is kept; this server drops an empty room at once.</summary>
    public int EmptyRoomTtl;
    /// <summary>Milliseconds a player who left keeps a place; this server keeps none.</summary>
    public int PlayerTtl;
}

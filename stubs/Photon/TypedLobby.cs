// Stand-in for Photon PUN classic's TypedLobby: the lobby a room is listed in; this server has one lobby for all rooms.
public class TypedLobby
{
}

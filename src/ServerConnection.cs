/// <summary>
/// Photon server kinds a client can be connected to: master, game or name server.
/// </summary>
public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

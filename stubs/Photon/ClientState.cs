// Stand-in for Photon PUN classic's ClientState: the detailed state of the client on its way to and from the server.
public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    Joining,
    Joined,
    Leaving,
    Disconnecting,
    Disconnected
}

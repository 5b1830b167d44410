// Stand-in for Photon PUN classic's PhotonTargets: who receives an RPC.
public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

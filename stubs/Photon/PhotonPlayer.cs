// Stand-in for Photon PUN classic's PhotonPlayer: a player (a phone) known to the server.
public class PhotonPlayer
{
    /// <summary>The actor number in the current room; -1 outside a room.</summary>
    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }

    internal PhotonPlayer(bool isLocal)
    {
        ID = -1;
        IsLocal = isLocal;
    }

    public override string ToString()
    {
        return "Player #" + ID + (IsLocal ? " (this phone)" : string.Empty);
    }
}

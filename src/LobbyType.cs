/// <summary>
/// Types of lobbies define how matchmaking is handled by Photon.
/// </summary>
public enum LobbyType : byte
{
    /// <summary>
    /// Default lobby used on the master server to find rooms.
    /// Room list will be send to the client, who can then find random room matches.
    /// Lobbies of this type are created automaticly by the server.
    /// </summary>
    Default = 0,

    /// <summary>
    /// A lobby of type SQL allows you to define a room filter using SQL.
    /// Room list will be send to the client, who can then find random room matches.
    /// Lobbies of this type are created automaticly by the server.
    /// Note that for SQL-Lobbies, the filter sql statement is not case-insensitive.
    /// </summary>
    SqlLobby = 2,

    /// <summary>
    /// This lobby type lists rooms like Default but removes the room listing after coming to the master.
    /// Room list will be send to the client, who can then find random room matches.
    /// Instead of asking the lobby, random matchmaking simply uses a random room if there is one on the master server.
    /// Lobbies of this type are created automaticly by the server.
    /// </summary>
    AsyncRandomLobby = 3
}

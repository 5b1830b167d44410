/// <summary>
/// Chooses when the client authenticates with Photon. Auth does it on the first connection.
/// AuthOnce checks once at the Master Server and reuses a server token across reconnects and server
/// switches. AuthOnceWss does the same over a secure websocket. No member has an explicit value, so
/// they number 0, 1 and 2 in order, and reordering them changes what any stored or sent number
/// means.
/// </summary>
public enum AuthModeOption
{
    /// <summary>A client authenticates when it that client opens its first connection. If the client disconnects
    /// to later reconnect or use another Master- or Game-Server, it will not have to authenticate again.</summary>
    /// <remarks>This is the default value and the way Photon worked for years.</remarks>
    Auth,

    /// <summary>The client checks once- on connect to the Master Server- if it needs to authenticate or if it is already authenticated.
    /// Once authenticated, a server can send an encrypted token which is used to keep the client logged in on re-connect and while switching servers.</summary>
    /// <remarks>The difference to #Auth is, that further authentications can be avoided when the client switches to another server (e.g. to a game server)
    /// or when it disconnects and reconnects. This can improve performance and it does reduce server costs.
    /// Additionally, the AuthUserData is usable without providing user authentication. Your game logic can use these values to setup users, from tokens.</remarks>
    AuthOnce,

    /// <summary>This one time authentication connects to the Master Server via SSL (wss) and Authenticates there.
    /// Once authenticated, a server can send an encrypted token which is used to keep the client logged in on re-connect and while switching servers.</summary>
    /// <remarks>The keys required for WSS will be loaded from OS depending on platform.</remarks>
    AuthOnceWss,
}

/// <summary>
/// Stages of the client connection lifecycle, with each value fixed explicitly from 0 to 4.
/// </summary>
public enum ConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnecting = 3,
    InitializingApplication = 4
}

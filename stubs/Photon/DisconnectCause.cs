// Stand-in for Photon PUN classic's DisconnectCause: why a connection could not be made or was lost.
public enum DisconnectCause
{
    ExceptionOnConnect,
    DisconnectByServerTimeout,
    DisconnectByClientTimeout
}

/// <summary>
/// Defines how the PhotonNetwork logs messages to the debug console provided in Unity.
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>Show only errors. Game should run.</summary>
    ErrorsOnly,
    /// <summary>Logs some messages for info.</summary>
    Informational,
    /// <summary>Logs all that is needed for debugging. Some messages are updated every frame.</summary>
    Full
}

/// <summary>
/// Enum of the three Matchmaking modes.
/// </summary>
public enum MatchmakingMode : byte
{
    /// <summary>Default server behavior: Fill existing Rooms and create random Rooms if needed.</summary>
    FillRoom = 0,

    /// <summary>Tries to put players into the same room(s). Avoids duplicates but might overburden Rooms.</summary>
    SerialMatching = 1,

    /// <summary>Gives players a random Room to join and might create many new ones.</summary>
    RandomMatching = 2
}

/// <summary>Are we interested in Room/Game properties, player/actor props or both?</summary>
[System.FlagsAttribute]
public enum PropertyTypeFlag : byte
{
    /// <summary>No type is defined.</summary>
    None = 0x00,
    /// <summary>Room/Game Properties are meant when this flag is used.</summary>
    Game = 0x01,
    /// <summary>Player/Actor Properties are meant when this flag is used.</summary>
    Actor = 0x02,
    /// <summary>Sets both types of properties.</summary>
    GameAndActor = Game | Actor
}

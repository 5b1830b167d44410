/// <summary>
/// The different join modes baiscally tell the server how the client wants to enter a room.
/// </summary>
public enum JoinMode : byte
{
    /// <summary>All join requests will fail if the room does not exist on the Master Server.</summary>
    Default = 0,
    /// <summary>Create the room if it does not exist. As a result, the client will become Master Client of the new room.</summary>
    CreateIfNotExists = 1,
    /// <summary>Upon join, the client will check if it was already in the room and batch restore individual properties and cache.</summary>
    JoinOrRejoin = 2,
    /// <summary>A client can only join the room if it was already in it but (temporarily) disconnected.</summary>
    RejoinOnly = 3
}

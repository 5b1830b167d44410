/// <summary>Define type of Join operation we wanna use to enter a room.</summary>
internal enum JoinType
{
    /// <summary>
    /// Members are numbered 0 to 3 in declared order, and the enum is internal to this assembly.
    /// </summary>
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

/// <summary>
/// Stages of a magic piece's action, from idle through targeting and walking to attached or dead.
/// </summary>
public enum MagicPieceState {Idle, WaitingForTarget, WalkingToPoint, WalkingToEnemy, AttachedAsDefault, Dead}

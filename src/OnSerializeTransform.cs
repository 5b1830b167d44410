/// <summary>
/// Which transform parts get synchronized: position, rotation, scale, position with rotation, or
/// all.
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

/// <summary>
/// How ownership of a networked object can change: fixed, taken over, or requested.
/// </summary>
public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

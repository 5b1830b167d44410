/// <summary>
/// Which rigidbody velocities get synchronized: linear, angular, or both.
/// </summary>
public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

/// <summary>
/// Selects which rigidbody velocities to serialize; All covers both.
/// </summary>
public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2
}

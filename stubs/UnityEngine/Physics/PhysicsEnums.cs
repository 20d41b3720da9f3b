// Stand-in for the engine's physics enums: how a force is applied, whether queries see triggers,
// and the rigidbody's interpolation and collision detection settings.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    public enum CollisionDetectionMode
    {
        Continuous = 1
    }
}

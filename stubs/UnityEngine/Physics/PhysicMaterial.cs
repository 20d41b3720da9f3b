// Stand-in for the engine's PhysicMaterial: the friction and bounciness of a collider's surface.
// Plain: it keeps the values it is given.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; }

        public float bounciness { get; set; }
    }
}

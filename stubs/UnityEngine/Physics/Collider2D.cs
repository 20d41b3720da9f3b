// Stand-in for the engine's Collider2D: the base of the 2D physics shapes. No kind of 2D shape is
// used by the code, so a Collider2D has no shape and 2D queries meet none.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }
}

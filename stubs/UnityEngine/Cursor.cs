// Stand-in for the engine's Cursor: the mouse pointer's visibility, kept as set.
namespace UnityEngine
{
    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}

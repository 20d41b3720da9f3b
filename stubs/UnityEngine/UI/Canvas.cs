// Stand-in for the engine's Canvas: the root of a tree of UI elements. Plain: nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private Canvas()
        {
        }
    }
}

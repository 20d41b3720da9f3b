// Stand-in for the engine's SpriteRenderer: draws a sprite in the world. Plain: nothing draws; it
// keeps a renderer's settings.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
    }
}

// Stand-in for the engine's SpriteRenderer: draws a sprite in the world. Plain: it keeps its sprite
// and gives its bounds.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        internal override bool GetLocalBounds(out Bounds bounds)
        {
            bounds = sprite != null ? sprite.bounds : new Bounds();
            return sprite != null;
        }
    }
}

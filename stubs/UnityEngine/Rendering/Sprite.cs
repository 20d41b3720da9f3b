// Stand-in for the engine's Sprite: a rectangle of a texture drawn as an image. Plain: it keeps
// its texture and rectangle.
namespace UnityEngine
{
    public partial class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;

        public Sprite()
        {
        }

        /// <summary>A sprite of the texture's rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect rect
        {
            get { return m_rect; }
        }
    }
}

// Stand-in for the engine's Sprite: a rectangle of a texture drawn as an image. Plain: it keeps
// its texture, rectangle and pivot.
namespace UnityEngine
{
    public partial class Sprite : Object
    {
        private const float c_pixelsPerUnit = 100.0f;

        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;

        public Sprite()
        {
        }

        /// <summary>A sprite of the texture's rectangle, at 100 pixels a unit; the pivot is a share of the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            // The pivot is kept in pixels, as the engine does.
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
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

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_rect.width, m_rect.height) / c_pixelsPerUnit;
                Vector2 centre = (new Vector2(m_rect.width, m_rect.height) * 0.5f - m_pivot) / c_pixelsPerUnit;
                return new Bounds(new Vector3(centre.x, centre.y, 0.0f), new Vector3(size.x, size.y, 0.0f));
            }
        }
    }
}

// Stand-in for the engine's Sprite: a rectangle of a texture drawn as an image. Plain: it keeps
// its texture, rectangle, pivot, border and pixels per unit.
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public partial class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = 100.0f;
        private Vector4 m_border;

        public Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            // The pivot is given as a share of the rectangle and kept in pixels, as the engine does.
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_pixelsPerUnit = pixelsPerUnit;
            sprite.m_border = border;
            return sprite;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100.0f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect rect
        {
            get { return m_rect; }
        }

        /// <summary>The pivot in pixels from the rectangle's lower left corner.</summary>
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        /// <summary>The border in pixels: left, bottom, right, top.</summary>
        public Vector4 border
        {
            get { return m_border; }
        }

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_rect.width, m_rect.height) / m_pixelsPerUnit;
                Vector2 centre = (new Vector2(m_rect.width, m_rect.height) * 0.5f - m_pivot) / m_pixelsPerUnit;
                return new Bounds(new Vector3(centre.x, centre.y, 0.0f), new Vector3(size.x, size.y, 0.0f));
            }
        }
    }
}

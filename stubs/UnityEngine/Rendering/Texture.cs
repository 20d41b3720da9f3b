// Stand-in for the engine's Texture: the base of the image assets, with a size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }

        public Vector2 texelSize
        {
            get { return new Vector2(m_width > 0 ? 1.0f / m_width : 0.0f, m_height > 0 ? 1.0f / m_height : 0.0f); }
        }
    }
}

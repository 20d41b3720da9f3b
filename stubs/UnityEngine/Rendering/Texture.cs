// Stand-in for the engine's Texture: the base of the image assets, with a size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public int width
        {
            get { return m_width; }
        }

        public int height
        {
            get { return m_height; }
        }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }
}

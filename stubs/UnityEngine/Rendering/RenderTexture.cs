// Stand-in for the engine's RenderTexture: a texture that cameras and blits draw into. Plain: there
// is no GPU; it keeps its description, whether it is created, and the colour it was last cleared
// to; temporary ones come from a pool and go back to it.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RenderBuffer
    {
        internal RenderTexture m_owner;
        internal bool m_isDepth;

        public System.IntPtr GetNativeRenderBufferPtr()
        {
            return System.IntPtr.Zero;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        private static RenderTexture s_active;

        internal Color m_clearColor = Color.black;
        private bool m_created;
        private bool m_temporary;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
            this.format = format;
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
            antiAliasing = 1;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool sRGB { get; private set; }

        public int antiAliasing { get; set; }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool enableRandomWrite { get; set; }

        public bool isPowerOfTwo { get; set; }

        public RenderBuffer colorBuffer
        {
            get
            {
                RenderBuffer buffer = new RenderBuffer();
                buffer.m_owner = this;
                return buffer;
            }
        }

        public RenderBuffer depthBuffer
        {
            get
            {
                RenderBuffer buffer = new RenderBuffer();
                buffer.m_owner = this;
                buffer.m_isDepth = true;
                return buffer;
            }
        }

        /// <summary>The render target that drawing goes to; null for the screen.</summary>
        public static RenderTexture active
        {
            get { return s_active; }
            set { s_active = value; }
        }

        public bool Create()
        {
            m_created = true;
            return true;
        }

        public bool IsCreated()
        {
            return m_created;
        }

        public void Release()
        {
            m_created = false;
        }

        public void DiscardContents()
        {
        }

        public void MarkRestoreExpected()
        {
        }

        /// <summary>A pooled render texture of this description: a free one that matches, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            bool sRGB = readWrite == RenderTextureReadWrite.sRGB;
            foreach (RenderTexture pooled in s_pool)
            {
                if (pooled.m_width == width && pooled.m_height == height && pooled.depth == depthBuffer && pooled.format == format && pooled.sRGB == sRGB && pooled.antiAliasing == antiAliasing)
                {
                    s_pool.Remove(pooled);
                    return pooled;
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format, readWrite);
            texture.antiAliasing = antiAliasing;
            texture.m_temporary = true;
            texture.name = "TempBuffer " + texture.GetInstanceID() + " " + width + "x" + height;
            texture.Create();
            return texture;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.m_temporary || s_pool.Contains(temp))
                return;
            if (s_active == temp)
                s_active = null;
            s_pool.Add(temp);
        }
    }
}

// Stand-in for the engine's RenderTexture: a texture that cameras and blits draw into. Plain: there
// is no GPU; it keeps its description; temporary ones come from a pool and go back to it.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RenderBuffer
    {
        internal RenderTexture m_owner;
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

        private bool m_temporary;

        private RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
            this.format = format;
            ReadWrite = readWrite;
            AntiAliasing = antiAliasing;
        }

        public int depth { get; private set; }

        public RenderTextureFormat format { get; private set; }

        private RenderTextureReadWrite ReadWrite { get; set; }

        private int AntiAliasing { get; set; }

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
                return buffer;
            }
        }

        /// <summary>The render target that drawing goes to; null for the screen.</summary>
        public static RenderTexture active { get; set; }

        /// <summary>Tells the engine that the contents are meant to be kept; with no GPU there is nothing to check.</summary>
        public void MarkRestoreExpected()
        {
        }

        /// <summary>A pooled render texture of this description: a free one that matches, else a new one.</summary>
        internal static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            foreach (RenderTexture pooled in s_pool)
            {
                if (pooled.m_width == width && pooled.m_height == height && pooled.depth == depthBuffer && pooled.format == format && pooled.ReadWrite == readWrite && pooled.AntiAliasing == antiAliasing)
                {
                    s_pool.Remove(pooled);
                    return pooled;
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format, readWrite, antiAliasing);
            texture.m_temporary = true;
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

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.m_temporary || s_pool.Contains(temp))
                return;
            if (active == temp)
                active = null;
            s_pool.Add(temp);
        }
    }
}

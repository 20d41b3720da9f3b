// Stand-in for the engine's Texture2D: an image the code makes and fills. Plain: it keeps its
// pixels (as colours) and answers reads from them; Apply has no GPU copy to make.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_width = width;
            m_height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
            m_pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public TextureFormat format { get; private set; }

        public int mipmapCount { get; private set; }

        private int Index(int x, int y)
        {
            // Sampling outside the image wraps or clamps as the texture's wrap mode says.
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_width) + m_width) % m_width;
                y = ((y % m_height) + m_height) % m_height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_width - 1);
                y = Mathf.Clamp(y, 0, m_height - 1);
            }
            return y * m_width + x;
        }

        private Color GetPixel(int x, int y)
        {
            if (m_width <= 0 || m_height <= 0)
                return Color.clear;
            return m_pixels[Index(x, y)];
        }

        /// <summary>The colour at a point given as a share of the width and height, blended from the four nearest pixels.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_width <= 0 || m_height <= 0)
                return Color.clear;
            float x = u * m_width - 0.5f;
            float y = v * m_height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(Array.ConvertAll(colors, c => (Color)c), m_pixels, Math.Min(colors.Length, m_pixels.Length));
        }

        public void Apply()
        {
        }

        /// <summary>The pixels as bytes in the texture's format: ARGB32, else RGBA32.</summary>
        public byte[] GetRawTextureData()
        {
            byte[] data = new byte[m_pixels.Length * 4];
            for (int i = 0; i < m_pixels.Length; i++)
            {
                Color32 c = m_pixels[i];
                int o = i * 4;
                if (format == TextureFormat.ARGB32)
                {
                    data[o] = c.a;
                    data[o + 1] = c.r;
                    data[o + 2] = c.g;
                    data[o + 3] = c.b;
                }
                else
                {
                    data[o] = c.r;
                    data[o + 1] = c.g;
                    data[o + 2] = c.b;
                    data[o + 3] = c.a;
                }
            }
            return data;
        }

        /// <summary>Fills the pixels from bytes in the texture's format.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < m_pixels.Length && (i + 1) * 4 <= data.Length; i++)
            {
                int o = i * 4;
                if (format == TextureFormat.ARGB32)
                    m_pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                else
                    m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }
    }
}

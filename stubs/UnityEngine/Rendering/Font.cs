// Stand-in for the engine's Font and CharacterInfo. Font files are assets that are not loaded, so a
// font here is a blank dynamic font whose glyphs are plain boxes: at size s each is s/2 wide and s
// tall, and advances s/2. As in the engine, a glyph's info is there once its character was
// requested into the font's texture at that size; the texture holds the requested glyphs in the
// order they came, in rows of 16 cells.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
        public Vector2 uvBottomLeft;
        public Vector2 uvBottomRight;
        public Vector2 uvTopLeft;
        public Vector2 uvTopRight;
    }

    public sealed class Font : Object
    {
        /// <summary>The size that size 0 asks for.</summary>
        private const int c_defaultSize = 16;
        private const int c_cellsPerRow = 16;

        /// <summary>Each requested glyph (by character and size) with its cell in the font texture.</summary>
        private readonly Dictionary<long, int> m_cells = new Dictionary<long, int>();
        private Material m_material;

        /// <summary>The material that draws the font's texture, made on first use.</summary>
        public Material material
        {
            get
            {
                if (m_material == null)
                {
                    m_material = new Material((Shader)null);
                    m_material.name = name;
                }
                return m_material;
            }
            set { m_material = value; }
        }

        private static int SizeOf(int size)
        {
            return size > 0 ? size : c_defaultSize;
        }

        private static long Key(char ch, int size)
        {
            return ((long)size << 16) | ch;
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
            int actual = SizeOf(size);
            foreach (char ch in characters ?? string.Empty)
            {
                long key = Key(ch, actual);
                if (!m_cells.ContainsKey(key))
                    m_cells[key] = m_cells.Count;
            }
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            int actual = SizeOf(size);
            info = new CharacterInfo();
            int cell;
            if (!m_cells.TryGetValue(Key(ch, actual), out cell))
                return false;
            info.advance = actual / 2;
            info.glyphWidth = actual / 2;
            info.glyphHeight = actual;
            // The texture grows a row at a time; the uvs are those of the glyph's cell.
            int rows = (m_cells.Count + c_cellsPerRow - 1) / c_cellsPerRow;
            float u0 = (float)(cell % c_cellsPerRow) / c_cellsPerRow;
            float u1 = u0 + 1.0f / c_cellsPerRow;
            float v0 = (float)(cell / c_cellsPerRow) / rows;
            float v1 = v0 + 1.0f / rows;
            info.uvBottomLeft = new Vector2(u0, v0);
            info.uvBottomRight = new Vector2(u1, v0);
            info.uvTopLeft = new Vector2(u0, v1);
            info.uvTopRight = new Vector2(u1, v1);
            return true;
        }
    }
}

// Stand-in for the engine's Font and CharacterInfo. Font files are assets that are not loaded, so a
// font here is a blank dynamic font whose glyphs are plain boxes: at size s each advances s/2. As in
// the engine, a glyph's info is there once its character was requested into the font's texture at
// that size.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance;
    }

    public sealed class Font : Object
    {
        private readonly HashSet<long> m_requested = new HashSet<long>();

        /// <summary>The size that size 0 asks for.</summary>
        private const int c_defaultSize = 16;

        private int SizeOf(int size)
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
                m_requested.Add(Key(ch, actual));
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            int actual = SizeOf(size);
            info = new CharacterInfo();
            if (!m_requested.Contains(Key(ch, actual)))
                return false;
            info.advance = actual / 2;
            return true;
        }
    }
}

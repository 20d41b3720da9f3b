// Stand-in for the engine's Font and CharacterInfo. Font files are assets that are not loaded, so a
// font here is a blank dynamic font whose glyphs are plain boxes: at size s each is s/2 wide and s
// tall, and advances s/2. As in the engine, a glyph's info is there once its character was
// requested into the font's texture at that size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
    }

    public sealed class Font : Object
    {
        private readonly HashSet<long> m_requested = new HashSet<long>();

        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; } = 16;

        public bool dynamic
        {
            get { return true; }
        }

        public int lineHeight
        {
            get { return fontSize; }
        }

        public Material material { get; set; }

        public static event Action<Font> textureRebuilt;

        private int SizeOf(int size)
        {
            return size > 0 ? size : fontSize;
        }

        private static long Key(char ch, int size)
        {
            return ((long)size << 16) | ch;
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
            int actual = SizeOf(size);
            bool added = false;
            foreach (char ch in characters ?? string.Empty)
                added |= m_requested.Add(Key(ch, actual));
            if (added && textureRebuilt != null)
                textureRebuilt(this);
        }

        public void RequestCharactersInTexture(string characters)
        {
            RequestCharactersInTexture(characters, 0);
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            int actual = SizeOf(size);
            info = new CharacterInfo();
            if (!m_requested.Contains(Key(ch, actual)))
                return false;
            info.index = ch;
            info.size = actual;
            info.advance = actual / 2;
            info.glyphWidth = actual / 2;
            info.glyphHeight = actual;
            return true;
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            return GetCharacterInfo(ch, out info, 0);
        }
    }
}

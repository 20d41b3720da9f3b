using System.Globalization;
using UnityEngine;

namespace Engine
{
    public static class ColorUtils
    {
        /// <summary>
        /// Opaque colour from a 0xRRGGBB number, e.g. 0x9BDDDB.
        /// </summary>
        public static Color MakeColorRGB(int hexCode)
        {
            return new Color(((hexCode >> 16) & 0xff) / 255.0f,
                             ((hexCode >> 8) & 0xff) / 255.0f,
                             (hexCode & 0xff) / 255.0f,
                             1.0f);
        }

        /// <summary>
        /// Parses "RRGGBB" (opaque) or "RRGGBBAA", with or without a leading '#', as written by
        /// GetHexCodeString.
        /// </summary>
        public static Color MakeColorRGB(string hexCode)
        {
            string digits = hexCode.TrimStart('#');
            uint value = uint.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (digits.Length <= 6)
            {
                return MakeColorRGB((int)value);
            }

            return new Color(((value >> 24) & 0xff) / 255.0f,
                             ((value >> 16) & 0xff) / 255.0f,
                             ((value >> 8) & 0xff) / 255.0f,
                             (value & 0xff) / 255.0f);
        }

        /// <summary>
        /// The colour as 0xRRGGBBAA, each channel rounded to 0..255.
        /// </summary>
        public static uint GetHexCode(Color color)
        {
            return (ToByte(color.r) << 24) | (ToByte(color.g) << 16) | (ToByte(color.b) << 8) | ToByte(color.a);
        }

        /// <summary>
        /// "RRGGBBAA", as rich text colour tags take it.
        /// </summary>
        public static string GetHexCodeString(Color color)
        {
            return GetHexCode(color).ToString("X8", CultureInfo.InvariantCulture);
        }

        private static uint ToByte(float channel)
        {
            return (uint)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255.0f);
        }
    }
}

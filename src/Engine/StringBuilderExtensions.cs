using System.Text;

namespace Engine
{
    /// <summary>
    /// Appends formatted values to a builder that the HUD and menus reuse every frame. The values
    /// stay typed until they are written, so no argument array is built for the call.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the decimal digits of value, with a minus sign when it is negative.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder stringBuilder, int value)
        {
            return stringBuilder.Append(value);
        }

        public static StringBuilder AppendFormatNoAlloc<A>(this StringBuilder stringBuilder, string format, A arg0)
        {
            return stringBuilder.AppendFormat(null, System.Text.CompositeFormat.Parse(format), arg0);
        }

        public static StringBuilder AppendFormatNoAlloc<A, B>(this StringBuilder stringBuilder, string format, A arg0, B arg1)
        {
            return stringBuilder.AppendFormat(null, System.Text.CompositeFormat.Parse(format), arg0, arg1);
        }
    }
}

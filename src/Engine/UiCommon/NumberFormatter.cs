/*
 * Groups a number's digits in threes, separated by spaces. For example, 1234567 becomes "1 234
 * 567". The two StringBuilders are reused on every call, so one instance should not be used by
 * several threads at once.
 */
using System.Text;

namespace Engine.UiCommon
{
    public class NumberFormatter
    {
        private StringBuilder m_sb = new StringBuilder(64);

        private StringBuilder m_sb2 = new StringBuilder(64);

        public NumberFormatter()
        {
        }

        public string SplitNumberByThreeDigits(int number)
        {
            return SplitNumberByThreeDigits(number.ToString());
        }

        public string SplitNumberByThreeDigits(string numString)
        {
            m_sb.Length = 0;

            int index = 0;
            // Builds the string reversed, adding a space before every fourth character counted
            // from the right, then reverses it back. For example, "12345" becomes "543 21" and
            // then "12 345". A minus sign counts as a character, so "-123" comes out as "- 123".
            // An empty string gives "".
            for (int i = numString.Length - 1; i >= 0; --i)
            {
                ++index;

                if (index >= 4)
                {
                    m_sb.Append(" ");
                    index = 1;
                }

                m_sb.Append(numString[i]);
            }

            m_sb2.Length = 0;

            for (int i = m_sb.Length - 1; i >= 0; --i)
            {
                m_sb2.Append(m_sb[i]);
            }

            return m_sb2.ToString();
        }
    }
}

using System;

namespace OnlineServices.Utility
{
    /// <summary>
    /// Running SDBM hash (hash = c + (hash << 6) + (hash << 16) - hash) over the values appended
    /// since the last Reset. Strings feed their UTF-16 code units and floats their four bytes,
    /// low byte first, so the same values in the same order give the same hash on every machine.
    /// </summary>
    public class SDBMHash
    {
        private uint m_hash = 0;

        public void Reset()
        {
            m_hash = 0;
        }

        /// <summary>
        /// A null string adds nothing.
        /// </summary>
        public void Append(string value)
        {
            if (value == null)
            {
                return;
            }

            for (int i = 0; i < value.Length; ++i)
            {
                AppendUnit(value[i]);
            }
        }

        public void Append(float value)
        {
            uint bits = (uint)BitConverter.SingleToInt32Bits(value);
            for (int i = 0; i < 4; ++i)
            {
                AppendUnit((bits >> (8 * i)) & 0xff);
            }
        }

        public int Hash()
        {
            return (int)m_hash;
        }

        private void AppendUnit(uint unit)
        {
            m_hash = unchecked(unit + (m_hash << 6) + (m_hash << 16) - m_hash);
        }
    }
}

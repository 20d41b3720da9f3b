using System;

namespace Engine.DataAccessSystem
{
    /// <summary>
    /// An int kept in memory XORed with a mask drawn when the value is set, so the plain number
    /// does not sit in memory. Converts to and from int; a default value reads as 0.
    /// </summary>
    [Serializable]
    public struct ObfuscatedInt
    {
        private static readonly Random s_maskSource = new Random();

        private int m_mask;
        private int m_masked;

        public ObfuscatedInt(int value)
        {
            lock (s_maskSource)
            {
                m_mask = s_maskSource.Next(int.MinValue, int.MaxValue);
            }
            m_masked = value ^ m_mask;
        }

        public int Value
        {
            get { return m_masked ^ m_mask; }
        }

        public static implicit operator int(ObfuscatedInt value)
        {
            return value.Value;
        }

        public static implicit operator ObfuscatedInt(int value)
        {
            return new ObfuscatedInt(value);
        }

        /// <summary>
        /// Equal to another ObfuscatedInt of the same value, whatever their masks.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ObfuscatedInt && ((ObfuscatedInt)obj).Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

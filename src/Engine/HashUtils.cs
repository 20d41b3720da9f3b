using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Stable 32-bit hashes (FNV-1a) for ids built from names and numbers. Unlike
    /// string.GetHashCode they are the same on every run and machine, so they can be sent over the
    /// network and compared.
    /// </summary>
    public static class HashUtils
    {
        private const uint c_fnvOffsetBasis = 2166136261;
        private const uint c_fnvPrime = 16777619;

        /// <summary>
        /// Hashes the string's UTF-16 code units; null and empty give the same value.
        /// </summary>
        public static int HashString(string value)
        {
            uint hash = c_fnvOffsetBasis;
            if (value != null)
            {
                for (int i = 0; i < value.Length; ++i)
                {
                    hash = unchecked((hash ^ value[i]) * c_fnvPrime);
                }
            }
            return (int)hash;
        }

        /// <summary>
        /// Order matters: (a, b) and (b, a) give different values.
        /// </summary>
        public static int CombineHashCodes(params int[] hashCodes)
        {
            uint hash = c_fnvOffsetBasis;
            for (int i = 0; i < hashCodes.Length; ++i)
            {
                hash = Combine(hash, hashCodes[i]);
            }
            return (int)hash;
        }

        public static int CombineHashCodes(List<int> hashCodes)
        {
            uint hash = c_fnvOffsetBasis;
            for (int i = 0; i < hashCodes.Count; ++i)
            {
                hash = Combine(hash, hashCodes[i]);
            }
            return (int)hash;
        }

        private static uint Combine(uint hash, int value)
        {
            uint bits = (uint)value;
            for (int i = 0; i < 4; ++i)
            {
                hash = unchecked((hash ^ ((bits >> (8 * i)) & 0xff)) * c_fnvPrime);
            }
            return hash;
        }
    }
}

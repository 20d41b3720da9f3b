// Stand-in for the engine's UnityEngine.Networking.NetworkHash128: the 128-bit asset id that
// names a spawnable prefab on every peer, kept as two 64-bit halves.
using System;

namespace UnityEngine.Networking
{
    public struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        internal ulong m_low;
        internal ulong m_high;

        public bool IsValid()
        {
            return (m_low | m_high) != 0;
        }

        public bool Equals(NetworkHash128 other)
        {
            return m_low == other.m_low && m_high == other.m_high;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkHash128 && Equals((NetworkHash128)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_low, m_high);
        }
    }
}

// Stand-in for the engine's UnityEngine.Networking.NetworkInstanceId: the id the server hands a
// networked object when it spawns it, the same on every peer.
using System;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);

        private readonly uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value
        {
            get { return m_Value; }
        }

        public bool IsEmpty()
        {
            return m_Value == 0;
        }

        public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2)
        {
            return c1.m_Value == c2.m_Value;
        }

        public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2)
        {
            return c1.m_Value != c2.m_Value;
        }

        public bool Equals(NetworkInstanceId other)
        {
            return m_Value == other.m_Value;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj);
        }

        public override int GetHashCode()
        {
            return (int)m_Value;
        }

        public override string ToString()
        {
            return m_Value.ToString();
        }
    }
}

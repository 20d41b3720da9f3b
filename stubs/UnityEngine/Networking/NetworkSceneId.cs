// Stand-in for the engine's UnityEngine.Networking.NetworkSceneId: the id of a networked object
// that was placed in a scene rather than spawned.
using System;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkSceneId : IEquatable<NetworkSceneId>
    {
        private readonly uint m_Value;

        public NetworkSceneId(uint value)
        {
            m_Value = value;
        }

        public bool Equals(NetworkSceneId other)
        {
            return m_Value == other.m_Value;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkSceneId && Equals((NetworkSceneId)obj);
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

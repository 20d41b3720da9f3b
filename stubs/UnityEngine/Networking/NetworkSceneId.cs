// Stand-in for the engine's UnityEngine.Networking.NetworkSceneId: the id of a networked object
// that was placed in a scene rather than spawned.
using System;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkSceneId
    {
        private readonly uint m_Value;

        public NetworkSceneId(uint value)
        {
            m_Value = value;
        }
    }
}

// Stand-in for the Steamworks AppId_t: a store application id.
using System;

namespace Steamworks
{
    [Serializable]
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
    }
}

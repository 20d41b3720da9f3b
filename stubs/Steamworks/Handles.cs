// Stand-in for the Steamworks handle types that src/ uses: the handle of an asynchronous call
// and of an auth session ticket.
using System;

namespace Steamworks
{
    [Serializable]
    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0ul);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    [Serializable]
    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }
}

// Stand-in for the Steamworks handle types that src/ uses: the handle of an asynchronous call
// and of an auth session ticket.
using System;

namespace Steamworks
{
    [Serializable]
    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0ul);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) { return x.m_SteamAPICall == y.m_SteamAPICall; }
        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) { return !(x == y); }
        public override bool Equals(object other) { return other is SteamAPICall_t && this == (SteamAPICall_t)other; }
        public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
        public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    [Serializable]
    public struct HAuthTicket : IEquatable<HAuthTicket>
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public static bool operator ==(HAuthTicket x, HAuthTicket y) { return x.m_HAuthTicket == y.m_HAuthTicket; }
        public static bool operator !=(HAuthTicket x, HAuthTicket y) { return !(x == y); }
        public override bool Equals(object other) { return other is HAuthTicket && this == (HAuthTicket)other; }
        public override int GetHashCode() { return m_HAuthTicket.GetHashCode(); }
        public bool Equals(HAuthTicket other) { return m_HAuthTicket == other.m_HAuthTicket; }
        public override string ToString() { return m_HAuthTicket.ToString(); }
    }
}

// Stand-in for the Steamworks CSteamID: the 64-bit id of a store account, lobby or other entity.
using System;

namespace Steamworks
{
    [Serializable]
    public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        /// <summary>
        /// True when the id's fields make a usable id: a known universe and account type
        /// (bits 56-63 and 52-55), and an account number (low 32 bits) for an individual.
        /// </summary>
        public bool IsValid()
        {
            uint accountId = (uint)(m_SteamID & 0xFFFFFFFFul);
            uint accountType = (uint)((m_SteamID >> 52) & 0xFul);
            uint universe = (uint)(m_SteamID >> 56);
            if (accountType == 0 || accountType >= 11)
                return false;
            if (universe == 0 || universe >= 5)
                return false;
            if (accountType == 1 && accountId == 0)
                return false;
            return true;
        }

        public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
        public static bool operator !=(CSteamID x, CSteamID y) { return !(x == y); }
        public override bool Equals(object other) { return other is CSteamID && this == (CSteamID)other; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public int CompareTo(CSteamID other) { return m_SteamID.CompareTo(other.m_SteamID); }
        public override string ToString() { return m_SteamID.ToString(); }
    }
}

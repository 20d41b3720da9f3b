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

        /// <summary>True for an id the store client handed out; Nil (no account, no lobby) is not one.</summary>
        public bool IsValid()
        {
            return m_SteamID != 0;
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

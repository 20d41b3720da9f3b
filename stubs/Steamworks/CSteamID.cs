// Stand-in for the Steamworks CSteamID: the 64-bit id of a store account, lobby or other entity.
using System;

namespace Steamworks
{
    [Serializable]
    public struct CSteamID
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
        public override string ToString() { return m_SteamID.ToString(); }
    }
}

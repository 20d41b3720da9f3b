/*
 * Group member identified by a Steam ID, which the base class also receives as its string ID; its
 * network connection is looked up in its group by the numeric ID.
 */
using Multiplayer;
using Player;
using Steamworks;
using UnityEngine.Networking;

namespace Steam
{
    public class SteamGroupMember : GroupMember
    {
        public CSteamID m_steamId; 

        /// <summary>
        /// Leaves m_steamId at its default and gives the base no ID, name or group.
        /// </summary>
        public SteamGroupMember() : base (null, null, -1, null)
        {
        }

        public SteamGroupMember(CSteamID steamId, string name, int groupIndex, IMultiplayerGroupInfo group) : base(steamId.ToString(), name, groupIndex, group)
        {
            m_steamId = steamId; 
        }

        public override NetworkConnection NetworkConnection()
        {
            NetworkConnection networkConnection = Group.GetConnection(m_steamId.m_SteamID);

            return networkConnection;
        }

        public override string ToString()
        {
            return m_steamId.ToString();
        }
    }
}

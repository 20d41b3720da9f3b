using UnityEngine.Networking;

namespace Multiplayer
{
    /// <summary>
    /// One member of a platform group, as the group lists it: its platform id and the group that
    /// owns it. Each platform says how the member is reached.
    /// </summary>
    public abstract class GroupMember
    {
        public GroupMember(string platformId, string name, int groupIndex, IMultiplayerGroupInfo group)
        {
            m_platformId = platformId;
            m_group = group;
        }

        public string PlatformId
        {
            get { return m_platformId; }
        }

        public IMultiplayerGroupInfo Group
        {
            get { return m_group; }
        }

        /// <summary>
        /// The connection to this member, or null while none is established.
        /// </summary>
        public abstract NetworkConnection NetworkConnection();

        /// <summary>
        /// True once the connection to this member has dropped. A member with no connection yet is
        /// not counted as disconnected.
        /// </summary>
        public bool IsDisconnected()
        {
            CommonNetworkConnection connection = NetworkConnection() as CommonNetworkConnection;
            return connection != null && connection.IsDisconnected;
        }

        private string m_platformId;
        private IMultiplayerGroupInfo m_group;
    }
}

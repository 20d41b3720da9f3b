using System.Collections.Generic;
using Multiplayer.KeepAlive;
using Player;
using UnityEngine.Networking;

namespace Multiplayer
{
    /// <summary>
    /// A connection to another peer of a lobby, whatever platform carries it. It owns the keep
    /// alive of the link, counts the bytes of the lobby's own channels, and can be set up to carry
    /// the game's peer to peer messages once a game lobby is running.
    /// </summary>
    public abstract class CommonNetworkConnection : NetworkConnection
    {
        /// <summary>
        /// The lobby's own traffic beside the game's messages.
        /// </summary>
        public enum CommonChannel
        {
            ControlSignals,
            VOIP,
            Count
        }

        /// <summary>
        /// Bytes sent and received on one channel since the connection was made.
        /// </summary>
        public class ChannelStats
        {
            public int m_bytesSent;
            public int m_bytesReceived;
        }

        private ChannelStats[] m_commonChannelStats;

        private KeepAliveController m_keepAlive;
        private bool m_keepAliveFailed;
        private bool m_isInitialisedForPeerToPeer;

        protected CommonNetworkConnection()
        {
            m_keepAlive = new KeepAliveController(this);
            m_commonChannelStats = new ChannelStats[(int)CommonChannel.Count];
            for (int i = 0; i < m_commonChannelStats.Length; ++i)
            {
                m_commonChannelStats[i] = new ChannelStats();
            }
        }

        public KeepAliveController KeepAlive
        {
            get { return m_keepAlive; }
        }

        /// <summary>
        /// Set once a keep alive channel timed out; a failed link is not used for peer to peer
        /// messages again.
        /// </summary>
        public bool KeepAliveFailed
        {
            get { return m_keepAliveFailed; }
            set { m_keepAliveFailed = value; }
        }

        public bool IsInitialisedForPeerToPeer
        {
            get { return m_isInitialisedForPeerToPeer; }
        }

        /// <summary>
        /// A connection of this peer to itself.
        /// </summary>
        public abstract bool IsLocal { get; }

        public abstract bool IsDisconnected { get; }

        /// <summary>
        /// Both ends have told each other that the link is up.
        /// </summary>
        public abstract bool IsEstablished { get; }

        /// <summary>
        /// The platform id of the peer at the other end.
        /// </summary>
        public abstract PlatformID GetPlatformIDForConnection(IMultiplayerGroupInfo group);

        /// <summary>
        /// Drops the link at once, without waiting for the other end.
        /// </summary>
        public abstract void ForceDisconnect();

        /// <summary>
        /// True when this peer leads the lobby or the peer at the other end does.
        /// </summary>
        public bool IsLeaderInvolved(LobbyGroup lobby)
        {
            if (lobby == null)
            {
                return false;
            }
            if (lobby.GroupState == GroupState.Leader)
            {
                return true;
            }
            IMultiplayerGroupInfo group = lobby.GetPlatformGroup();
            return group != null && group.IsGroupLeader(GetPlatformIDForConnection(group));
        }

        /// <summary>
        /// Lets the game's messages arrive on this link as they do on the connection to the host:
        /// the link takes the handlers that the game's client registered, where it has none of its
        /// own for a message type.
        /// </summary>
        public void InitialisePeerToPeerConnection(GameLobbyGroup gameLobby)
        {
            if (IsDisconnected || IsLocal)
            {
                return;
            }
            NetworkClient client = NetworkManager.singleton != null ? NetworkManager.singleton.client : null;
            if (client == null)
            {
                return;
            }
            foreach (KeyValuePair<short, NetworkMessageDelegate> handler in client.handlers)
            {
                if (!CheckHandler(handler.Key))
                {
                    RegisterHandler(handler.Key, handler.Value);
                }
            }
            m_isInitialisedForPeerToPeer = true;
        }

        public void NotifySend(int numBytes, CommonChannel channel)
        {
            m_commonChannelStats[(int)channel].m_bytesSent += numBytes;
        }

        public void NotifyReceive(int numBytes, CommonChannel channel)
        {
            m_commonChannelStats[(int)channel].m_bytesReceived += numBytes;
        }
    }
}

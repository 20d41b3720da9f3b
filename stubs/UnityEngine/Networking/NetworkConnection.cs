// Stand-in for the engine's UnityEngine.Networking.NetworkConnection: one end of a connection
// between a client and a server. Connections are in-process: what one end sends is handed to the
// other end's TransportReceive, which calls the handler registered for each message's type.
// A subclass that carries bytes another way overrides TransportSend.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        private static readonly NetworkWriter s_SendWriter = new NetworkWriter();

        private readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        private Dictionary<short, NetworkMessageDelegate> m_MessageHandlers;
        private HostTopology m_HostTopology;

        /// <summary>The other end, in this process; null once disconnected.</summary>
        internal NetworkConnection m_Peer;

        /// <summary>True for the server's end of the host's own client, and that client's end.</summary>
        internal bool m_IsLocal;

        /// <summary>What the owner of this end (server or client) does when the other end closes.</summary>
        internal Action m_OnPeerClosed;

        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;

        public NetworkConnection()
        {
        }

        public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
            m_HostTopology = hostTopology;
        }

        public List<PlayerController> playerControllers
        {
            get { return m_PlayerControllers; }
        }

        /// <summary>True while a transport host carries this connection.</summary>
        public bool isConnected
        {
            get { return hostId != -1; }
        }

        internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers)
        {
            m_MessageHandlers = handlers;
        }

        public bool CheckHandler(short msgType)
        {
            return m_MessageHandlers != null && m_MessageHandlers.ContainsKey(msgType);
        }

        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, null, 0);
        }

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (m_MessageHandlers == null || !m_MessageHandlers.TryGetValue(msgType, out handler))
                return false;
            NetworkMessage message = new NetworkMessage();
            message.msgType = msgType;
            message.conn = this;
            message.reader = reader;
            message.channelId = channelId;
            handler(message);
            return true;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (m_MessageHandlers == null)
                m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
            m_MessageHandlers[msgType] = handler;
        }

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= m_PlayerControllers.Count)
                m_PlayerControllers.Add(new PlayerController());
            m_PlayerControllers[player.playerControllerId] = player;
        }

        internal void RemovePlayerController(short playerControllerId)
        {
            if (playerControllerId >= 0 && playerControllerId < m_PlayerControllers.Count)
                m_PlayerControllers[playerControllerId] = new PlayerController();
        }

        internal bool GetPlayerController(short playerControllerId, out PlayerController playerController)
        {
            playerController = null;
            if (playerControllerId < 0 || playerControllerId >= m_PlayerControllers.Count)
                return false;
            playerController = m_PlayerControllers[playerControllerId];
            return playerController.IsValid;
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public virtual bool SendUnreliable(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultUnreliable);
        }

        /// <summary>Frames the message (size, type, body) and sends it on the channel.</summary>
        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            s_SendWriter.StartMessage(msgType);
            msg.Serialize(s_SendWriter);
            s_SendWriter.FinishMessage();
            return SendWriter(s_SendWriter, channelId);
        }

        public virtual bool SendWriter(NetworkWriter writer, int channelId)
        {
            return SendBytes(writer.ToArray(), writer.Position, channelId);
        }

        public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            if (m_HostTopology != null)
            {
                ConnectionConfig config = m_HostTopology.DefaultConfig;
                if (channelId < 0 || channelId >= config.ChannelCount || numBytes > config.PacketSize)
                {
                    Debug.LogError("NetworkConnection: no channel " + channelId + ", or " + numBytes + " bytes are more than a packet holds");
                    return false;
                }
            }
            byte error;
            return TransportSend(bytes, numBytes, channelId, out error);
        }

        /// <summary>Hands the bytes to the other end in this process.</summary>
        public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            NetworkConnection peer = m_Peer;
            if (peer == null)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            error = (byte)NetworkError.Ok;
            byte[] copy = new byte[numBytes];
            Array.Copy(bytes, copy, numBytes);
            peer.TransportReceive(copy, numBytes, channelId);
            return true;
        }

        /// <summary>Splits the bytes into messages and calls the handler of each one's type.</summary>
        public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            NetworkReader reader = new NetworkReader(bytes, 0, numBytes);
            while (reader.Position < numBytes)
            {
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                byte[] body = reader.ReadBytes(size);
                try
                {
                    if (!InvokeHandler(msgType, new NetworkReader(body), channelId))
                        Debug.LogError("NetworkConnection " + connectionId + ": no handler for message type " + msgType);
                }
                catch (Exception e)
                {
                    // The receiving end runs on its own in the engine: its fault does not reach the sender.
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Messages go out as they are sent, so there is nothing held back to flush.</summary>
        public void FlushChannels()
        {
        }

        /// <summary>Closes the connection; the other end sees its Disconnect message.</summary>
        public virtual void Disconnect()
        {
            address = string.Empty;
            isReady = false;
            NetworkConnection peer = m_Peer;
            m_Peer = null;
            if (peer != null && peer.m_Peer == this)
            {
                peer.m_Peer = null;
                peer.isReady = false;
                peer.InvokeHandlerNoData(MsgType.Disconnect);
                if (peer.m_OnPeerClosed != null)
                    peer.m_OnPeerClosed();
            }
        }

        /// <summary>An in-process connection holds nothing to free.</summary>
        public void Dispose()
        {
        }

        internal static void Pair(NetworkConnection a, NetworkConnection b)
        {
            a.m_Peer = b;
            b.m_Peer = a;
        }

        internal static void Unpair(NetworkConnection conn)
        {
            if (conn.m_Peer != null && conn.m_Peer.m_Peer == conn)
                conn.m_Peer.m_Peer = null;
            conn.m_Peer = null;
        }

        public override string ToString()
        {
            return "connection " + connectionId + " (host " + hostId + ")";
        }
    }
}

// Stand-in for the engine's UnityEngine.Networking.NetworkClient: a client's connection to a
// server, with the handlers it registered for message types. Connect reaches the server of this
// process (the one listening on that port) at the client's next update; a client made with a
// connection that another transport opened is connected from the start.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        public enum ConnectState
        {
            None,
            Resolving,
            Resolved,
            Connecting,
            Connected,
            Disconnected,
            Failed
        }

        private static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        private static bool s_IsActive;

        private readonly Dictionary<short, NetworkMessageDelegate> m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private HostTopology m_HostTopology;
        private string m_ServerIp = string.Empty;
        private int m_ServerPort;

        protected NetworkConnection m_Connection;
        protected ConnectState m_AsyncConnect = ConnectState.None;

        public NetworkClient()
        {
            s_Clients.Add(this);
        }

        /// <summary>A client over a connection that is already open.</summary>
        public NetworkClient(NetworkConnection conn)
        {
            m_Connection = conn;
            m_AsyncConnect = ConnectState.Connected;
            conn.SetHandlers(m_MessageHandlers);
            conn.m_OnPeerClosed = OnPeerClosed;
            ClientScene.RegisterSystemHandlers(this, false);
            SetActive(true);
            s_Clients.Add(this);
        }

        public static bool active
        {
            get { return s_IsActive; }
        }

        public NetworkConnection connection
        {
            get { return m_Connection; }
        }

        public Dictionary<short, NetworkMessageDelegate> handlers
        {
            get { return m_MessageHandlers; }
        }

        public bool isConnected
        {
            get { return m_AsyncConnect == ConnectState.Connected; }
        }

        public ConnectState AsyncConnectionState
        {
            get { return m_AsyncConnect; }
        }

        public bool Configure(HostTopology topology)
        {
            m_HostTopology = topology;
            return true;
        }

        internal static void SetActive(bool state)
        {
            if (state)
                NetworkUpdater.Ensure();
            s_IsActive = state;
        }

        /// <summary>Starts connecting to the server on that port; the next update connects or fails.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            m_ServerIp = serverIp;
            m_ServerPort = serverPort;
            m_AsyncConnect = ConnectState.Connecting;
            ClientScene.RegisterSystemHandlers(this, false);
            SetActive(true);
        }

        /// <summary>The host's own client: connected to this process's server at once.</summary>
        internal void ConnectLocalServer()
        {
            m_ServerIp = "localServer";
            m_Connection = new NetworkConnection();
            m_Connection.Initialize(m_ServerIp, 0, 0, m_HostTopology);
            m_Connection.SetHandlers(m_MessageHandlers);
            m_Connection.m_OnPeerClosed = OnPeerClosed;
            ClientScene.RegisterSystemHandlers(this, true);
            SetActive(true);
            NetworkServer.AddLocalClient(m_Connection);
            m_AsyncConnect = ConnectState.Connected;
            m_Connection.InvokeHandlerNoData(MsgType.Connect);
        }

        private void TryConnect()
        {
            NetworkConnection conn = new NetworkConnection();
            conn.Initialize(m_ServerIp, 0, 1, m_HostTopology);
            conn.SetHandlers(m_MessageHandlers);
            conn.m_OnPeerClosed = OnPeerClosed;
            m_Connection = conn;
            if (!NetworkServer.AcceptInProcess(conn, m_ServerPort))
            {
                m_Connection = null;
                m_AsyncConnect = ConnectState.Failed;
                GenerateConnectError((int)NetworkError.Timeout);
                return;
            }
            m_AsyncConnect = ConnectState.Connected;
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        private void OnPeerClosed()
        {
            m_AsyncConnect = ConnectState.Disconnected;
        }

        /// <summary>Called once a frame: connects a client that asked to.</summary>
        public virtual void Update()
        {
            if (m_AsyncConnect == ConnectState.Connecting)
                TryConnect();
        }

        internal static void UpdateClients()
        {
            foreach (NetworkClient client in s_Clients.ToArray())
                client.Update();
        }

        public virtual void Disconnect()
        {
            m_AsyncConnect = ConnectState.Disconnected;
            ClientScene.HandleClientDisconnect(m_Connection);
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
                m_Connection.Dispose();
                m_Connection = null;
            }
        }

        /// <summary>Disconnects and forgets the client.</summary>
        public void Shutdown()
        {
            Disconnect();
            m_AsyncConnect = ConnectState.None;
            s_Clients.Remove(this);
            if (s_Clients.Count == 0)
                SetActive(false);
        }

        /// <summary>
        /// These only log. The engine's client also passes the error to the handler registered for
        /// MsgType.Error.
        /// </summary>
        protected void GenerateConnectError(int error)
        {
            Debug.LogError("NetworkClient: could not connect (" + (NetworkError)error + ")");
        }

        protected void GenerateDataError(int error)
        {
            Debug.LogError("NetworkClient: could not receive (" + (NetworkError)error + ")");
        }

        protected void GenerateDisconnectError(int error)
        {
            Debug.LogError("NetworkClient: could not disconnect (" + (NetworkError)error + ")");
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public bool SendUnreliable(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultUnreliable);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (m_Connection == null || m_AsyncConnect != ConnectState.Connected)
            {
                Debug.LogError("NetworkClient: not connected, message " + msgType + " is not sent");
                return false;
            }
            return m_Connection.SendByChannel(msgType, msg, channelId);
        }

        public bool SendWriter(NetworkWriter writer, int channelId)
        {
            if (m_Connection == null || m_AsyncConnect != ConnectState.Connected)
            {
                Debug.LogError("NetworkClient: not connected, nothing is sent");
                return false;
            }
            return m_Connection.SendWriter(writer, channelId);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            // This replaces any handler, even one for a system message type, and accepts null. The
            // engine's client refuses both and logs an error.
            m_MessageHandlers[msgType] = handler;
        }

        internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler)
        {
            if (!m_MessageHandlers.ContainsKey(msgType))
                m_MessageHandlers[msgType] = handler;
        }

        public void UnregisterHandler(short msgType)
        {
            m_MessageHandlers.Remove(msgType);
        }
    }
}

// Stand-in for the engine's UnityEngine.Networking.NetworkServer: the one server of this process.
// It keeps its connections (index = connection id), the handlers registered for message types,
// and the networked objects it spawned. Clients of this process connect to it in-process
// (NetworkClient.Connect to the port it listens on); other transports add their connections with
// AddExternalConnection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        private static readonly List<NetworkConnection> s_LocalConnections = new List<NetworkConnection>();
        private static readonly Dictionary<short, NetworkMessageDelegate> s_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static bool s_Active;
        private static bool s_Listening;
        private static int s_ListenPort;
        private static HostTopology s_HostTopology;
        private static uint s_NextNetworkId = 1;

        /// <summary>When true, the server takes no in-process clients but its own and external connections.</summary>
        public static bool dontListen;

        private NetworkServer()
        {
        }

        public static bool active
        {
            get { return s_Active; }
        }

        public static bool localClientActive
        {
            get { return s_LocalConnections.Count > 0; }
        }

        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get { return s_Connections.AsReadOnly(); }
        }

        public static ReadOnlyCollection<NetworkConnection> localConnections
        {
            get { return s_LocalConnections.AsReadOnly(); }
        }

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return s_Objects; }
        }

        public static bool Configure(HostTopology topology)
        {
            s_HostTopology = topology;
            return true;
        }

        /// <summary>Starts the server; unless dontListen is set, in-process clients can connect on the port.</summary>
        public static bool Listen(int serverPort)
        {
            Activate();
            if (!dontListen)
            {
                s_Listening = true;
                s_ListenPort = serverPort;
            }
            return true;
        }

        private static void Activate()
        {
            if (s_Active)
                return;
            s_Active = true;
            NetworkUpdater.Ensure();
            s_MessageHandlers[MsgType.Ready] = OnClientReadyMessage;
            s_MessageHandlers[MsgType.RemovePlayer] = OnRemovePlayerMessage;
        }

        /// <summary>Ends the server: every connection is closed and the server's objects forgotten.</summary>
        public static void Shutdown()
        {
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                if (conn == null)
                    continue;
                // The host's own client is stopped by its manager, not told that the server went.
                if (conn.m_IsLocal)
                    NetworkConnection.Unpair(conn);
                else
                    conn.Disconnect();
                conn.Dispose();
            }
            s_Connections.Clear();
            s_LocalConnections.Clear();
            s_MessageHandlers.Clear();
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (identity != null)
                    identity.OnStopServer();
            }
            s_Objects.Clear();
            s_Active = false;
            s_Listening = false;
            dontListen = false;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_MessageHandlers[msgType] = handler;
        }

        public static void UnregisterHandler(short msgType)
        {
            s_MessageHandlers.Remove(msgType);
        }

        #region Connections

        private static bool SetConnectionAtIndex(NetworkConnection conn)
        {
            while (s_Connections.Count <= conn.connectionId)
                s_Connections.Add(null);
            if (s_Connections[conn.connectionId] != null)
                return false;
            s_Connections[conn.connectionId] = conn;
            conn.SetHandlers(s_MessageHandlers);
            return true;
        }

        private static int FreeConnectionId()
        {
            // Id 0 is the host's own client.
            for (int i = 1; i < s_Connections.Count; i++)
            {
                if (s_Connections[i] == null)
                    return i;
            }
            return System.Math.Max(1, s_Connections.Count);
        }

        private static int ConnectionCount()
        {
            int count = 0;
            foreach (NetworkConnection conn in s_Connections)
            {
                if (conn != null)
                    count++;
            }
            return count;
        }

        /// <summary>Takes a connection that another transport made; no Connect message is sent for it.</summary>
        public static bool AddExternalConnection(NetworkConnection conn)
        {
            if (conn.connectionId < 0)
                return false;
            return SetConnectionAtIndex(conn);
        }

        public static void RemoveExternalConnection(int connectionId)
        {
            if (connectionId >= 0 && connectionId < s_Connections.Count)
                s_Connections[connectionId] = null;
        }

        /// <summary>What the server does when an external connection drops: its Disconnect handler runs.</summary>
        public static void HandleExternalDisconnect(NetworkConnection conn)
        {
            conn.InvokeHandlerNoData(MsgType.Disconnect);
        }

        /// <summary>Makes the server's end of the host's own client and pairs it with the client's end.</summary>
        internal static void AddLocalClient(NetworkConnection clientEnd)
        {
            Activate();
            if (s_Connections.Count > 0 && s_Connections[0] != null)
                return;
            NetworkConnection serverEnd = new NetworkConnection();
            serverEnd.Initialize("localClient", 0, 0, s_HostTopology);
            serverEnd.m_IsLocal = true;
            clientEnd.m_IsLocal = true;
            NetworkConnection.Pair(serverEnd, clientEnd);
            SetConnectionAtIndex(serverEnd);
            s_LocalConnections.Add(serverEnd);
            serverEnd.m_OnPeerClosed = () => RemoveConnection(serverEnd);
            serverEnd.InvokeHandlerNoData(MsgType.Connect);
        }

        /// <summary>An in-process client asks to connect; true when the server took it.</summary>
        internal static bool AcceptInProcess(NetworkConnection clientEnd, int serverPort)
        {
            if (!s_Active || !s_Listening || serverPort != s_ListenPort)
                return false;
            if (s_HostTopology != null && ConnectionCount() >= s_HostTopology.MaxDefaultConnections)
                return false;
            NetworkConnection serverEnd = new NetworkConnection();
            serverEnd.Initialize(clientEnd.address, 0, FreeConnectionId(), s_HostTopology);
            NetworkConnection.Pair(serverEnd, clientEnd);
            SetConnectionAtIndex(serverEnd);
            serverEnd.m_OnPeerClosed = () => RemoveConnection(serverEnd);
            serverEnd.InvokeHandlerNoData(MsgType.Connect);
            return true;
        }

        /// <summary>The server's own bookkeeping when one of its connections closes.</summary>
        internal static void RemoveConnection(NetworkConnection conn)
        {
            int index = s_Connections.IndexOf(conn);
            if (index >= 0)
                s_Connections[index] = null;
            s_LocalConnections.Remove(conn);
        }

        #endregion

        #region Sending

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            return SendByChannelToAll(msgType, msg, Channels.DefaultReliable);
        }

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            bool result = true;
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                if (conn != null)
                    result &= conn.SendByChannel(msgType, msg, channelId);
            }
            return result;
        }

        #endregion

        #region Readiness

        public static void SetAllClientsNotReady()
        {
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                if (conn != null)
                    SetClientNotReady(conn);
            }
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady)
                return;
            conn.isReady = false;
            conn.Send(MsgType.NotReady, new NetworkSystem.EmptyMessage());
        }

        /// <summary>Marks the connection ready and sends it every object spawned so far.</summary>
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
                return;
            conn.isReady = true;
            if (conn.m_IsLocal)
                return;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (identity != null && identity.gameObject.activeSelf)
                    SendSpawnMessage(identity, conn);
            }
        }

        private static void OnClientReadyMessage(NetworkMessage netMsg)
        {
            SetClientReady(netMsg.conn);
        }

        private static void OnRemovePlayerMessage(NetworkMessage netMsg)
        {
            short playerControllerId = netMsg.reader.ReadInt16();
            PlayerController player;
            if (netMsg.conn.GetPlayerController(playerControllerId, out player))
            {
                netMsg.conn.RemovePlayerController(playerControllerId);
                if (player.gameObject != null)
                    Object.Destroy(player.gameObject);
            }
        }

        #endregion

        #region Objects

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            if (s_Objects.TryGetValue(netId, out identity) && identity != null)
                return identity.gameObject;
            return null;
        }

        /// <summary>
        /// Gives the object a netId, starts it on the server (and on the host's own client), and
        /// sends it, with the spawn data, to every ready client, whose spawn handler for its asset
        /// id makes the client's copy.
        /// </summary>
        public static void Spawn(GameObject obj, byte[] spawnData)
        {
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (!s_Active || identity == null)
            {
                Debug.LogError("NetworkServer.Spawn: the server is not running, or " + obj + " has no NetworkIdentity");
                return;
            }
            if (!identity.netId.IsEmpty() && s_Objects.ContainsKey(identity.netId))
                return;
            identity.m_SpawnData = spawnData;
            identity.SetNetworkInstanceId(new NetworkInstanceId(s_NextNetworkId++));
            s_Objects[identity.netId] = identity;
            identity.OnStartServer();
            if (localClientActive)
                ClientScene.StartLocalObject(identity);
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                if (conn != null && conn.isReady && !conn.m_IsLocal)
                    SendSpawnMessage(identity, conn);
            }
        }

        private static void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn)
        {
            ObjectSpawnMessage msg = new ObjectSpawnMessage();
            msg.netId = identity.netId;
            msg.assetId = identity.assetId;
            msg.position = identity.transform.position;
            msg.rotation = identity.transform.rotation;
            msg.spawnData = identity.m_SpawnData;
            msg.payload = identity.SerializeState(true);
            conn.Send(MsgType.ObjectSpawn, msg);
        }

        /// <summary>Makes the object the player of the connection, as the id its client gave it.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player == null ? null : player.GetComponent<NetworkIdentity>();
            PlayerController existing;
            if (identity == null || (conn.GetPlayerController(playerControllerId, out existing) && existing.gameObject != null))
                return false;
            identity.m_ConnectionToClient = conn;
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            SetClientReady(conn);
            Spawn(player, identity.m_SpawnData);
            OwnerMessage owner = new OwnerMessage();
            owner.netId = identity.netId;
            owner.playerControllerId = playerControllerId;
            if (conn.m_IsLocal)
                ClientScene.OnOwner(owner);
            else
                conn.Send(MsgType.Owner, owner);
            return true;
        }

        /// <summary>
        /// Called by a server object's NetworkIdentity as it goes: the clients drop their copies,
        /// and the host's own client, which shares the object, is told that it is gone.
        /// </summary>
        internal static void OnObjectDestroyed(NetworkIdentity identity)
        {
            if (!s_Objects.Remove(identity.netId))
                return;
            if (localClientActive && identity.isClient)
                identity.OnNetworkDestroy();
            ObjectDestroyMessage msg = new ObjectDestroyMessage();
            msg.netId = identity.netId;
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                if (conn != null && !conn.m_IsLocal && conn.isReady)
                    conn.Send(MsgType.ObjectDestroy, msg);
            }
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (PlayerController player in conn.playerControllers.ToArray())
            {
                if (player.IsValid && player.gameObject != null)
                    Object.Destroy(player.gameObject);
            }
            conn.playerControllers.Clear();
        }

        #endregion
    }
}

// Stand-in for the engine's UnityEngine.Networking.ClientScene: the client side of players and
// networked objects. It keeps the local players, the connection the client is ready on, the
// objects the server spawned for it (by netId), and the spawn handlers that make a client's copy
// of a spawned object from its prefab's asset id.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId, byte[] spawnData);

    public delegate void UnSpawnDelegate(GameObject spawned);

    public class ClientScene
    {
        private static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static readonly Dictionary<NetworkHash128, SpawnDelegate> s_SpawnHandlers = new Dictionary<NetworkHash128, SpawnDelegate>();
        private static readonly Dictionary<NetworkHash128, UnSpawnDelegate> s_UnspawnHandlers = new Dictionary<NetworkHash128, UnSpawnDelegate>();
        private static NetworkConnection s_ReadyConnection;
        private static bool s_IsReady;

        public static List<PlayerController> localPlayers
        {
            get { return s_LocalPlayers; }
        }

        public static bool ready
        {
            get { return s_IsReady; }
        }

        public static NetworkConnection readyConnection
        {
            get { return s_ReadyConnection; }
        }

        internal static void Shutdown()
        {
            s_Objects.Clear();
            s_ReadyConnection = null;
            s_IsReady = false;
        }

        internal static void RegisterSystemHandlers(NetworkClient client, bool localClient)
        {
            if (!localClient)
            {
                client.RegisterHandlerSafe(MsgType.ObjectSpawn, OnObjectSpawn);
                client.RegisterHandlerSafe(MsgType.ObjectDestroy, OnObjectDestroy);
                client.RegisterHandlerSafe(MsgType.Owner, OnOwnerMessage);
            }
            client.RegisterHandlerSafe(MsgType.NotReady, OnNotReadyMessage);
        }

        #region Readiness and players

        /// <summary>Tells the server that the client has loaded and is ready for its objects.</summary>
        public static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady || conn == null)
                return false;
            s_ReadyConnection = conn;
            s_ReadyConnection.isReady = true;
            s_IsReady = true;
            conn.Send(MsgType.Ready, new NetworkSystem.EmptyMessage());
            return true;
        }

        private static void OnNotReadyMessage(NetworkMessage netMsg)
        {
            s_IsReady = false;
            if (netMsg.conn != null)
                netMsg.conn.isReady = false;
        }

        /// <summary>
        /// Asks the server for a player object with this id; the extra message reaches the
        /// server's NetworkManager as the reader it creates the player with.
        /// </summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            // UNet refuses a negative playerControllerId or one above its per-client player limit.
            // This stub takes any id.
            while (playerControllerId >= s_LocalPlayers.Count)
                s_LocalPlayers.Add(new PlayerController());
            if (readyConn != null)
            {
                s_IsReady = true;
                s_ReadyConnection = readyConn;
            }
            PlayerController existing;
            if (!s_IsReady || (s_ReadyConnection.GetPlayerController(playerControllerId, out existing) && existing.gameObject != null))
            {
                Debug.LogError("ClientScene.AddPlayer: no ready connection, or player " + playerControllerId + " is there already");
                return false;
            }
            AddPlayerMessage msg = new AddPlayerMessage();
            msg.playerControllerId = playerControllerId;
            if (extraMessage != null)
            {
                NetworkWriter writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                msg.msgData = writer.ToArray();
            }
            s_ReadyConnection.Send(MsgType.AddPlayer, msg);
            return true;
        }

        public static bool RemovePlayer(short playerControllerId)
        {
            PlayerController player;
            if (s_ReadyConnection == null || !s_ReadyConnection.GetPlayerController(playerControllerId, out player))
                return false;
            RemovePlayerMessage msg = new RemovePlayerMessage();
            msg.playerControllerId = playerControllerId;
            s_ReadyConnection.Send(MsgType.RemovePlayer, msg);
            s_ReadyConnection.RemovePlayerController(playerControllerId);
            if (playerControllerId < s_LocalPlayers.Count)
                s_LocalPlayers[playerControllerId] = new PlayerController();
            if (player.gameObject != null && !NetworkServer.active)
                Object.Destroy(player.gameObject);
            return true;
        }

        private static void OnOwnerMessage(NetworkMessage netMsg)
        {
            OnOwner(netMsg.ReadMessage<OwnerMessage>());
        }

        /// <summary>The server made the object the player of this client with this id.</summary>
        internal static void OnOwner(OwnerMessage msg)
        {
            NetworkIdentity identity;
            // UNet keeps an owner message for an object that is not spawned yet and applies it
            // when the object arrives. This stub drops it.
            if (!s_Objects.TryGetValue(msg.netId, out identity) || identity == null)
                return;
            PlayerController player = new PlayerController(identity.gameObject, msg.playerControllerId);
            while (msg.playerControllerId >= s_LocalPlayers.Count)
                s_LocalPlayers.Add(new PlayerController());
            s_LocalPlayers[msg.playerControllerId] = player;
            if (s_ReadyConnection != null)
                s_ReadyConnection.SetPlayerController(player);
            identity.SetLocalPlayer();
        }

        /// <summary>Forgets the players and readiness of the connection that closed.</summary>
        public static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (s_ReadyConnection == conn && s_IsReady)
            {
                s_IsReady = false;
                s_ReadyConnection = null;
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

        /// <summary>Registers a prefab with the handlers that make and remove the client's copies of it.</summary>
        public static void RegisterPrefab(GameObject prefab, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
        {
            NetworkIdentity identity = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
            if (identity == null || spawnHandler == null || unspawnHandler == null)
            {
                Debug.LogError("ClientScene.RegisterPrefab: a prefab with a NetworkIdentity and both handlers is needed");
                return;
            }
            NetworkHash128 assetId = identity.EnsureAssetId();
            s_SpawnHandlers[assetId] = spawnHandler;
            s_UnspawnHandlers[assetId] = unspawnHandler;
        }

        public static void UnregisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
            if (identity == null)
                return;
            s_SpawnHandlers.Remove(identity.assetId);
            s_UnspawnHandlers.Remove(identity.assetId);
        }

        /// <summary>The host's own client sees the server's object itself.</summary>
        internal static void StartLocalObject(NetworkIdentity identity)
        {
            s_Objects[identity.netId] = identity;
            identity.OnStartClient();
        }

        private static void OnObjectSpawn(NetworkMessage netMsg)
        {
            ObjectSpawnMessage msg = netMsg.ReadMessage<ObjectSpawnMessage>();
            NetworkIdentity identity;
            if (s_Objects.TryGetValue(msg.netId, out identity) && identity != null)
            {
                identity.DeserializeState(msg.payload, true);
                return;
            }
            SpawnDelegate handler;
            // UNet also makes a copy of a prefab registered without handlers. Here only an asset
            // id with a spawn handler gets an object.
            if (!s_SpawnHandlers.TryGetValue(msg.assetId, out handler))
            {
                Debug.LogError("ClientScene: no spawn handler is registered for the asset id of object " + msg.netId);
                return;
            }
            GameObject obj = handler(msg.position, msg.assetId, msg.spawnData);
            identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("ClientScene: the spawn handler made no object with a NetworkIdentity for object " + msg.netId);
                return;
            }
            identity.m_AssetId = msg.assetId;
            identity.SetNetworkInstanceId(msg.netId);
            s_Objects[msg.netId] = identity;
            identity.DeserializeState(msg.payload, true);
            identity.OnStartClient();
        }

        private static void OnObjectDestroy(NetworkMessage netMsg)
        {
            ObjectDestroyMessage msg = netMsg.ReadMessage<ObjectDestroyMessage>();
            NetworkIdentity identity;
            if (!s_Objects.TryGetValue(msg.netId, out identity) || identity == null)
                return;
            s_Objects.Remove(msg.netId);
            identity.OnNetworkDestroy();
            UnSpawnDelegate unspawn;
            // UNet deactivates an object that came with the scene instead of destroying it. This
            // stub destroys every object that has no unspawn handler.
            if (s_UnspawnHandlers.TryGetValue(identity.assetId, out unspawn))
                unspawn(identity.gameObject);
            else
                Object.Destroy(identity.gameObject);
        }

        /// <summary>Called by a client object's NetworkIdentity as it goes.</summary>
        internal static void OnObjectDestroyed(NetworkIdentity identity)
        {
            NetworkIdentity known;
            if (s_Objects.TryGetValue(identity.netId, out known) && ReferenceEquals(known, identity))
                s_Objects.Remove(identity.netId);
        }

        /// <summary>Destroys every object the server spawned for this client.</summary>
        public static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (identity == null)
                    continue;
                UnSpawnDelegate unspawn;
                if (s_UnspawnHandlers.TryGetValue(identity.assetId, out unspawn))
                    unspawn(identity.gameObject);
                else
                    Object.Destroy(identity.gameObject);
            }
            s_Objects.Clear();
        }

        #endregion
    }
}

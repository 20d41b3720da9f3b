// Stand-in for the engine's UnityEngine.Networking.NetworkManager: the component that starts and
// stops the server and the client, registers the handlers that turn their system messages into
// its virtual callbacks (connect, disconnect, add player, scene change), and makes the server's
// player objects. The game loads scenes itself: the CM_ calls carry a scene change between the
// server, the clients and the game.
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public bool isNetworkActive;
        public NetworkClient client;

        private ConnectionConfig m_ConnectionConfig;

        private void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>The default channels: 0 reliable and sequenced, 1 unreliable.</summary>
        public ConnectionConfig connectionConfig
        {
            get
            {
                if (m_ConnectionConfig == null)
                {
                    m_ConnectionConfig = new ConnectionConfig();
                    m_ConnectionConfig.AddChannel(QosType.ReliableSequenced);
                    m_ConnectionConfig.AddChannel(QosType.Unreliable);
                }
                return m_ConnectionConfig;
            }
        }

        private HostTopology Topology()
        {
            return new HostTopology(connectionConfig, maxConnections);
        }

        #region Starting and stopping

        public void StartServer()
        {
            NetworkServer.Configure(Topology());
            NetworkServer.Listen(networkPort);
            RegisterServerMessages();
            isNetworkActive = true;
        }

        /// <summary>Starts the server and the host's own client on it; returns that client.</summary>
        public NetworkClient StartHost()
        {
            StartServer();
            client = new NetworkClient();
            client.Configure(Topology());
            RegisterClientMessages(client);
            client.ConnectLocalServer();
            return client;
        }

        /// <summary>Starts a client that connects to networkAddress:networkPort at its next update.</summary>
        public NetworkClient StartClient()
        {
            client = new NetworkClient();
            client.Configure(Topology());
            RegisterClientMessages(client);
            client.Connect(networkAddress, networkPort);
            isNetworkActive = true;
            return client;
        }

        /// <summary>Runs the client side over a client whose connection another transport opened.</summary>
        public void UseExternalClient(NetworkClient externalClient)
        {
            client = externalClient;
            isNetworkActive = true;
            RegisterClientMessages(externalClient);
        }

        public void StopHost(bool destroyNetworkGameObjects)
        {
            StopServer(destroyNetworkGameObjects);
            StopClient(destroyNetworkGameObjects);
        }

        public void StopServer(bool destroyNetworkGameObjects)
        {
            if (!NetworkServer.active)
                return;
            if (destroyNetworkGameObjects)
            {
                foreach (NetworkIdentity identity in new System.Collections.Generic.List<NetworkIdentity>(NetworkServer.objects.Values))
                {
                    if (identity != null)
                        Destroy(identity.gameObject);
                }
            }
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        public void StopClient(bool destroyNetworkGameObjects)
        {
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            if (destroyNetworkGameObjects)
                ClientScene.DestroyAllClientObjects();
            ClientScene.Shutdown();
            isNetworkActive = false;
        }

        #endregion

        #region Server messages

        private void RegisterServerMessages()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, netMsg => OnServerConnect(netMsg.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, netMsg => OnServerDisconnect(netMsg.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
        }

        private void OnServerAddPlayerMessageInternal(NetworkMessage netMsg)
        {
            AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
            NetworkReader extraMessageReader = msg.msgData != null && msg.msgData.Length > 0 ? new NetworkReader(msg.msgData) : null;
            OnServerAddPlayer(netMsg.conn, msg.playerControllerId, extraMessageReader);
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        /// <summary>Makes the connection's player from playerPrefab and hands it to OnServerCreatedPlayerObject.</summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            if (playerPrefab == null || playerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("NetworkManager: a player prefab with a NetworkIdentity is needed to add a player");
                return;
            }
            GameObject player = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            OnServerCreatedPlayerObject(player, playerControllerId, extraMessageReader);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        /// <summary>Called on the server with each player object it made, before it is spawned.</summary>
        public virtual void OnServerCreatedPlayerObject(GameObject playerGameObject, short playerControllerId, NetworkReader extraMessageReader)
        {
        }

        /// <summary>Called on the server to change every client's scene.</summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            NetworkServer.SetAllClientsNotReady();
            NetworkServer.SendToAll(MsgType.Scene, new StringMessage(newSceneName));
        }

        public void CM_ServerChangeScene(string newSceneName)
        {
            ServerChangeScene(newSceneName);
        }

        #endregion

        #region Client messages

        private void RegisterClientMessages(NetworkClient networkClient)
        {
            networkClient.RegisterHandler(MsgType.Connect, netMsg => OnClientConnect(netMsg.conn));
            networkClient.RegisterHandler(MsgType.Disconnect, netMsg => OnClientDisconnect(netMsg.conn));
            networkClient.RegisterHandler(MsgType.Scene, OnClientSceneInternal);
            if (playerPrefab != null)
                ClientScene.RegisterPrefab(playerPrefab, (position, assetId, spawnData) => (GameObject)Instantiate(playerPrefab, position, Quaternion.identity), Destroy);
        }

        /// <summary>The host's own client takes no scene change: the host made it.</summary>
        private void OnClientSceneInternal(NetworkMessage netMsg)
        {
            string newSceneName = netMsg.reader.ReadString();
            if (!NetworkServer.active)
                CM_OnClientSceneChangeRequest(newSceneName);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!ClientScene.ready)
                ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient(true);
        }

        /// <summary>The server asked this client to change to the scene; the game's manager loads it.</summary>
        public virtual void CM_OnClientSceneChangeRequest(string newSceneName)
        {
        }

        /// <summary>The game has loaded the scene the server asked for.</summary>
        public void CM_OnClientHasLoadedScene()
        {
            if (client != null && client.connection != null)
                OnClientSceneChanged(client.connection);
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            if (!ClientScene.ready)
                ClientScene.Ready(conn);
        }

        #endregion
    }
}

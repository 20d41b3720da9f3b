/*
 * Runs multiplayer sessions on top of the networking NetworkManager through static entry points.
 * These start a session as host (StartHost, with optional advertising through a LAN or online
 * server browser provider) or as a client (by address and port, or by wrapping an already-open
 * connection), register the message handlers, and tear it all down. The static flags are read
 * across the game: the session flag, the host flag, the client, the provider and the go flag.
 * Start calls return early while the session flag is set, and only StopMMNetworkGameSession clears
 * it. A host loads a level with SendLoadLevelRequest, each client reports back through
 * ClientHasFinishedLoadingLevel, and SendServerSaysGo then sets ServerSaysGo on the clients.
 * ServerBrowserProvider_LAN drives the shared MMNetworkDiscovery object and keeps a list of heard
 * games, which MMNetworkManager.Update prunes each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Gameplay;
using Steam;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace Multiplayer
{
    public class MMNetworkManager : NetworkManager
    {
        /// <summary>
        /// Set true at the end of a successful Start call and checked at their top so a second
        /// Start is ignored; StopMMNetworkGameSession is the only place it is set back to false.
        /// </summary>
        private static bool m_networkSessionActive = false;

        /// <summary>
        /// Starts true, becomes false on either client start or a client search, and true again in
        /// StartMMGameServer; it picks the stop path in StopMMNetworkGameSession and the branch in
        /// HandleDisconnect.
        /// </summary>
        private static bool m_isHost = true;

		/// <summary>
		/// Set by CM_OnClientSceneChangeRequest and consumed by ClientHasFinishedLoadingLevel, so a
		/// load-finished report with no pending request does nothing.
		/// </summary>
		private static bool m_hasHadLoadSceneRequest = false;

        /// <summary>
        /// Becomes true only in the OnServerSaysGo handler; every start and stop path for a server
        /// or client session clears it.
        /// </summary>
        private static bool m_serverSaysGo = false;

        /// <summary>
        /// Carries no payload: the message id alone is the signal.
        /// </summary>
        private class ServerSaysGoMessage : EmptyMessage { }

        /// <summary>
        /// Discovery port for Track (race) levels.
        /// </summary>
        private static int DiscoveryPortForRace = 47777;
        /// <summary>
        /// Arena (battle) levels use the next port, so each level type advertises and searches on
        /// its own port.
        /// </summary>
        private static int DiscoveryPortForBattle = DiscoveryPortForRace + 1;

        // Local object!
        private static NetworkClient m_networkClient = null;
        /// <summary>
        /// Replaced on every advertise or search start and set to null when advertising or
        /// searching stops; Update ticks it while it reports running.
        /// </summary>
        private static IServerBrowserProvider m_serverBrowserProvider = null;

        /// <summary>
        /// The static initializer runs CreateHostTopology while this field is still null, so the
        /// topology is built once when the class loads.
        /// </summary>
        private static HostTopology m_hostTopology = CreateHostTopology();

        public static IServerBrowserProvider MatchmakingProvider
        {
            get
            {
                return m_serverBrowserProvider;
            }
        }

        public static HostTopology HostTopology
        {
            get
            {
                return m_hostTopology;
            }
        }

        public static bool NetworkSessionActive
        {
            get
            {
                return m_networkSessionActive;
            }
        }

        public static bool IsHost
        {
            get
            {
                return m_isHost;
            }
        }

        // Only valid if a network session is active (e.g. NetworkSessionActive = true)
        public static bool ServerSaysGo
        {
            get
            {
                return m_serverSaysGo;
            }
        }

        public static NetworkClient NetworkClient
        {
            get
            {
                return m_networkClient;
            }
        }

        /// <summary>
        /// Read from the shared topology; with the config built in CreateHostTopology this is 2.
        /// </summary>
        public static int ChannelCount
        {
            get
            {
                return m_hostTopology.DefaultConfig.ChannelCount;
            }
        }

        /// <summary>
        /// A coarse view of the client's connection; MMClientGetState maps the networking connect
        /// states onto these four values.
        /// </summary>
        public enum MMClientState
        {
            Idle,
            Starting,
            Connected,
            Disconnected
        }

        /// <summary>
        /// Full teardown, in order: shut the game lobby if a session is running, stop the host or
        /// client side according to IsHost, reset every persona's sync points, drop the local
        /// players and clear both flags. The lower-level Stop methods leave the session flag set,
        /// so a new Start only works after this call.
        /// </summary>
        public static void StopMMNetworkGameSession(bool destroyNetworkGameObjects)
        {
            if (m_networkSessionActive)
            {
                Player.PersonaManager.Instance().GameLobby.ShutdownLobby(null);
            }

            if (IsHost)
            {
                StopMMGameServer(destroyNetworkGameObjects);
            }
            else
            {
                StopMMGameClient(destroyNetworkGameObjects);
            }

            // Walks every persona the manager holds, not only lobby members, so no stale sync
            // point survives into the next session.
            for (int playerIndex = 0, playerCount = Player.PersonaManager.Instance().PersonaCount; playerIndex < playerCount; ++playerIndex)
            {
                Player.Persona pPlayer = Player.PersonaManager.Instance().GetPersonaByIndex(playerIndex);

                Player.DAOSyncPoint syncPointDAO =
                    pPlayer.GetDAO<Player.DAOSyncPoint>();

                syncPointDAO.ResetSyncPoints();
            }

            // Emptied so the next session adds its local player with controller id 0 onto an empty
            // list.
            ClientScene.localPlayers.Clear();

            m_networkSessionActive = false;
            m_serverSaysGo = false;
        }

        /// <summary>
        /// Builds the config only when the field is null and otherwise returns the existing one, so
        /// every caller shares a single topology.
        /// </summary>
        private static HostTopology CreateHostTopology()
        {
            if (m_hostTopology == null)
            {
                ConnectionConfig config = new ConnectionConfig();

                // Order (IMP): this needs to be the same config
                // as the one in the previous TinyRacers iteration!
                config.AddChannel(QosType.ReliableSequenced); // channel 0
                config.AddChannel(QosType.Unreliable); // channel 1: SendByChannel(1, byteArray, size)

                config.UsePlatformSpecificProtocols = false;

                // Largest packet size, in bytes, for this connection config.
                config.PacketSize = 1200; // assuming that reset packets may be sent as well

                // The second argument is the maximum number of default connections the host
                // accepts, here 12.
                m_hostTopology = new HostTopology(config, 12);
            }

            return m_hostTopology;
        }

        /// <summary>
        /// Does nothing if a session is already active or no local lead persona exists. If
        /// StartHost yields no local client, the server is shut down and the session stays
        /// inactive. Server handlers are registered before the host player is added, and the
        /// session flag is set last, once network time has started.
        /// </summary>
        public static void StartMMGameServer(ELevelType levelType, bool advertiseSession = true)
        {
            if (m_networkSessionActive)
            {
                return;
            }

            Engine.GameManager gameManager = Engine.GameManager.Instance();
            Player.PersonaManager personaManager =
              gameManager.GetGameModule<Player.PersonaManager>();

            if (personaManager.LocalLeadPersona == null)
            {
                return;
            }

            personaManager.LocalLeadPersona.ResetConnectionInfo();
            personaManager.LocalLeadPersona.GetDAO<Player.DAOLobby>().IsHost = true;
            m_isHost = true;
            m_serverSaysGo = false;

            // "This host will play using the game's Network Address and Network Port."
            m_networkClient = NetworkManager.singleton.StartHost();

            if (m_networkClient == null)
            {
                NetworkServer.Shutdown();
                return;
            }
            
            if (advertiseSession)
            {
                // The level type picks the discovery port; see GetPortForLevelType for the values.
                int levelDiscoveryPort = GetPortForLevelType(levelType);

                if (BootConfig.Instance.UseLANMatchmaking)
                {
                    m_serverBrowserProvider = new ServerBrowserProvider_LAN(levelDiscoveryPort);
                }
                else
                {
                    m_serverBrowserProvider = new ServerBrowserProvider_OnlineServices();
                }

                // Get Host IP address.
                IPHostEntry ipHostInfo;
                // Host address: the first IPv4 address that DNS returns for the local machine's
                // host name; the loop breaks on the first one found. The advertised name is the OS
                // user name.
                string hostIpAddress = string.Empty;
                string hostName = Environment.UserName;

                ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in ipHostInfo.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        hostIpAddress = ip.ToString();
                        break;
                    }
                }

                // The level type's enum name is the game type string; StartMMClientSearch searches
                // with the same string, so host and searchers agree.
                m_serverBrowserProvider.StartAdvertisingGame(hostIpAddress, hostName, levelType.ToString());
            }

            CM_RegisterServerMessages();

            // always 0 for the host
            short playerControllerId = 0;

            // The lead persona's creation params travel with AddPlayer; on the server,
            // OnServerCreatedPlayerObject hands any extra message reader to
            // MMNetworkProxy.ServerInitialise.
            MMNetworkProxy.CreationParams netProxyData = MMNetworkProxy.GetCreationMessageToSend(personaManager.LocalLeadPersona, playerControllerId, null);

            var ret = ClientScene.AddPlayer(m_networkClient.connection, playerControllerId, netProxyData);

            Engine.GameTime.Instance().StartNetworkTime();

            m_networkSessionActive = true;
        }

        /// <summary>
        /// Stops network time and the host, then stops advertising and drops the provider. Neither
        /// IsHost nor the session flag is touched here; StopMMNetworkGameSession handles the flag.
        /// </summary>
        public static void StopMMGameServer(bool destroyNetworkGameObjects)
        {
            Engine.GameTime.Instance().StopNetworkTime();

            // available only when the SCENE_CHANGE define is set ("Toolbox/Scene Management").
            // Calls ServerChangeScene() if spawnLoadedScene is true -> so the server changes scene when players are disconnected 
            NetworkManager.singleton.StopHost(destroyNetworkGameObjects);

            if (m_serverBrowserProvider != null)
            {
                m_serverBrowserProvider.StopAdvertisingGame();
                
                m_serverBrowserProvider = null;
            }

            m_networkClient = null;
            m_serverSaysGo = false;
        }

        /// <summary>
        /// Connects by address and port through StartClient. IsHost is cleared before the persona
        /// check, so it stays false even when that check returns early. The session is marked
        /// active at once while the connection may still be resolving; poll MMClientGetState to
        /// follow it.
        /// </summary>
        public static void StartMMGameClient(string serverAddress, int port)
        {
            if (m_networkSessionActive)
            {
                return;
            }

            m_isHost = false;

            Player.PersonaManager personaManager = Player.PersonaManager.Instance();

            if (personaManager.LocalLeadPersona == null)
            {
                return;
            }

            personaManager.LocalLeadPersona.ResetConnectionInfo();
            personaManager.LocalLeadPersona.GetDAO<Player.DAOLobby>().IsHost = false;

            NetworkManager.singleton.networkAddress = serverAddress; // used next for StartClient

            NetworkManager.singleton.networkAddress = serverAddress;
            NetworkManager.singleton.networkPort = port;
            m_networkClient = NetworkManager.singleton.StartClient();

            CM_RegisterClientMessages();

            m_networkSessionActive = true;
        }

        /// <summary>
        /// Joins over a connection that is already open: the connection is reinitialised with the
        /// shared topology and wrapped in a SteamNetworkClient handed to the NetworkManager.
        /// Because StartClient is bypassed, this method readies the connection and adds the player
        /// itself. Handlers are registered and the session flag is set last.
        /// </summary>
        public static void StartMMGameClient(NetworkConnection networkConnectionToHost)
        {
            if (m_networkSessionActive)
            {
                return;
            }

            Player.PersonaManager personaManager = Player.PersonaManager.Instance();
            Player.Persona localLeadPersona = personaManager.LocalLeadPersona;

            if (localLeadPersona == null)
            {
                return;
            }

            localLeadPersona.ResetConnectionInfo();

            // HACK!! Pretend that networkConnection is only disconnected locallyn temporarily.
            // This is to circumvent the check requiring a disconnect time let alone any on NetworkServer.HandleExternalDisconnect.
            networkConnectionToHost.Initialize(string.Empty, -1, 0, m_hostTopology);

            m_isHost = false;
            localLeadPersona.GetDAO<Player.DAOLobby>().IsHost = false;

            m_networkClient = new Steam.SteamNetworkClient(networkConnectionToHost);

            NetworkManager.singleton.UseExternalClient(m_networkClient);

            // This call was made by NetworkManager.singleton.StartClient() which we don't call! We have to do this ourselves.
            ClientScene.Ready(networkConnectionToHost);

            // always 0 for clients (steam connections)
            short playerControllerId = 0;

            MMNetworkProxy.CreationParams netProxyData = MMNetworkProxy.GetCreationMessageToSend(localLeadPersona, playerControllerId, null);

            var ret = ClientScene.AddPlayer(networkConnectionToHost, playerControllerId, netProxyData);

            CM_RegisterClientMessages();

            m_networkSessionActive = true;
        }

        /// <summary>
        /// Clears the go flag and the client reference before stopping the client; the singleton is
        /// checked because it can be null here.
        /// </summary>
        private static void StopMMGameClient(bool destroyNetworkGameObjects)
        {
            Engine.GameTime.Instance().StopNetworkTime();

            m_serverSaysGo = false;

            m_networkClient = null;

            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.StopClient(destroyNetworkGameObjects);
            }
        }

        /// <summary>
        /// Chooses which lobby broadcasts the quit. A game lobby leader sends it; a front-end
        /// leader sends it only if the game lobby did not, and in both of its cases removes the
        /// local lead persona from the game lobby; a front-end member just shuts its lobby.
        /// Example: leader of both lobbies means the game lobby sends once, and the front-end
        /// branch skips the send but still removes the member.
        /// </summary>
        public static void HandlePlayerQuitGame()
        {
            Player.PersonaManager personaManager = Player.PersonaManager.Instance();
            Player.FrontendLobbyGroup frontEndLobby = personaManager.FrontendLobby;
            Player.GameLobbyGroup gameLobby = personaManager.GameLobby;

            // Only error ids above Quit count as an error when the quit signal is sent.
            bool errorExists = Engine.GameStateManager.Instance().ErrorId > Engine.GameStateManager.Error.Quit;

            bool hasSentQuitGameSignal = false;

            GroupState mpState = gameLobby.GroupState;
            if (mpState == GroupState.Leader)
            {
                gameLobby.SendQuitGameSignal(gameLobby.LobbyID, errorExists);
                hasSentQuitGameSignal = true;
            }
            else if (mpState == GroupState.Member)
            {
                // The gameLobby will shutdown because it received the Quit message from FrontEnd lobby.
            }

            GroupState feState = frontEndLobby.GroupState;
            if (feState == GroupState.Leader)
            {
                // Make MP Lobby shut down too... Only if the FE Lobby is the one closing the game
                if (!hasSentQuitGameSignal)
                {
                    frontEndLobby.SendQuitGameSignal(gameLobby.LobbyID, errorExists);
                }
                personaManager.GameLobby.RemoveLobbyMember(personaManager.LocalLeadPersona);
            }
            else if (feState == GroupState.Member)
            {
                personaManager.FrontendLobby.ShutdownLobby(null);
            }
        }

        /// <summary>
        /// Clears the host and go flags, builds a provider for the level's discovery port and
        /// returns whatever its StartGameSearch reports.
        /// </summary>
        public static bool StartMMClientSearch(ELevelType levelType)
        {
            m_isHost = false;
            m_serverSaysGo = false;
            int levelDiscoveryPort = GetPortForLevelType(levelType);

            if (BootConfig.Instance.UseLANMatchmaking)
            {
                m_serverBrowserProvider = new ServerBrowserProvider_LAN(levelDiscoveryPort);
            }
            else
            {
                m_serverBrowserProvider = new ServerBrowserProvider_OnlineServices();
            }

            return MatchmakingProvider.StartGameSearch(levelType.ToString());
        }

        /// <summary>
        /// Stops the search and drops the provider; safe to call with no provider, since then it
        /// does nothing.
        /// </summary>
        public static void StopMMClientSearch()
        {
            if (m_serverBrowserProvider != null)
            {
                m_serverBrowserProvider.StopGameSearch();
                
                m_serverBrowserProvider = null;
            }
        }

        /// <summary>
        /// A null client reads as Idle. Resolving, Resolved and Connecting all read as Starting,
        /// and Failed or any unlisted state reads as Disconnected.
        /// </summary>
        public static MMClientState MMClientGetState()
        {
            if (m_networkClient == null)
            {
                return MMClientState.Idle;
            }

            switch (m_networkClient.AsyncConnectionState)
            {
                case NetworkClient.ConnectState.None:
                    return MMClientState.Idle;

                case NetworkClient.ConnectState.Resolving:
                case NetworkClient.ConnectState.Resolved:
                case NetworkClient.ConnectState.Connecting:
                    return MMClientState.Starting;

                case NetworkClient.ConnectState.Connected:
                    return MMClientState.Connected;

                case NetworkClient.ConnectState.Disconnected:
                case NetworkClient.ConnectState.Failed:
                    return MMClientState.Disconnected;

                default:
                    return MMClientState.Disconnected;
            }
        }

        /// <summary>
        /// Server only. The single message instance is sent to each game lobby member that is not
        /// an NPC and has a network proxy with a client connection.
        /// </summary>
        public static void SendServerSaysGo()
        {
            if(!NetworkServer.active)
            {
                return;
            }

            ServerSaysGoMessage serverSaysGoMessage = new ServerSaysGoMessage();

            Player.PersonaManager personaManager = Player.PersonaManager.Instance();
            Player.GameLobbyGroup authoredGameLobby = personaManager.GameLobby;

            for(int personaIdx = 0, personaCount = authoredGameLobby.MemberCount; personaIdx < personaCount; ++personaIdx)
            {
                Player.Persona persona = authoredGameLobby.GetMemberByArrayIndex(personaIdx);
                if(!persona.IsNPC && persona.NetworkProxy != null && persona.NetworkProxy.connectionToClient != null)
                {
                    // The ServerSaysGo id has to match the handler for OnServerSaysGo that
                    // CM_RegisterCommonMessages registers.
                    persona.NetworkProxy.connectionToClient.Send((short)MessageType.ServerSaysGo, serverSaysGoMessage);
                }
            }
        }

        /// <summary>
        /// Acts once per scene change request. It tells the NetworkManager the scene is loaded,
        /// sets LevelHasLoaded on the lead persona's sync DAO, marks all its properties out of sync
        /// so the whole state is sent again, and then raises the sync point signal.
        /// </summary>
        public static void ClientHasFinishedLoadingLevel()
        {
            if(m_hasHadLoadSceneRequest)
            {
                m_hasHadLoadSceneRequest = false;

                NetworkManager.singleton.CM_OnClientHasLoadedScene();

                Engine.GameManager gameManager = Engine.GameManager.Instance();
                Player.PersonaManager personaManager =
                    gameManager.GetGameModule<Player.PersonaManager>();                

                Player.Persona localLeadPersona = personaManager.LocalLeadPersona;
                Player.DAOSyncPoint syncPointDAO = localLeadPersona.GetDAO<Player.DAOSyncPoint>();
                syncPointDAO.LevelHasLoaded = true;
                syncPointDAO.MarkAsDesync(Engine.DataAccessSystem.DataAccessPropertyFlags.All);

                localLeadPersona.TriggerSignalSync(
                    Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);
            }
        }

        /// <summary>
        /// Host only: the server sends the scene to every client, and then the host runs its own
        /// client-side request handler, which arms the load flag and informs the matchmaking UI.
        /// Called on a client, it does nothing.
        /// </summary>
        public static void SendLoadLevelRequest(string sceneName)
        {
            if (IsHost)
            {
                NetworkManager.singleton.CM_ServerChangeScene(sceneName);
                NetworkManager.singleton.CM_OnClientSceneChangeRequest(sceneName);
            }
        }

        /// <summary>
        /// Base first, then the flag, so that ClientHasFinishedLoadingLevel answers this request;
        /// the UI is told last.
        /// </summary>
        public override void CM_OnClientSceneChangeRequest(string newSceneName)
        {
            base.CM_OnClientSceneChangeRequest(newSceneName);
            m_hasHadLoadSceneRequest = true;
            UI.UiMatchmaking.Instance().ClientHandleProceedToLoadingRequest();
        }
        
        /// <summary>
        /// Arena gives 47778 and Track gives 47777; any other level type gives -1.
        /// </summary>
        static int GetPortForLevelType(ELevelType levelType)
        {
            if(levelType == ELevelType.Arena)
            {
                return DiscoveryPortForBattle;
            }
            else if(levelType == ELevelType.Track)
            {
                return DiscoveryPortForRace;
            }
            return -1;
        }

        /// <summary>
        /// Registers server handlers for both persona update kinds and keep-alive, then the shared
        /// client ones. The singleton must be an MMNetworkManager, since the as cast gives null
        /// otherwise and the common registration binds OnServerSaysGo on that instance.
        /// </summary>
        private static void CM_RegisterServerMessages()
        {
            MMNetworkManager networkManager = NetworkManager.singleton as MMNetworkManager;

            // On the server, the persona update and keep-alive ids sit next to the client
            // registrations for the same ids, so the host receives roster updates and keep-alives
            // in both roles.
            NetworkServer.RegisterHandler((short)MessageType.ClientPersonaUpdated_NetShared,
                              Player.GameLobbyGroup.NetworkSharedGameLobbyRoster.HandleNetworkIndividualPersonaUpdated);
            
            NetworkServer.RegisterHandler((short)MessageType.ClientPersonaUpdated_NetAuthored,
                              Player.GameLobbyGroup.NetworkAuthoredGameLobbyRoster.HandleNetworkIndividualPersonaUpdated);

            NetworkServer.RegisterHandler((short)MessageType.KeepAlive, KeepAlive.KeepAliveMessage.OnReceived);

            CM_RegisterCommonMessages(networkManager);
        }

        private static void CM_RegisterClientMessages()
        {
            // Clients only need the shared handlers; the server-side ids are registered only in
            // CM_RegisterServerMessages.
            MMNetworkManager networkManager = NetworkManager.singleton as MMNetworkManager;

            CM_RegisterCommonMessages(networkManager);
        }

        /// <summary>
        /// These message ids (ServerSaysGo to KeepAlive) are shared with the server side and with SendServerSaysGo,
        /// so changing one means changing all of them together.
        /// </summary>
        private static void CM_RegisterCommonMessages(MMNetworkManager mmNetworkManager)
        {
            NetworkClient.RegisterHandler((short)MessageType.ServerSaysGo,
                              mmNetworkManager.OnServerSaysGo);
            NetworkClient.RegisterHandler((short)MessageType.ServerLobbyUpdated,
                              Player.GameLobbyGroup.NetworkGameLobbyUpdate.HandleLobbyUpdated);
            NetworkClient.RegisterHandler((short)MessageType.ClientPersonaUpdated_NetShared,
                              Player.GameLobbyGroup.NetworkSharedGameLobbyRoster.HandleNetworkIndividualPersonaUpdated);

            NetworkClient.RegisterHandler((short)MessageType.ClientPersonaUpdated_NetAuthored,
                              Player.GameLobbyGroup.NetworkAuthoredGameLobbyRoster.HandleNetworkIndividualPersonaUpdated);

            NetworkClient.RegisterHandler((short)MessageType.GameLobbyRoster_NetAuthored,
                              Player.GameLobbyGroup.NetworkAuthoredGameLobbyRoster.HandleNetworkServerLobbyRoster);
            NetworkClient.RegisterHandler((short)MessageType.GameLobbyRoster_NetShared,
                              Player.GameLobbyGroup.NetworkSharedGameLobbyRoster.HandleNetworkServerLobbyRoster);
            NetworkClient.RegisterHandler((short)MessageType.KeepAlive, KeepAlive.KeepAliveMessage.OnReceived);
            // The flooder's handlers are registered along with the lobby handlers on every client
            // or host start.
            NetworkFlooder.Instance().RegisterNetworkMessageHandlers();
        }

        /// <summary>
        /// Left empty, so the base behaviour of readying and auto-adding a player on connect does
        /// not run; the Start methods add the player themselves.
        /// </summary>
        public override void OnClientConnect( NetworkConnection conn )
        {
        }

        /// <summary>
        /// Only marks the connection ready after a scene change; no player is added here.
        /// </summary>
        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
        }

        public override void OnServerConnect( NetworkConnection conn )
        {
            base.OnServerConnect(conn);
        }

        public override void OnServerDisconnect( NetworkConnection conn )
        {
            base.OnServerDisconnect(conn);
        }

        public override void OnClientDisconnect( NetworkConnection conn )
        {
            // Tears down the client side but leaves the session flag set, so
            // StopMMNetworkGameSession is still needed before the next Start.
            StopMMGameClient(false);
        }

        /* 
        // server functions
        */
        public override void ServerChangeScene(string sceneName)
        {
            // Only marks all clients not ready and broadcasts the scene name with the standard
            // Scene message; nothing here loads the scene on the server.
            StringMessage msg = new StringMessage(sceneName);

            // This must happen BEFORE SendToAll as the SetToNotReady calls
            // over each connection in the ClientScene
            NetworkServer.SetAllClientsNotReady();
            NetworkServer.SendToAll(MsgType.Scene, msg);
        }

        /// <summary>
        /// Runs only when the client sent extra creation data; player objects lacking an
        /// MMNetworkProxy are skipped.
        /// </summary>
        public override void OnServerCreatedPlayerObject(GameObject playerGameObject, short playerControllerId, NetworkReader extraMessageReader)
        {
            if(extraMessageReader != null)
            {
                MMNetworkProxy netProxy = playerGameObject.GetComponent<MMNetworkProxy>();

                if (netProxy == null)
                {
                    return;
                }

                netProxy.ServerInitialise(playerControllerId, extraMessageReader);
            }
        }

        /// <summary>
        /// An instance handler, but it writes the static flag read through ServerSaysGo.
        /// </summary>
        void OnServerSaysGo(NetworkMessage netMsg)
        {
            m_serverSaysGo = true;
        }

        /// <summary>
        /// As host, the connection is matched against the server's list and, on a match, goes
        /// through external disconnect handling and removal. As a client, only the client's own
        /// connection triggers Disconnect; any other connection is ignored.
        /// </summary>
        public static void HandleDisconnect(NetworkConnection disconnectedConnection)
        {
            if(m_isHost)
            {
                for(int i = 0, count = NetworkServer.connections.Count; i < count; ++i)
                {
                    if(disconnectedConnection == NetworkServer.connections[i])
                    {
                        NetworkServer.HandleExternalDisconnect(disconnectedConnection);

                        NetworkServer.RemoveExternalConnection(disconnectedConnection.connectionId);
                    }
                }
            }
            else if(m_networkClient != null && m_networkClient.connection == disconnectedConnection)
            {
                m_networkClient.Disconnect();
            }
        }

        /// <summary>
        /// Per-frame tick; the provider is updated only while it reports running, which for the LAN
        /// provider prunes games gone silent.
        /// </summary>
        private void Update()
        {
            if (m_serverBrowserProvider != null && m_serverBrowserProvider.IsRunning())
            {
                m_serverBrowserProvider.Update(Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Server browser over the shared MMNetworkDiscovery singleton, switching it between server
    /// mode for advertising and client mode for searching; each instance is bound to one discovery
    /// port.
    /// </summary>
    public class ServerBrowserProvider_LAN : IServerBrowserProvider
    {
        class AvailableGameLAN : IAvailableGame
        {
            public string m_host;
            public string m_description;
            /// <summary>
            /// UTC time of the last broadcast heard from this host; Update drops the entry once it
            /// is over 10 seconds old.
            /// </summary>
            public System.DateTime m_lastReceviedBroadcast;

            public string Host
            {
                get { return m_host; }
            }

            public string Description
            {
                get { return m_description; }
            }

            public override string ToString()
            {
                return m_host + " " + m_description;
            }
        }

        int m_discoveryPort;

        /// <summary>
        /// One entry per distinct host string, kept by OnGameAdded and pruned by Update.
        /// </summary>
        List<IAvailableGame> m_runningGames = new List<IAvailableGame>();

        public ServerBrowserProvider_LAN(int discoveryPort)
        {
            // Each new NetworkDiscovery object will have its broadcast port offset from the base port (reflects its game's type).
            m_discoveryPort = discoveryPort;
        }

        public List<IAvailableGame> GetAvailableGames()
        {
            return m_runningGames;
        }

        /// <summary>
        /// Puts the discovery object in server mode on this provider's port, sets the description
        /// as the broadcast data and returns the result of Initialize.
        /// </summary>
        public bool StartAdvertisingGame(string hostUnused, string description, string gameType)
        {
            MMNetworkDiscovery.Instance().isServer = true;
            MMNetworkDiscovery.Instance().isClient = false;
            MMNetworkDiscovery.Instance().broadcastPort = m_discoveryPort;
            UpdateBroadcastData(description);
            return MMNetworkDiscovery.Instance().Initialize();
        }

        public void StopAdvertisingGame()
        {
            if (MMNetworkDiscovery.Instance().running)
            {
                MMNetworkDiscovery.Instance().StopBroadcast();
            }
        }

        /// <summary>
        /// Subscribes to OnGameAdded before Initialize so broadcasts are collected as soon as
        /// listening starts. Returns false if Initialize fails or the discovery object is not
        /// running afterwards.
        /// </summary>
        public bool StartGameSearch(string gameType)
        {
            MMNetworkDiscovery.Instance().isClient = true;
            MMNetworkDiscovery.Instance().isServer = false;
            MMNetworkDiscovery.Instance().broadcastPort = m_discoveryPort;

            MMNetworkDiscovery.Instance().OnGameAdded += OnGameAdded;

            if (!MMNetworkDiscovery.Instance().Initialize())
            {
                return false;
            }

            if (!MMNetworkDiscovery.Instance().running)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unsubscribes and stops only while discovery is running.
        /// </summary>
        public void StopGameSearch()
        {
            if (MMNetworkDiscovery.Instance().running)
            {
                MMNetworkDiscovery.Instance().OnGameAdded -= OnGameAdded;
                MMNetworkDiscovery.Instance().StopBroadcast();
            }
        }

        public bool IsRunning()
        {
            return MMNetworkDiscovery.Instance().running;
        }

        public void UpdateBroadcastData(string info)
        {
            MMNetworkDiscovery.Instance().broadcastData = info;
        }

        /// <summary>
        /// Removes games not heard from for more than 10 seconds. The index does not advance after
        /// a removal, because the next entry shifts into that slot. Example: three games with the
        /// middle one 12 seconds old; it is removed, the index stays at 1, the count drops to 2,
        /// and the former third game is checked next.
        /// </summary>
        public void Update(float deltaTime)
        {
            int runningGamesCount = m_runningGames.Count;
            for (int availableGameIdx = 0; availableGameIdx < runningGamesCount;)
            {
                double broadcastDelta = (Engine.UiCommon.TimeFormatter.ForceGetUTCTime() - (m_runningGames[availableGameIdx] as AvailableGameLAN).m_lastReceviedBroadcast).TotalSeconds;
                if (broadcastDelta > 10)
                {
                    m_runningGames.RemoveAt(availableGameIdx);
                    runningGamesCount--;
                }
                else
                {
                    ++availableGameIdx;
                }
            }
        }

        /// <summary>
        /// Matches on host: a known host gets its description and timestamp refreshed, and an
        /// unknown one is appended with the current UTC time.
        /// </summary>
        void OnGameAdded(string host, string description)
        {
            bool foundGameInList = false;
            for (int availableGameIdx = 0, availableGameCount = m_runningGames.Count; availableGameIdx < availableGameCount; ++availableGameIdx)
            {
                if (m_runningGames[availableGameIdx].Host == host)
                {
                    AvailableGameLAN aggame = (m_runningGames[availableGameIdx] as AvailableGameLAN);
                    aggame.m_description = description;
                    aggame.m_lastReceviedBroadcast = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();
                    foundGameInList = true;
                    break;
                }
            }

            if (foundGameInList == false)
            {
                m_runningGames.Add(new AvailableGameLAN()
                {
                    m_host = host, 
                    m_description = description, 
                    m_lastReceviedBroadcast = Engine.UiCommon.TimeFormatter.ForceGetUTCTime()
                });
            }
        }
    }
}

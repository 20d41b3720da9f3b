using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Engine.Achievements;
using Engine.DataAccessSystem;
using Engine.UI;
using Multiplayer;
using OnlineServer;
using OnlineServices;
using OnlineServices.Contracts;
using Player;
using Steamworks;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The multiplayer's own jobs on the booted game: hosting a game, a second peer of this process
    /// joining it over the in-process network, the game's messages both ways, the personas' data
    /// (saved, loaded and sent to the other peers) and the achievements counted from the game's
    /// events.
    /// </summary>
    [Collection("Engine")]
    public class MultiplayerTests : IDisposable
    {
        private const string c_remotePlatformId = "76561190000000002";

        private readonly IDisposable m_profileFolder = OwnProfileFolder();
        private TestGame m_game;
        private OnlineServiceServer m_server;

        /// <summary>
        /// The achievements of the game assets: the tutorial completed, and online matches
        /// completed with three vehicles.
        /// </summary>
        private readonly AchievementDescription m_tutorial = NewAchievement("AchievementDescriptionTutorial", AchievementMonitor.TutorialCompleted, AchievementCounterIncrementType.increment, 1);
        private readonly AchievementDescription m_vehicles = NewAchievement("AchievementDescriptionVehicles", AchievementMonitor.MatchCompletedOnlineWithVehicle, AchievementCounterIncrementType.bitfieldCount, 3);

        /// <summary>
        /// A subsystem of the networked level that keeps what reaches it.
        /// </summary>
        public class RecordingSubsystem : GameSubsystem
        {
            public readonly List<uint> m_commands = new List<uint>();
            public readonly List<string> m_texts = new List<string>();
            public readonly List<Vector3> m_positions = new List<Vector3>();

            public override void OnReceiveNetworkMessage(uint commandID, NetworkUtils.Reader reader)
            {
                m_commands.Add(commandID);
                m_texts.Add(reader.ReadString());
                m_positions.Add(reader.ReadPackedVector3());
            }
        }

        /// <summary>
        /// The other machine of the session, as the host sees it over the network: a client of the
        /// engine's that connects to the host's port and keeps every message it gets.
        /// </summary>
        private class RemotePeer
        {
            public readonly NetworkClient m_client = new NetworkClient();
            public readonly List<short> m_received = new List<short>();

            public RemotePeer()
            {
                for (short msgType = 0; msgType < 70; ++msgType)
                {
                    short type = msgType;
                    m_client.RegisterHandler(type, netMsg => m_received.Add(type));
                }
                m_client.Configure(MMNetworkManager.HostTopology);
            }

            /// <summary>
            /// Connects to the host and asks for the player of its persona, with the creation
            /// parameters a peer's MMNetworkManager sends (its persona leads its machine).
            /// </summary>
            public void Join(string platformId, string hostAddress = "localhost")
            {
                m_client.Connect(hostAddress, NetworkManager.singleton.networkPort);
                EngineLoop.RunFrame();
                Assert.True(m_client.isConnected);

                MMNetworkProxy.CreationParams creationParams = new MMNetworkProxy.CreationParams();
                creationParams.m_newPlatformId = platformId;
                creationParams.m_oldPlatformId = platformId;
                creationParams.m_parentPlatformId = platformId;
                creationParams.m_playerControllerId = 0;
                NetworkWriter extra = new NetworkWriter();
                creationParams.Serialize(extra);

                // The engine's add player request: the controller id and the extra message.
                NetworkWriter writer = new NetworkWriter();
                writer.StartMessage(MsgType.AddPlayer);
                writer.Write((short)0);
                writer.WriteBytesAndSize(extra.ToArray(), extra.Position);
                writer.FinishMessage();
                m_client.SendWriter(writer, Channels.DefaultReliable);
                EngineLoop.RunFrame();
            }
        }

        public void Dispose()
        {
            if (m_game != null)
            {
                m_game.Dispose();
            }
            SteamAPI.StandInClient(false, false);
            if (m_server != null)
            {
                m_server.Dispose();
            }
            m_profileFolder.Dispose();
        }

        /// <summary>
        /// A new run of the player from the start, past the store check by the test's own call,
        /// with the ui scene and the game assets (and their achievements), up to the press start
        /// page: the store client running (the test's own call), its account logged on and the
        /// online server on this machine confirming ownership, and handing out the configuration
        /// parts given, when online. The debug main menu and the network page host a race on A,
        /// and the play page searches for a private race on A, as their scenes wire them.
        /// </summary>
        private void Boot(bool online, params XElement[] configuration)
        {
            SteamAPI.StandInClient(true, online);
            m_game = new TestGame().WithAssets(m_tutorial, m_vehicles).WithStartPages().WithHomePage()
                .WithMenuPage<MP_MainMenu>("MP_MainMenu", page => TestGame.Map(page, page.m_pageInputActionMappings, "A", TestGame.ScriptFunction(page.OnNetworkRacePressed)))
                .WithMenuPage<MP_NetworkSelect>("MP_NetworkSelect", page => TestGame.Map(page, page.m_pageInputActionMappings, "A", TestGame.ScriptFunction(page.HostGame)))
                .WithMenuPage<MP_Play>("MP_Play", page =>
                {
                    page.m_buttonQuickPlay = TestLevel.Wired<UiButtonEvent>(page, "QuickPlay");
                    page.m_buttonRankedPlay = TestLevel.Wired<UiButtonEvent>(page, "RankedPlay");
                    page.m_buttonSpecialEvent = TestLevel.Wired<UiButtonEvent>(page, "SpecialEvent");
                    page.m_buttonSkirmish = TestLevel.Wired<UiButtonEvent>(page, "Skirmish");
                    TestGame.Map(page, page.m_pageInputActionMappings, "A", TestGame.ScriptFunction(page.OnPrivateRace));
                });
            if (online)
            {
                m_server = new OnlineServiceServer();
                m_game.WithOnlineServer(m_server, configuration);
            }
            m_game.Start(() => MenuSystem.Instance() != null && MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId && EngineUiModule.Instance().IsUIFadeFullyOff());
        }

        /// <summary>
        /// The player who pressed start, at the home page: signed in online, or gone on offline.
        /// </summary>
        private Persona PressStart(bool online = false, params XElement[] configuration)
        {
            Boot(online, configuration);
            if (online)
            {
                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId);
            }
            else
            {
                TestGame.PressStartOffline();
            }
            return PersonaManager.Instance().LocalLeadPersona;
        }

        /// <summary>The lead player of the next run, once this one has ended.</summary>
        private Persona NextRun()
        {
            m_game.Dispose();
            return PressStart();
        }

        /// <summary>
        /// An achievement as the game's assets describe it.
        /// </summary>
        private static AchievementDescription NewAchievement(string name, AchievementMonitor monitor, AchievementCounterIncrementType counter, uint objective)
        {
            AchievementDescription achievement = ScriptableObject.CreateInstance<AchievementDescription>();
            achievement.name = name;
            SetSerializedField(achievement, "m_valid", true);
            SetSerializedField(achievement, "m_achievementReference", name.ToUpperInvariant());
            AchievementCondition condition = new AchievementCondition();
            condition.m_monitor = monitor;
            SetSerializedField(achievement, "m_achievementCondition", condition);
            AchievementObjective achievementObjective = new AchievementObjective();
            achievementObjective.m_counterIncrementType = counter;
            achievementObjective.m_objective = objective;
            achievementObjective.m_notificationIncrement = 1;
            SetSerializedField(achievement, "m_achievementObjective", achievementObjective);
            return achievement;
        }

        /// <summary>
        /// The lead (signed in online first, if no run is on) hosts a race from the network page,
        /// opened from the debug main menu: the game lobby opened, then the server started and
        /// advertised.
        /// </summary>
        private Persona HostGame()
        {
            Persona lead = m_game == null ? PressStart(true) : PersonaManager.Instance().LocalLeadPersona;
            MenuSystem.Instance().Forward(MP_MainMenu.c_pageId);
            RunUntil(() => MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
            TestGame.Press(KeyCode.Return);
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_NetworkSelect.c_pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
            TestGame.Press(KeyCode.Return);
            Assert.True(MMNetworkManager.NetworkSessionActive);
            return lead;
        }

        [Fact]
        public void HostingAGameGivesTheLeadPersonaItsPlayerOnTheNetwork()
        {
            Persona lead = HostGame();

            Assert.True(MMNetworkManager.NetworkSessionActive);
            Assert.True(MMNetworkManager.IsHost);
            Assert.True(NetworkServer.active);
            Assert.NotNull(lead.NetworkProxy);
            Assert.True(lead.NetworkProxy.isLocalPlayer);
            Assert.Equal(lead.PlatformID.Value, lead.NetworkProxy.PersonaCreationParams.m_newPlatformId);
            Assert.True(lead.IsNetworkHost);
            Assert.Same(lead, PersonaManager.Instance().GameLobby.GetMemberByArrayIndex(0));
        }

        [Fact]
        public void APeerJoiningTheHostedGameBecomesARemoteMemberOfTheLobby()
        {
            HostGame();
            RemotePeer peer = new RemotePeer();

            peer.Join(c_remotePlatformId);

            Persona remote = PersonaManager.Instance().GetPersonaFromPlatformId(c_remotePlatformId);
            Assert.NotNull(remote);
            Assert.False(remote.IsLocal);
            Assert.False(remote.IsNPC);
            Assert.NotNull(remote.NetworkProxy);
            Assert.Same(NetworkServer.connections[peer.m_client.connection.connectionId], remote.NetworkProxy.connectionToClient);
            Assert.Equal(2, PersonaManager.Instance().GameLobby.MemberCount);

            // The go of the host reaches the human members over their connections, the peer too.
            MMNetworkManager.SendServerSaysGo();
            Assert.True(MMNetworkManager.ServerSaysGo);
            Assert.Contains((short)MessageType.ServerSaysGo, peer.m_received);

            PersonaManager.Instance().GameLobby.SendRoster();
            Assert.Contains((short)MessageType.GameLobbyRoster_NetShared, peer.m_received);
            Assert.Contains((short)MessageType.GameLobbyRoster_NetAuthored, peer.m_received);
        }

        [Fact]
        public void ThePeersSharedDataReachesItsPersonaOnTheHost()
        {
            HostGame();
            RemotePeer peer = new RemotePeer();
            peer.Join(c_remotePlatformId);
            Persona remote = PersonaManager.Instance().GetPersonaFromPlatformId(c_remotePlatformId);
            uint netId = remote.NetworkInstanceId.Value;

            // The persona as its own machine keeps it: the authority over its shared data.
            DataAccessManager peersData = new DataAccessManager(DataOwnerType.Persona, () => c_remotePlatformId, () => netId, () => true, () => c_remotePlatformId);
            peersData.Initialise();
            peersData.GetDAO<DAOLobby>().FELobbyGroupID = 109775240917UL;
            peersData.Write(DataAccessPropertyFlags.NetworkShared, true);
            DONetworked shared = (DONetworked)peersData.DataObjectArray[(int)DataObjectTypes.NetworkShared];
            peer.m_client.Send((short)MessageType.ClientPersonaUpdated_NetShared, shared.NetworkDataBlob);

            Assert.Equal(109775240917UL, remote.GetDAO<DAOLobby>().FELobbyGroupID);
        }

        [Fact]
        public void GameSubsystemMessagesGoToTheHostAndFromTheHostToThePeers()
        {
            HostGame();
            RemotePeer peer = new RemotePeer();
            peer.Join(c_remotePlatformId);
            GameSubsystemManager subsystems = GameSubsystemManager.Instance();
            subsystems.Register<RecordingSubsystem>(GameSubsystemGroup.NetworkedLevel);
            subsystems.InitGroup(GameSubsystemGroup.NetworkedLevel);
            subsystems.StartNetworking();
            // The peer runs the same game: its client takes the game's handler for these messages.
            short subsystemMessage = (short)MessageType.GameSubsystemMessage;
            peer.m_client.RegisterHandler(subsystemMessage, NetworkManager.singleton.client.handlers[subsystemMessage]);
            RecordingSubsystem subsystem = subsystems.GetActiveSubsystem<RecordingSubsystem>();

            NetworkUtils.Writer toHost = subsystem.StartNetworkMessage();
            toHost.Write("request");
            toHost.WritePackedVector3(new Vector3(1.5f, -2.25f, 300.125f));
            subsystem.SendNetworkMessageToHost(7, toHost);

            NetworkUtils.Writer toPeers = subsystem.StartNetworkMessage();
            toPeers.Write("notify");
            toPeers.WritePackedVector3(new Vector3(-4f, 0.001f, 12f));
            subsystem.SendNetworkMessageToClients(9, toPeers);

            // The message to the host goes through the host's own client to its server; the one to
            // the peers reaches the peer's client and not the host's.
            Assert.Equal(new uint[] { 7, 9 }, subsystem.m_commands);
            Assert.Equal(new[] { "request", "notify" }, subsystem.m_texts);
            Assert.Equal(new Vector3(1.5f, -2.25f, 300.125f), subsystem.m_positions[0]);
            Assert.Equal(new Vector3(-4f, 0.001f, 12f), subsystem.m_positions[1]);
        }

        [Fact]
        public void APeerThatLeavesIsMarkedAsLostOnTheHost()
        {
            HostGame();
            RemotePeer peer = new RemotePeer();
            peer.Join(c_remotePlatformId);
            Persona remote = PersonaManager.Instance().GetPersonaFromPlatformId(c_remotePlatformId);

            peer.m_client.Disconnect();
            EngineLoop.RunFrame();

            Assert.True(remote.LostConnection);
            Assert.Equal(NetworkInstanceId.Invalid, remote.NetworkInstanceId);
            Assert.Single(NetworkServer.objects);
        }

        [Fact]
        public void HostingAgainAfterTheSessionStoppedGivesTheLeadItsNewPlayer()
        {
            Persona lead = HostGame();
            MMNetworkProxy first = lead.NetworkProxy;

            MMNetworkManager.StopMMNetworkGameSession(true);
            Assert.False(MMNetworkManager.NetworkSessionActive);
            Assert.False(NetworkServer.active);
            HostGame();

            Assert.NotNull(lead.NetworkProxy);
            Assert.NotSame(first, lead.NetworkProxy);
            Assert.Equal(lead.NetworkProxy.netId, lead.NetworkInstanceId);
        }

        [Fact]
        public void HostingWithoutAPlayerWhoPressedStartStartsNothing()
        {
            Boot(false);

            MMNetworkManager.StartMMGameServer(Gameplay.ELevelType.Track, false);

            Assert.False(MMNetworkManager.NetworkSessionActive);
            Assert.False(NetworkServer.active);
        }

        [Fact]
        public void JoiningAnAddressWhereNobodyHostsEndsDisconnected()
        {
            PressStart();
            MMNetworkManager.StartMMGameClient("localhost", 7777);
            Assert.Equal(MMNetworkManager.MMClientState.Starting, MMNetworkManager.MMClientGetState());

            EngineLoop.RunFrame();

            Assert.Equal(MMNetworkManager.MMClientState.Disconnected, MMNetworkManager.MMClientGetState());
        }

        [Fact]
        public void TheLeadsProgressSavedInOneRunIsLoadedInTheNext()
        {
            Persona lead = PressStart();
            DAOPlayerProgression progression = lead.GetDAO<DAOPlayerProgression>();
            progression.XP = 1234;
            progression.Level = 7;
            lead.TriggerCloudSave();

            Persona nextRun = NextRun();

            Assert.NotSame(lead, nextRun);
            Assert.True(nextRun.CloudLoaded);
            Assert.Equal(1234, (int)nextRun.GetDAO<DAOPlayerProgression>().XP);
            Assert.Equal(7, (int)nextRun.GetDAO<DAOPlayerProgression>().Level);
        }

        [Fact]
        public void AGameHostedThroughTheOnlineServicesIsFoundByASearchAndJoinedAtItsAddress()
        {
            HostGame();
            Assert.True(MMNetworkManager.MatchmakingProvider.IsRunning());

            // The searching player's server browser (its calls carry this machine's session).
            ServerBrowserProvider_OnlineServices search = new ServerBrowserProvider_OnlineServices();
            search.StartGameSearch(Gameplay.ELevelType.Track.ToString());
            RunUntil(() =>
            {
                search.Update(Time.deltaTime);
                return search.GetAvailableGames().Count > 0;
            });

            IAvailableGame game = search.GetAvailableGames()[0];
            Assert.Equal(Environment.UserName, game.Description);
            RemotePeer peer = new RemotePeer();
            peer.Join(c_remotePlatformId, game.Host);
            Assert.NotNull(PersonaManager.Instance().GetPersonaFromPlatformId(c_remotePlatformId));
        }

        [Fact]
        public void APrivateSearchRetriedAfterItFailedStaysPrivate()
        {
            // The login's configuration plays quick races; then the online server goes down.
            PressStart(true, new XElement("Playlists", new XElement("Playlists", new XElement("Playlist", new XElement("Type", "quick"), new XElement("SubType", "race")))));
            m_server.Dispose();

            // The private race's search fails at its request; Retry (A) searches again.
            MenuSystem.Instance().Forward(MP_Play.c_pageId);
            RunUntil(() => MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
            TestGame.Press(KeyCode.Return);
            RunUntil(() => PopupSystem.Instance().IsPopupOpen() && PopupSystem.Instance().Get().State == UiPage.EState.eState_On);
            Assert.Equal(Engine.EErrorId.FailedToFindGroup, PopupSystem.Instance().Get().Data.ErrorId);
            TestGame.Press(KeyCode.Return);

            Assert.Equal(UiMatchmaking.MatchMakingVisibility.ePrivate, UiMatchmaking.Instance().Visibility);
        }

        [Fact]
        public void TheNetworkStateTakesTheHostsGameLobbyFromTheMatchmakingResult()
        {
            PressStart(true);
            string first = Account.SessionToken;
            string second = OnlineTests.LogIn("ticket-b", "Player B");
            NetworkStateController networkState = NetworkStateController.Instance();

            MatchmakingResult alone = null;
            Matchmaking.Matchmake(first, "1001", "2001", "race", GameRuleSet.Race, RankingType.NotRanked, 2, 0, false, HostAssignmentType.ServerAssigned, TimeoutOverrideType.Normal,
                (bool ok, string error, MatchmakingResult details) => { alone = details; });
            RunUntil(() => alone != null);
            networkState.SetMatchMakingResult(alone);
            Assert.True(networkState.IsMatchMakingResultReceived());
            Assert.False(networkState.IsGameAvailable());
            Assert.True(networkState.IsGameAvailable(true));

            MatchmakingResult matched = null;
            Matchmaking.Matchmake(second, "1002", "2002", "race", GameRuleSet.Race, RankingType.NotRanked, 1, 0, false, HostAssignmentType.ServerAssigned, TimeoutOverrideType.Normal,
                (bool ok, string error, MatchmakingResult details) => { matched = details; });
            RunUntil(() => matched != null);
            networkState.SetMatchMakingResult(matched);

            Assert.True(networkState.IsGameAvailable());
            Assert.Equal(2001UL, networkState.FindGameLobbyToJoin());
            Assert.Equal(3, networkState.GetNumPlayersInMatchMakingResult());
        }

        [Fact]
        public void AchievementsCountTheLeadsEventsUpToTheirObjective()
        {
            Persona lead = PressStart();
            AchievementSystem achievements = AchievementSystem.Instance();

            achievements.Trigger(lead, AchievementMonitor.TutorialCompleted);
            achievements.Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 2);
            achievements.Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 5);

            Assert.True(achievements.GetAchievementProgress(lead, m_tutorial).IsAchieved);
            AchievementProgress vehicleProgress = achievements.GetAchievementProgress(lead, m_vehicles);
            Assert.Equal(2u, vehicleProgress.CurrentProgressAsInt);
            Assert.False(vehicleProgress.IsAchieved);
            Assert.True(vehicleProgress.NeedsNotification);

            achievements.Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 7);
            Assert.True(vehicleProgress.IsAchieved);
            Assert.Equal(2, lead.GetDAO<DAOAchievements>().ComputeNumberOfAchievedAchievements());
        }

        [Fact]
        public void AnAchievementCountsAVehicleOnceAndOnlyTheLeadsEvents()
        {
            Persona lead = PressStart();
            AchievementSystem achievements = AchievementSystem.Instance();
            Persona guest = PersonaManager.Instance().NewLocalPersona(new Player.PlatformID("76561190000000003"), null, -1);

            achievements.Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 4);
            achievements.Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 4);
            achievements.Trigger(guest, AchievementMonitor.MatchCompletedOnlineWithVehicle, 1);

            Assert.Equal(1u, achievements.GetAchievementProgress(lead, m_vehicles).CurrentProgressAsInt);
            Assert.Equal(0u, achievements.GetAchievementProgress(guest, m_vehicles).CurrentProgressAsInt);
        }

        [Fact]
        public void AnAchievementsProgressSavedInOneRunIsLoadedInTheNext()
        {
            Persona lead = PressStart();
            AchievementSystem.Instance().Trigger(lead, AchievementMonitor.MatchCompletedOnlineWithVehicle, 3);
            lead.TriggerCloudSave();

            Persona nextRun = NextRun();

            Assert.Equal(1u, AchievementSystem.Instance().GetAchievementProgress(nextRun, m_vehicles).CurrentProgressAsInt);
        }

        [Fact]
        public void ADataTypeIsFoundByTheKeyThatAnotherRunGivesItsName()
        {
            // Another run, or a peer, names the type by a key made from its name alone.
            int key = unchecked((int)2166136261u);
            foreach (char c in "Player.DAOLobby")
            {
                key = unchecked((int)(((uint)key ^ c) * 16777619u));
            }

            Assert.Equal(typeof(DAOLobby), DataAccessManager.GetDAOTypeFromTypeHashCode(key));
        }
    }
}

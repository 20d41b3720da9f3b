using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Engine;
using Engine.UI;
using Multiplayer;
using Player;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The developer tools on the booted game: the console opened with the backquote key and its
    /// typed commands, LiveLink's web server that runs them, the network flooder sending its
    /// messages from the host to a peer, and the stats logger of the networked level.
    /// </summary>
    [Collection("Engine")]
    public class DevToolsTests
    {
        /// <summary>
        /// Types a command at the console and sends it with Return.
        /// </summary>
        private static void TypeCommand(string command)
        {
            Input.Type(command);
            EngineLoop.RunFrame();
            TestGame.Press(KeyCode.Return);
        }

        [Fact]
        public void TheBackquoteOpensTheConsoleWhereATypedCommandChangesTheLanguage()
        {
            string french = WriteLanguageFile("French", "lng_hello", "Bonjour");
            using (TestGame game = new TestGame())
            {
                game.Start();
                Assert.False(Engine.Console.Instance().IsActive());

                TestGame.Press(KeyCode.BackQuote);
                Assert.True(Engine.Console.Instance().IsActive());
                TypeCommand("loc_setlanguage French");

                Assert.Equal(Localisation.Languages.French, Localisation.Instance().LanguagesArray[(int)Localisation.LocalisationType.Text]);
                Assert.Equal("Bonjour", Localisation.GetTranslation("lng_hello"));
                Assert.Empty(game.Errors);
            }
            File.Delete(french);
        }

        [Fact]
        public void LiveLinkRunsAConsoleCommandPostedToItAndAnswersAnUnknownCommandAsSuch()
        {
            using (TestGame game = new TestGame())
            using (HttpClient client = new HttpClient())
            {
                game.Start();

                // The command runs on the game's frame, which answers the request.
                Task<HttpResponseMessage> post = client.PostAsync("http://localhost:8084/console?timemult&2", new StringContent(""));
                RunUntil(() => post.IsCompleted);
                Assert.Equal("Time scalar set to 2", post.Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(2f, Time.timeScale);

                string unknown = client.PostAsync("http://localhost:8084/nothing", new StringContent("")).Result.Content.ReadAsStringAsync().Result;
                Assert.Equal(LiveLinkModule.HTMLMessage("Unknown command nothing"), unknown);
            }
        }

        [Fact]
        public void LiveLinkRunsNoCommandThatAWebPagePostsToIt()
        {
            using (TestGame game = new TestGame())
            using (HttpClient client = new HttpClient())
            {
                game.Start();

                // A browser names the page that sends a post in its Origin header.
                HttpRequestMessage fromPage = new HttpRequestMessage(HttpMethod.Post, "http://localhost:8084/console?timemult&2");
                fromPage.Headers.Add("Origin", "http://example.com");
                Task<HttpResponseMessage> post = client.SendAsync(fromPage);
                RunUntil(() => post.IsCompleted);
                EngineLoop.RunFrame();

                Assert.Equal("", post.Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        /// <summary>
        /// Boots the game with its boot and press start pages, presses start with Return, and hosts
        /// a game as the network page does: the game lobby opened, then the server started.
        /// </summary>
        private static void HostGame(TestGame game)
        {
            game.WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () =>
            {
                MP_Boot boot = new GameObject("MP_Boot").AddComponent<MP_Boot>();
                FillSerializedFields(boot, 0);
                boot.m_gameVersionNumber = new GameObject("Version").AddComponent<UiText>();
                boot.m_serverName = new GameObject("Server").AddComponent<UiText>();
            })
            .WithMenuPage<MP_PressStart>("MP_PressStart", page => page.m_objectPressStart = new GameObject("PressStart"));
            game.Start();
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId);
            TestGame.Press(KeyCode.Return);
            RunUntil(() => PersonaManager.Instance().LocalLeadPersona != null);

            GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
            lobby.ActivateLobby(null);
            lobby.OpenLobby();
            MMNetworkManager.StartMMGameServer(Gameplay.ELevelType.Track, false);
            EngineLoop.RunFrame();
        }

        [Fact]
        public void NetfloodTypedAtTheConsoleSendsTheFloodMessagesFromTheHostToAPeer()
        {
            using (TestGame game = new TestGame())
            {
                HostGame(game);
                // The peer, another machine of the session, keeps the flood messages it gets: the
                // command (0, the payload), the channel and the payload, whose byte i is i mod 256.
                List<(uint command, int channel, byte[] payload)> received = new List<(uint, int, byte[])>();
                NetworkClient peer = new NetworkClient();
                peer.RegisterHandler((short)MessageType.NetworkFlooder, netMsg =>
                {
                    uint command = netMsg.reader.ReadPackedUInt32();
                    received.Add((command, netMsg.channelId, netMsg.reader.ReadBytes((int)netMsg.reader.ReadPackedUInt32())));
                });
                peer.Configure(MMNetworkManager.HostTopology);
                peer.Connect("localhost", NetworkManager.singleton.networkPort);
                EngineLoop.RunFrame();
                Assert.True(peer.isConnected);

                TestGame.Press(KeyCode.BackQuote);
                TypeCommand("netflood size 300");
                TypeCommand("netflood enable reliable");
                RunUntil(() => received.Count > 0);

                Assert.Equal(0u, received[0].command);
                Assert.Equal(Channels.DefaultReliable, received[0].channel);
                Assert.Equal(300, received[0].payload.Length);
                Assert.Equal(43, received[0].payload[299]);
                // The host's own client takes the flood as the flooder's message.
                RunUntil(() => NetworkFlooder.Instance().FloodMessagesReceived > 0);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void TheStatsLoggerOfTheNetworkedLevelWritesItsSamplesWhenTheGroupEnds()
        {
            File.Delete("NetStatsClient.log");
            File.Delete("NetStatsServer.log");
            using (TestLevel level = new TestLevel())
            {
                // A hosted race, whose level state starts the networked level's subsystems, and
                // ends them when the player quits it from the pause menu.
                level.WithPauseMenu().Launch(Gameplay.EGameMode.Race, false, 4, hosted: true);
                TestLevel.RunUntilLevelFlowIn(Gameplay.ELevelFlowState.Playing);
                Assert.False(File.Exists("NetStatsClient.log"));

                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Pause.c_pageId);
                TestLevel.PressPauseButton(MP_Pause.EButton.Quit);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend);

                string[] client = File.ReadAllLines("NetStatsClient.log");
                Assert.Equal("nbMessagesOut;nbBufferedMessagesOut;nbBytesOut;nbMessagesIn;nbBytesIn", client[4]);
                Assert.Equal("0;0;0;0;", client[6]);
                Assert.True(File.Exists("NetStatsServer.log"));
                Assert.Empty(level.Game.Errors);
            }
            File.Delete("NetStatsClient.log");
            File.Delete("NetStatsServer.log");
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Engine.Achievements;
using Engine.UI;
using Multiplayer.ControlSignals;
using Multiplayer.KeepAlive;
using OnlineServer;
using Player;
using Steam;
using Steamworks;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The jobs that go through the store client, with the stand-in client running (the test's
    /// own call, undone when the test ends): signing in from the press start page, the lead's
    /// store lobby, control signals, the keep alive, voice chat and achievements.
    /// </summary>
    [Collection("Engine")]
    public class StoreClientTests : IDisposable
    {
        [DllImport("VoicePlayback")]
        private static extern long voiceplayback_bytesplayed();

        public void Dispose()
        {
            SteamAPI.StandInClient(false, false);
        }

        /// <summary>
        /// A run of the game with the store client running, its account logged on or not, up to
        /// the press start page faded in, with the pages that signing in goes through.
        /// </summary>
        private static TestGame StartAtPressStart(TestGame game, bool loggedOn)
        {
            SteamAPI.StandInClient(true, loggedOn);
            game.WithStartPages().WithHomePage()
                .Start(() => MenuSystem.Instance() != null && MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId
                    && EngineUiModule.Instance().IsUIFadeFullyOff());
            return game;
        }

        /// <summary>
        /// Presses start with the client's account not logged on and goes on offline from the
        /// error it raises (Continue, the keyboard's A), to the home page.
        /// </summary>
        private static TestGame StartOffline(params ScriptableObject[] assets)
        {
            TestGame game = StartAtPressStart(new TestGame().WithAssets(assets), false);
            TestGame.PressStartOffline();
            return game;
        }

        /// <summary>
        /// Signs in online from the press start page, the client's account logged on and the
        /// online server (on this machine) confirming ownership (the test's own call) and handing
        /// out its configuration with a server value: the game makes the lead's store lobby, which
        /// another account joins; then the job runs, and no error may have been logged.
        /// </summary>
        private static void InALobbyWithASecondAccount(Action<FrontendLobbyGroup, StandInAccount> job)
        {
            using (OnlineServiceServer server = new OnlineServiceServer())
            using (TestGame game = StartAtPressStart(new TestGame().WithOnlineServer(server, new XElement("ServerValues", new XElement("Entries",
                new XElement("ServerValue", new XElement("Name", "Config_MatchmakingTimeout_Soft"), new XElement("Value", "20"))))), true))
            {
                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId);
                FrontendLobbyGroup lobby = PersonaManager.Instance().FrontendLobby;
                StandInAccount second = new StandInAccount("Second");
                Assert.True(second.JoinLobby(new CSteamID(lobby.LobbyID)));
                RunUntil(() => lobby.MemberCount == 2);
                job(lobby, second);
                Assert.Empty(game.Errors);
            }
        }

        /// <summary>A control signal as the game's signal processor puts it on the wire.</summary>
        private static byte[] SignalPacket(IControlSignalData signal, ulong lobbyId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write(lobbyId);
            writer.Write(signal.GetSignalType());
            signal.Serialise(writer);
            return writer.ToArray();
        }

        /// <summary>
        /// The next control signal of the kind that the lead has sent the account in the lobby,
        /// past the others; the reader stands at the signal's own data.
        /// </summary>
        private static NetworkReader NextSignalFromTheLead(StandInAccount account, IControlSignalData kind, ulong lobbyId)
        {
            NetworkReader found = null;
            RunUntil(() =>
            {
                byte[] packet;
                CSteamID sender;
                while (found == null && (packet = account.ReadP2PPacket(SteamNetworkConnection.GroupControlChannel, out sender)) != null)
                {
                    NetworkReader reader = new NetworkReader(packet);
                    if (sender == SteamUser.GetSteamID() && reader.ReadUInt64() == lobbyId && reader.ReadInt32() == kind.GetSignalType())
                    {
                        found = reader;
                    }
                }
                return found != null;
            });
            return found;
        }

        [Fact]
        public void PressingStartWhileTheClientIsNotLoggedOnGoesOfflineToTheHomePage()
        {
            using (TestGame game = StartOffline())
            {
                Assert.True(PersonaManager.Instance().FrontendLobby.OfflineMode);
                Assert.Equal(SteamUser.GetSteamID().ToString(), PersonaManager.Instance().LocalLeadPersona.GetPlatformId());
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void TheLeadsStoreLobbyListsTheAccountThatJoinsIt()
        {
            InALobbyWithASecondAccount((lobby, second) =>
            {
                Assert.False(lobby.OfflineMode);
                // The server values that the login handed out.
                int softTimeout;
                Assert.True(OnlineServices.ServerConfiguration.GetValue(OnlineServices.ServerConfiguration.KnowValues.Config_MatchmakingTimeout_Soft, out softTimeout));
                Assert.Equal(20, softTimeout);
                Assert.Equal(Multiplayer.GroupState.Leader, lobby.GroupState);
                Assert.Equal(new[] { SteamUser.GetSteamID().ToString(), second.SteamID.ToString() }, lobby.InternalMembers.ConvertAll(member => member.PlatformId));
            });
        }

        [Fact]
        public void ALeaderChangeSentToAllMembersArrivesAtTheLeadItselfAndAtTheOtherMember()
        {
            InALobbyWithASecondAccount((lobby, second) =>
            {
                lobby.ChangeLeader(new Player.PlatformID(second.SteamID.ToString()));

                // The lead's own copy hands the store lobby over; the other member gets the signal.
                RunUntil(() => lobby.GroupState == Multiplayer.GroupState.Member);
                Assert.Equal(second.SteamID, SteamMatchmaking.GetLobbyOwner(new CSteamID(lobby.LobbyID)));
                NetworkReader reader = NextSignalFromTheLead(second, new ChangeLeaderSignal(), lobby.LobbyID);
                Assert.Equal(second.SteamID.ToString(), reader.ReadString());
            });
        }

        [Fact]
        public void AKeepAlivePingFromAMemberIsAnsweredWithItsTime()
        {
            InALobbyWithASecondAccount((lobby, second) =>
            {
                KeepAliveSignal ping = new KeepAliveSignal();
                ping.m_timeSent = 1234567;
                Assert.True(second.SendP2PPacket(SteamUser.GetSteamID(), SignalPacket(ping, lobby.LobbyID), SteamNetworkConnection.GroupControlChannel));

                NetworkReader reader = NextSignalFromTheLead(second, ping, lobby.LobbyID);
                Assert.Equal(1234567L, reader.ReadInt64());
                Assert.True(reader.ReadBoolean());
            });
        }

        [Fact]
        public void VoiceFromAMemberIsPlayedBack()
        {
            InALobbyWithASecondAccount((lobby, second) =>
            {
                // The sender's id, then its voice: 16-bit samples, the stand-in client's plain encoding.
                byte[] id = System.Text.Encoding.ASCII.GetBytes(second.SteamID.ToString());
                byte[] samples = new byte[480];
                byte[] packet = new byte[1 + id.Length + samples.Length];
                packet[0] = (byte)id.Length;
                id.CopyTo(packet, 1);
                samples.CopyTo(packet, 1 + id.Length);
                long played = voiceplayback_bytesplayed();

                Assert.True(second.SendP2PPacket(SteamUser.GetSteamID(), packet, SteamNetworkConnection.VOIPChannel));
                RunUntil(() => voiceplayback_bytesplayed() > played);
                Assert.Equal(played + samples.Length, voiceplayback_bytesplayed());
            });
        }

        [Fact]
        public void AnAchievementTheLeadCompletesReachesTheStore()
        {
            AchievementDescription tutorial = TestGame.Asset<AchievementDescription>("AchievementDescriptionTutorial");
            SetSerializedField(tutorial, "m_valid", true);
            SetSerializedField(tutorial, "m_achievementReference", "TUTORIAL");
            AchievementCondition condition = new AchievementCondition();
            condition.m_monitor = AchievementMonitor.TutorialCompleted;
            SetSerializedField(tutorial, "m_achievementCondition", condition);
            AchievementObjective objective = new AchievementObjective();
            objective.m_counterIncrementType = AchievementCounterIncrementType.increment;
            objective.m_objective = 1;
            SetSerializedField(tutorial, "m_achievementObjective", objective);
            using (TestGame game = StartOffline(tutorial))
            {
                Persona lead = PersonaManager.Instance().LocalLeadPersona;
                AchievementSystem.Instance().Trigger(lead, AchievementMonitor.TutorialCompleted);

                bool achieved = false;
                RunUntil(() => SteamUserStats.GetUserAchievement(SteamUser.GetSteamID(), "TUTORIAL", out achieved) && achieved);
                Assert.False(AchievementSystem.Instance().GetAchievementProgress(lead, tutorial).NeedsCompletion);
                Assert.Empty(game.Errors);
            }
        }
    }
}

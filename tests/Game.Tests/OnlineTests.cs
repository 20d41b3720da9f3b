using System;
using System.Xml.Linq;
using Engine;
using Engine.UI;
using OnlineServer;
using OnlineServices;
using OnlineServices.Contracts;
using Steamworks;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The online services' calls, made through ServiceCaller as the game makes them, to the
    /// stand-in server on this machine, where the boot config sends the game (the code's
    /// Localhost server type): the game chooses it when the lead presses start with the store
    /// client running and logged on (the test's own call) and signs the lead in.
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests : IDisposable
    {
        private readonly OnlineServiceServer m_server = new OnlineServiceServer();
        private TestGame m_game;

        public void Dispose()
        {
            if (m_game != null)
            {
                m_game.Dispose();
            }
            SteamAPI.StandInClient(false, false);
            m_server.Dispose();
        }

        /// <summary>
        /// A run of the game from the start, with the online server handing out the configuration
        /// parts given, whose ownership check answers as given (the test's own call): at the press
        /// start page, the lead presses start.
        /// </summary>
        private void PressStart(bool ownershipConfirmed, params XElement[] configuration)
        {
            SteamAPI.StandInClient(true, true);
            m_game = new TestGame().WithOnlineServer(m_server, configuration).WithStartPages().WithHomePage()
                .Start(() => MenuSystem.Instance() != null && MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId && EngineUiModule.Instance().IsUIFadeFullyOff());
            m_server.OwnershipConfirmed = ownershipConfirmed;
            TestGame.Press(KeyCode.Return);
        }

        /// <summary>The lead signed in by the game, to the home page: its session.</summary>
        private string SignIn(params XElement[] configuration)
        {
            PressStart(true, configuration);
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId);
            return Account.SessionToken;
        }

        /// <summary>
        /// Another player's login, as their own machine's client makes it: its session, which is
        /// its own (this machine's stays the lead's).
        /// </summary>
        internal static string LogIn(string platformToken, string name)
        {
            LoginDetails details = null;
            LoginParams login = new LoginParams() { ProtocolVersion = ServiceCaller.ProtocolVersion, NetworkVersion = ServiceCaller.NetworkVersion,
                PlatformType = AccountPlatformType.Steam, PlatformToken = platformToken, Name = name, Title = "lng_player_title_default" };
            ServiceCaller.CallServiceMethod(ServiceType.Account, "Login", login, (bool ok, string response) => details = ServiceCaller.ConvertResponse<LoginDetails>(response));
            RunUntil(() => details != null);
            return details.SessionToken;
        }

        [Fact]
        public void LoginIsRefusedWhileTheServerCannotConfirmOwnership()
        {
            PressStart(false);
            RunUntil(() => PopupSystem.Instance().IsPopupOpen() && PopupSystem.Instance().Get().State == UiPage.EState.eState_On);

            Assert.Equal(EErrorId.FailedToConnectToGameNetwork, PopupSystem.Instance().Get().Data.ErrorId);
            Assert.Equal(UiServer.EError.Failed_OnlineServicesLogin, UiServer.Instance().GetError());
            Assert.Null(Account.SessionToken);
            // Another player's client is told the server's reason.
            string reason = null;
            Account.Login(AccountPlatformType.Steam, "ticket-b", "Player B", "lng_player_title_default", 0, (bool ok, string error, LoginDetails details) => reason = error);
            RunUntil(() => reason != null);
            Assert.Equal(AccountFailureReason.SteamUserDoesNotOwnApp.ToString(), reason);

            // Confirmed, the login is not refused: Retry (B) signs the lead in.
            m_server.OwnershipConfirmed = true;
            TestGame.Press(KeyCode.Escape);
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId);
            Assert.False(string.IsNullOrEmpty(Account.SessionToken));
        }

        [Fact]
        public void LoginHandsOutASessionAndTheConfiguration()
        {
            SignIn(new XElement("Playlists",
                    new XElement("Playlists",
                        new XElement("Playlist",
                            new XElement("Type", "quick"),
                            new XElement("SubType", "race")))),
                new XElement("ServerValues",
                    new XElement("Entries",
                        new XElement("ServerValue",
                            new XElement("Name", "Config_MatchmakingTimeout_Soft"),
                            new XElement("Value", "20")))));

            LoginDetails received = UiServer.Instance().LoginDetails;
            Assert.NotNull(received);
            Assert.False(string.IsNullOrEmpty(Account.SessionToken));
            Assert.Equal(received.SessionToken, Account.SessionToken);
            Assert.Equal("race", received.GameConfigurationData.Playlists.Playlists[0].SubType);
            ServerValue serverValue = Assert.Single(received.GameConfigurationData.ServerValues.Entries);
            Assert.Equal("Config_MatchmakingTimeout_Soft", serverValue.Name);
            Assert.Equal(20, serverValue.Value);
            Assert.True(DateTime.TryParseExact(received.ServerTime, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out _));
        }

        [Fact]
        public void PointsAddedShowOnTheEliteLeaderboard()
        {
            string first = SignIn();
            string second = LogIn("ticket-b", "Player B");

            int done = 0;
            GameProgression.AddPoints(new AddPointsParams() { SessionToken = first, Points = 30 }, (bool ok, string error, AddPointsResult result) => { done++; });
            GameProgression.AddPoints(new AddPointsParams() { SessionToken = second, Points = 50 }, (bool ok, string error, AddPointsResult result) => { done++; });
            RunUntil(() => done == 2);

            LeaderboardEntries entries = null;
            Leaderboard.GetElite(first, 0, 100, (bool ok, string error, LeaderboardEntries details) => { entries = details; });
            RunUntil(() => entries != null);

            Assert.Equal(2, entries.Entries.Count);
            Assert.Equal("Player B", entries.Entries[0].Name);
            Assert.Equal(50, entries.Entries[0].Points);
            // Ranks count from 0, as the game reads them: the second place is 1.
            Assert.Equal(1, entries.PlayerRank);
            Assert.Equal(30, entries.PlayerScore);
        }

        [Fact]
        public void GroupsEnteringMatchmakingAreMatchedWithTheFirstHosting()
        {
            string first = SignIn();
            string second = LogIn("ticket-b", "Player B");

            MatchmakingResult firstResult = null;
            Matchmaking.Matchmake(first, "1001", "2001", "race", GameRuleSet.Race, RankingType.NotRanked, 2, 0, false, HostAssignmentType.ServerAssigned, TimeoutOverrideType.Normal,
                (bool ok, string error, MatchmakingResult details) => { firstResult = details; });
            RunUntil(() => firstResult != null);

            MatchmakingResult secondResult = null;
            Matchmaking.Matchmake(second, "1002", "2002", "race", GameRuleSet.Race, RankingType.NotRanked, 1, 0, false, HostAssignmentType.ServerAssigned, TimeoutOverrideType.Normal,
                (bool ok, string error, MatchmakingResult details) => { secondResult = details; });
            RunUntil(() => secondResult != null);

            Assert.Single(firstResult.Groups);
            Assert.Equal(2, secondResult.Groups.Count);
            Assert.True(secondResult.Groups[0].IsHost);
            Assert.Equal("2001", secondResult.Groups[0].GameLobbyId);
            Assert.Equal(2, secondResult.Groups[0].GroupSize);
            Assert.False(secondResult.Groups[1].IsHost);
            Assert.Equal(2, secondResult.Groups[1].Team);
            Assert.Equal(firstResult.RaceKey, secondResult.RaceKey);
            Assert.Equal(secondResult.RaceKey, Matchmaking.LastReceivedRaceKey);

            // Cancelling takes out the group of the last request: the first group is alone again.
            bool cancelled = false;
            Matchmaking.CancelMatchmaking((bool ok, string error) => { cancelled = ok; });
            RunUntil(() => cancelled);

            MatchmakingResult thirdResult = null;
            Matchmaking.Matchmake(first, "1001", "2001", "race", GameRuleSet.Race, RankingType.NotRanked, 2, 0, false, HostAssignmentType.ServerAssigned, TimeoutOverrideType.Normal,
                (bool ok, string error, MatchmakingResult details) => { thirdResult = details; });
            RunUntil(() => thirdResult != null);
            Assert.Single(thirdResult.Groups);
            Assert.Equal("1001", thirdResult.Groups[0].GroupLobbyId);
        }

        [Fact]
        public void ACallWithoutASessionFailsWithTheServersReason()
        {
            SignIn();
            string error = null;
            bool done = false;
            Leaderboard.GetEliteRank("no-such-session", (bool ok, string reason, UserRank details) =>
            {
                error = reason;
                done = true;
            });
            RunUntil(() => done);

            Assert.Equal(AccountFailureReason.InvalidAuthenticationToken.ToString(), error);
        }
    }
}

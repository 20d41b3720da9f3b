using System;
using System.Collections.Generic;
using Engine.Coroutines;
using OnlineServer;
using OnlineServices;
using OnlineServices.Contracts;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The online services' calls, made through ServiceCaller as the game makes them, to the
    /// stand-in server on this machine (the code's Localhost server type).
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests : IDisposable
    {
        private readonly OnlineServiceServer m_server;
        private readonly TestGame m_game;

        /// <summary>
        /// A run of the game from the start, up to the coroutine runner of the online calls, which
        /// the root scene holds; the online services on this machine.
        /// </summary>
        public OnlineTests()
        {
            m_game = new TestGame().Start(() => UnityEngine.Object.FindObjectOfType<CoroutineRunner>() != null);
            ServiceCaller.InitialiseServerEnvironment(ServerType.Localhost);
            m_server = new OnlineServiceServer();
            m_server.Start();
        }

        public void Dispose()
        {
            m_server.Dispose();
            m_game.Dispose();
        }

        private static string LogIn(string platformToken, string name)
        {
            bool done = false;
            bool success = false;
            Account.Login(AccountPlatformType.Steam, platformToken, name, "lng_player_title_default", 0, (bool ok, string error, LoginDetails details) =>
            {
                success = ok;
                done = true;
            });
            RunUntil(() => done);
            Assert.True(success);
            return Account.SessionToken;
        }

        [Fact]
        public void LoginIsRefusedWhileTheServerCannotConfirmOwnership()
        {
            bool done = false;
            bool success = true;
            string error = null;
            Account.Login(AccountPlatformType.Steam, "ticket", "Player", "lng_player_title_default", 0, (bool ok, string reason, LoginDetails details) =>
            {
                success = ok;
                error = reason;
                done = true;
            });
            RunUntil(() => done);

            Assert.False(success);
            Assert.Equal(AccountFailureReason.SteamUserDoesNotOwnApp.ToString(), error);
            Assert.Null(Account.SessionToken);
        }

        [Fact]
        public void LoginHandsOutASessionAndTheConfiguration()
        {
            m_server.OwnershipConfirmed = true;
            m_server.Configuration = new System.Xml.Linq.XElement("GameConfigurationData",
                new System.Xml.Linq.XElement("Playlists",
                    new System.Xml.Linq.XElement("Playlists",
                        new System.Xml.Linq.XElement("Playlist",
                            new System.Xml.Linq.XElement("Type", "quick"),
                            new System.Xml.Linq.XElement("SubType", "race")))),
                new System.Xml.Linq.XElement("ServerValues",
                    new System.Xml.Linq.XElement("Entries",
                        new System.Xml.Linq.XElement("ServerValue",
                            new System.Xml.Linq.XElement("Name", "Config_MatchmakingTimeout_Soft"),
                            new System.Xml.Linq.XElement("Value", "20")))));

            LoginDetails received = null;
            bool done = false;
            Account.Login(AccountPlatformType.Steam, "ticket-a", "Player A", "lng_player_title_default", 0, (bool ok, string error, LoginDetails details) =>
            {
                received = details;
                done = true;
            });
            RunUntil(() => done);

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
            m_server.OwnershipConfirmed = true;
            string first = LogIn("ticket-a", "Player A");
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
            Assert.Equal(2, entries.PlayerRank);
            Assert.Equal(30, entries.PlayerScore);
        }

        [Fact]
        public void GroupsEnteringMatchmakingAreMatchedWithTheFirstHosting()
        {
            m_server.OwnershipConfirmed = true;
            string first = LogIn("ticket-a", "Player A");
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

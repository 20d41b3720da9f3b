/*
 * Talks to the Matchmaking service to register and list hosted games, enter and cancel
 * matchmaking, and report a formed game. Matchmake is the stateful path. Before sending, it copies
 * its key fields into m_lastRequestCancellationData. Its reply updates the last race key and the
 * running average wait times. As a result, CancelMatchmaking and the public getters reflect only
 * the most recent Matchmake call. Matchmake waits up to 60 seconds and the other calls use 15.
 * RegisterActiveGameWithPlayers and DebugMessage discard their results.
 */
using System.Collections.Generic;
using OnlineServices.Contracts;

namespace OnlineServices
{
    public static class Matchmaking
    {
        public delegate void OnRegisterGameResult(bool success, string error);

        public delegate void OnMatchmakingResult(bool success, string error, OnlineServices.Contracts.MatchmakingResult details);

        public delegate void OnGetGamesResult(bool success, string error, OnlineServices.Contracts.GetGamesResult details);

        public delegate void OnMatchmakingCancel(bool success, string error);

        /// <summary>
        /// Set from each successful Matchmake reply and cleared to null on a failed one. A reply
        /// that fails to deserialize leaves the previous key in place.
        /// </summary>
        private static string m_lastReceivedRaceKey;

        /// <summary>
        /// Both averages start at 30 and are replaced only by positive values from a Matchmake
        /// reply, so a zero or negative server figure keeps the previous estimate.
        /// </summary>
        public static float m_averageMatchmakingWaitTimeRanked = 30;
        public static float m_averageMatchmakingWaitTimeNonRanked = 30;

        public static string LastReceivedRaceKey
        {
            get { return m_lastReceivedRaceKey; }
        }

        /// <summary>
        /// The cast truncates toward zero, so a stored 42.7 reads as 42.
        /// </summary>
        public static int AverageMatchmakingTimeRanked
        {
            get { return (int)m_averageMatchmakingWaitTimeRanked; }
        }

        public static int AverageMatchmakingTimeNonRanked
        {
            get { return (int)m_averageMatchmakingWaitTimeNonRanked; }
        }

        /// <summary>
        /// host is sent as the request's GroupId. Success carries no payload; on failure, error
        /// holds the transport or server message.
        /// </summary>
        public static void RegisterGame(string sessionToken, string host, string gameType, string description, OnRegisterGameResult onReceiveDelegate)
        {
            var request = new RegisterServerParams()
            {
                SessionToken = sessionToken,
                NetworkVersion = ServiceCaller.NetworkVersion,
                GroupId = host,
                GameType = gameType,
                Description = description
            };

            ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, "RegisterServer", request, (bool success, string response) =>
            {
                if (success)
                {
                    onReceiveDelegate(true, null);
                }
                else
                {
                    onReceiveDelegate(false, response);
                }

            }, 15);
        }

        /// <summary>
        /// Lists games of gameType for the client's NetworkVersion, with the same three-way result
        /// handling as the other queries.
        /// </summary>
        public static void GetGames(string sessionToken, string gameType, OnGetGamesResult onReceiveDelegate)
        {
            var request = new GetGamesParams()
            {
                SessionToken = sessionToken,
                NetworkVersion = ServiceCaller.NetworkVersion,
                GameType = gameType
            };

            ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, "GetGames", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.GetGamesResult details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.GetGamesResult>(response);

                    if (details != null)
                    {
                        onReceiveDelegate(true, null, details);
                    }
                    else
                    {
                        onReceiveDelegate(false, "Bad Response", null);
                    }
                }
                else
                {
                    onReceiveDelegate(false, response, null);
                }

            }, 15);
        }

        /// <summary>
        /// Returns the queued RequestWrapper, or null when the queue is full. In that case
        /// onReceiveDelegate has already been called with QueueFull, and the race key cleared,
        /// before this method returns.
        /// </summary>
        public static RequestWrapper Matchmake(string sessionToken,
                                              string groupLobbyId,
                                              string gameLobbyId,
                                              string gameType,
                                              GameRuleSet ruleSet,
                                              RankingType rankingType,
                                              int groupSize,
                                              int skillLevel,
                                              bool ignoreMinimumMatchRequirements,
                                              HostAssignmentType hostAssignment,
                                              TimeoutOverrideType timeout,
                                              OnMatchmakingResult onReceiveDelegate)
        {
            var request = new EnterMatchmaking2Params()
            {
                SessionToken = sessionToken,
                GroupLobbyId = groupLobbyId,
                GameLobbyId = gameLobbyId,
                NetworkVersion = ServiceCaller.NetworkVersion,
                GameType = gameType,
                GroupSize = groupSize,
                SkillLevel = skillLevel,
                RuleSet = ruleSet,
                Ranking = rankingType,
                IgnoreMinimumMatchRequirements = ignoreMinimumMatchRequirements,
            };

            string callmethod = "EnterMatchmaking2";

            // The cancellation data is stored before the call is queued, so CancelMatchmaking can
            // target this request while it is still waiting. A later Matchmake overwrites it.
            m_lastRequestCancellationData.SessionToken = sessionToken;
            m_lastRequestCancellationData.GroupLobbyId = groupLobbyId;
            m_lastRequestCancellationData.NetworkVersion = ServiceCaller.NetworkVersion;
            m_lastRequestCancellationData.GameType = gameType;
            m_lastRequestCancellationData.RuleSet = ruleSet;
            m_lastRequestCancellationData.Ranking = rankingType;

            // Uses a 60-second timeout, four times the 15 used by the other calls in this class.
            RequestWrapper wrapper = ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, callmethod, request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.MatchmakingResult details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.MatchmakingResult>(response);

                    if (details != null)
                    {
                        m_lastReceivedRaceKey = details.RaceKey;

                        if(details.AverageWaitTimeRanked > 0)
                        {
                            m_averageMatchmakingWaitTimeRanked = details.AverageWaitTimeRanked;
                        }

                        if(details.AverageWaitTimeNonRanked > 0)
                        {
                            m_averageMatchmakingWaitTimeNonRanked = details.AverageWaitTimeNonRanked;
                        }

                        onReceiveDelegate(true, null, details);
                    }
                    else
                    {
                        onReceiveDelegate(false, "Bad Response", null);
                    }
                }
                else
                {
                    // A failure, including QueueFull or Timeout from ServiceCaller, clears the
                    // race key, so LastReceivedRaceKey is null after a failed attempt.
                    m_lastReceivedRaceKey = null;
                    onReceiveDelegate(false, response, null);
                }

            }, 60);

            return wrapper;
        }

        /// <summary>
        /// Shared, mutable cancellation payload. If CancelMatchmaking runs before any Matchmake
        /// call, it sends a default-constructed CancelMatchmakingParams.
        /// </summary>
        public static OnlineServices.Contracts.CancelMatchmakingParams m_lastRequestCancellationData = new OnlineServices.Contracts.CancelMatchmakingParams();

        /// <summary>
        /// The callback may be null. When given, it receives ServiceCaller's raw success flag and
        /// response text, with no deserialization.
        /// </summary>
        public static void CancelMatchmaking(OnMatchmakingCancel OnMatchmakingCancelled)
        {
            ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, "CancelMatchmaking", m_lastRequestCancellationData, (bool success, string response) =>
            {
                if (OnMatchmakingCancelled != null)
                {
                    OnMatchmakingCancelled(success, response);
                }

            }, 15);
        }

        public static void RegisterActiveGameWithPlayers(string sessionToken, 
                                                         string raceKey, 
                                                         string hostPlatformID, 
                                                         string gameLobbyId, 
                                                         string gameType, 
                                                         GameRuleSet ruleSet, 
                                                         RankingType ranking,
                                                         int team1Size,
                                                         int team2Size,
                                                         int secondsItTookToMatchmake,
                                                         List<string> platformIDs)
        {
            // platformIDs is flattened into one comma-separated string, so a list of "a", "b", "c"
            // is sent as "a,b,c". A null list throws before any request is made.
            var request = new RegisterActiveGameWithPlayersParams()
            {
                SessionToken = sessionToken,
                RaceKey = raceKey,
                HostPlatformID = hostPlatformID,
                GameLobbyId = gameLobbyId,
                NetworkVersion = ServiceCaller.NetworkVersion,
                GameType = gameType,
                RuleSet = ruleSet,
                Ranking = ranking,
                Team1Size = team1Size,
                Team2Size = team2Size,

                SecondsItTookToMatchmake = secondsItTookToMatchmake,

                PlatformIDs = string.Join(",", platformIDs.ToArray())
            };

            // The empty callback discards the outcome, including QueueFull or Timeout, so the
            // caller gets no signal.
            ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, "RegisterActiveGameWithPlayers", request, (bool success, string response) =>
            {
            }, 15);

        }

        public static void DebugMessage(string sessionToken, string message)
        {
            var request = new DebugMessageParams()
            {
                SessionToken = sessionToken,
                Message = message
            };
            // The message is posted and any reply or failure is dropped.
            ServiceCaller.CallServiceMethod(ServiceType.Matchmaking, "DebugMessage", request, (bool success, string response) =>
            {
            }, 15);
        }

    }

}

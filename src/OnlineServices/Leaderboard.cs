/*
 * Wraps three Leaderboard service queries as asynchronous POSTs with a 15-second timeout: a page
 * of the elite ranking, a friends-only ranking, and the player's own elite rank. Each method
 * builds its request contract and hands it to ServiceCaller. In the reply callback the XML is
 * deserialized into LeaderboardEntries or UserRank. The delegate then gets one of three outcomes:
 * success with details, "Bad Response" when deserialization yields null, or the transport's error
 * text with null details.
 */
using System.Collections.Generic;
using OnlineServices.Contracts;

namespace OnlineServices
{
    public static class Leaderboard
    {
        public delegate void OnGetEliteResult(bool success, string error, OnlineServices.Contracts.LeaderboardEntries details);

        public delegate void OnGetFriendsResult(bool success, string error, OnlineServices.Contracts.LeaderboardEntries details);

        public delegate void OnGetRankResult(bool success, string error, OnlineServices.Contracts.UserRank details);

        /// <summary>
        /// startRank and numResults are passed through as given, with no range check here.
        /// </summary>
        public static void GetElite(string sessionToken, int startRank, int numResults, OnGetEliteResult onReceiveDelegate)
        {
            var request = new GetEliteParams()
            {
                SessionToken = sessionToken,
                StartRank = startRank,
                NumResults = numResults
            };

            ServiceCaller.CallServiceMethod(ServiceType.Leaderboard, "GetElite", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.LeaderboardEntries details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.LeaderboardEntries>(response);

                    if (details != null)
                    {
                        onReceiveDelegate(true, null, details);
                    }
                    else
                    {
                        // ConvertResponse catches deserialization exceptions and returns null, so
                        // null here means the reply body did not match the expected contract.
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
        /// platformIds must not be null, because its Count is read directly. An empty list still
        /// sends a request with no entries.
        /// </summary>
        public static void GetFriends(string sessionToken, List<string> platformIds, OnGetFriendsResult onReceiveDelegate)
        {
            // Each ID is wrapped in its own PlatformIdEntry because the request contract carries a
            // list of entries rather than plain strings. For example, two IDs produce two entries
            // in the same order.
            List<OnlineServices.Contracts.PlatformIdEntry> platformIdEntries = new List<OnlineServices.Contracts.PlatformIdEntry>();
            int count = platformIds.Count;
            for (int i = 0; i < count; i++)
            {
                platformIdEntries.Add(new OnlineServices.Contracts.PlatformIdEntry() { PlatformId = platformIds[i] });
            }

            // Asks for at most 100 entries, a fixed cap the caller cannot change.
            var request = new GetFriendsParams()
            {
                SessionToken = sessionToken,
                PlatformIds = platformIdEntries,
                MaxEntries = 100
            };

            ServiceCaller.CallServiceMethod(ServiceType.Leaderboard, "GetFriends", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.LeaderboardEntries details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.LeaderboardEntries>(response);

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

        public static void GetEliteRank(string sessionToken, OnGetRankResult onReceiveDelegate)
        {
            var request = new GetEliteRankParams()
            {
                SessionToken = sessionToken,
            };

            ServiceCaller.CallServiceMethod(ServiceType.Leaderboard, "GetEliteRank", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.UserRank details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.UserRank>(response);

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


    }

}

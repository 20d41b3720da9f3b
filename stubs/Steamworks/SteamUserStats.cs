// Stand-in for the Steamworks SteamUserStats: the store's stats and achievements, kept by the
// in-process client (StoreClient) while a test runs it. The achievements are the names given so
// far (set, or shown progress) and each account's achieved ones; the store defines no display
// texts here. With no client running, no stats are received, so none can be read, set or stored.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            if (StoreClient.GetAccount(steamIDUser) == null)
            {
                return SteamAPICall_t.Invalid;
            }
            SteamAPICall_t call = StoreClient.NewCall();
            UserStatsReceived_t received = new UserStatsReceived_t();
            received.m_steamIDUser = steamIDUser;
            StoreClient.Post(received, call);
            return call;
        }

        public static bool StoreStats()
        {
            if (!StoreClient.IsRunning)
            {
                return false;
            }
            StoreClient.Post(new UserStatsStored_t());
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!StoreClient.IsRunning)
            {
                return false;
            }
            if (bAchievementsToo)
            {
                StoreClient.User.Achieved.Clear();
            }
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!StoreClient.IsRunning)
            {
                return false;
            }
            StoreClient.KnowAchievement(pchName);
            StoreClient.User.Achieved.Add(pchName);
            return true;
        }

        /// <summary>The store shows the progress to the user; it keeps the achievement's name.</summary>
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            if (!StoreClient.IsRunning)
            {
                return false;
            }
            StoreClient.KnowAchievement(pchName);
            return true;
        }

        public static uint GetNumAchievements()
        {
            return (uint)StoreClient.AchievementNames.Count;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            return iAchievement < StoreClient.AchievementNames.Count ? StoreClient.AchievementNames[(int)iAchievement] : string.Empty;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }

        public static bool GetUserAchievement(CSteamID steamIDUser, string pchName, out bool pbAchieved)
        {
            StoreClient.Account account = StoreClient.GetAccount(steamIDUser);
            pbAchieved = account != null && account.Achieved.Contains(pchName);
            return account != null && StoreClient.AchievementNames.Contains(pchName);
        }
    }
}

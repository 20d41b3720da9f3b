// Stand-in for the Steamworks SteamUserStats: the store's stats and achievements. No store client
// runs here: no stats are received, so none can be read, set or stored.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            return false;
        }

        public static uint GetNumAchievements()
        {
            return 0;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            return string.Empty;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }

        public static bool GetUserAchievement(CSteamID steamIDUser, string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
    }
}

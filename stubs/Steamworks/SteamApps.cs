// Stand-in for the Steamworks SteamApps: the game's installed content and language. No store
// client runs here: no DLC is installed and no language is chosen.
namespace Steamworks
{
    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return false;
        }

        public static string GetCurrentGameLanguage()
        {
            return string.Empty;
        }
    }
}

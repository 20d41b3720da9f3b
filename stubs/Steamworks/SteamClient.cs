// Stand-in for the Steamworks SteamClient and its warning hook. The hook is kept; no client runs
// here to call it.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamClient
    {
        private static SteamAPIWarningMessageHook_t s_warningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            s_warningMessageHook = pFunction;
        }
    }
}

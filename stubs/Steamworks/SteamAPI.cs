// Stand-in for the Steamworks store and sign-in client API. No Steam client runs on this machine:
// Init answers false, and the store check answers that the game must be relaunched from the
// store. Only a test's own call to StandInStoreCheck may answer otherwise.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_relaunchRequired = true;

        /// <summary>Stand-in only, for tests: sets what RestartAppIfNecessary answers.</summary>
        public static void StandInStoreCheck(bool relaunchRequired)
        {
            s_relaunchRequired = relaunchRequired;
        }

        /// <summary>True when the game was not started by the store client and must be relaunched from it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            if (s_relaunchRequired)
            {
                Console.WriteLine("Steamworks stand-in: the game was not started by the store client; relaunch it from the store");
            }
            return s_relaunchRequired;
        }

        public static bool Init()
        {
            return false;
        }

        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
        }

        public static bool IsSteamRunning()
        {
            return false;
        }
    }
}

// Stand-in for the Steamworks store and sign-in client API. No Steam client runs on this machine:
// Init answers false, and the store check answers that the game must be relaunched from the
// store. Only a test's own call answers otherwise: StandInStoreCheck for the store check, and
// StandInClient to start the in-process client (StoreClient), which the game then reaches as it
// reaches a running one.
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

        /// <summary>
        /// Stand-in only, for tests: starts the store client, its account logged on or not, or
        /// stops it; either way nothing is kept from before. It passes no store or licence check.
        /// </summary>
        public static void StandInClient(bool running, bool loggedOn)
        {
            StoreClient.Set(running, loggedOn);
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
            return StoreClient.IsRunning;
        }

        public static void Shutdown()
        {
            StoreClient.Disconnect();
        }

        /// <summary>Delivers the reports of earlier calls to the callbacks and call results the game registered.</summary>
        public static void RunCallbacks()
        {
            StoreClient.Dispatch();
        }

        public static bool IsSteamRunning()
        {
            return StoreClient.IsRunning;
        }
    }
}

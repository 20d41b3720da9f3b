/*
 * Keeps base addresses for the main service servers and for a separate Pritarel server set, plus a
 * relative path for each service type. SetServerEnvironmentInternal picks the current main
 * environment and derives the Pritarel environment from it. GetServiceURL and GetPritarelURL then
 * build URLs from that selection. Both clear and refill the same static StringBuilder and return a
 * new string taken from it. GetCDNURL and GetServerAddress do not depend on the current selection.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace OnlineServices
{
    /// <summary>
    /// Stores server base URLs and service call paths and handles changes between Engine & Premium Networks environments and Production/Staging/Sandbox 
    /// </summary>
    public static class ServiceURLs
    {
        #region Members

        /// <summary>
        /// The CDN base is fixed and ignores the selected environment; GetCDNURL only joins it with
        /// "/" and the file name.
        /// </summary>
        private const string m_cdnURL = "https://cdn.services.example/MMCOS";

        /// <summary>
        /// Shared scratch buffer for GetServiceURL and GetPritarelURL; each resets Length to 0
        /// before appending. 256 is only the starting capacity, and the buffer grows for longer
        /// URLs.
        /// </summary>
        private static StringBuilder s_cachedURL = new StringBuilder(256);

        /// <summary>
        /// Written only by SetServerEnvironmentInternal; HaveValidServer and GetServiceURL read it.
        /// </summary>
        private static ServerType s_currentServerEnvironment;
        private static PritarelServerType s_currentPritarelServerEnvironment;

        /// <summary>
        /// Each ServerType needs an entry here, or the indexer throws KeyNotFoundException.
        /// Invalid, CDN and Demo map to empty strings, so a service URL built for them begins with
        /// "/".
        /// </summary>
        private readonly static Dictionary<ServerType, string> s_servers = new Dictionary<ServerType, string>()
        {
            { ServerType.Invalid,   string.Empty },
            { ServerType.CDN,       string.Empty },

            { ServerType.MikesPC,   "http://devpc1.example" },
            { ServerType.Localhost, "http://localhost" },
            { ServerType.SIT,       "https://mmsit.services.example" },

            { ServerType.BiC,       "http://devpc2.example" },
            { ServerType.BiC_IP,    "http://203.0.113.89" },

            { ServerType.DevQA,     "https://mmdvq.services.example/MMCOS" },
            { ServerType.QA,        "https://mmcosqa.services.example/MMCOS" },
            { ServerType.Staging,   "https://mmcossta.services.example/MMCOS" },
            { ServerType.Live,      "https://mmcos.services.example/MMCOS" },
            { ServerType.Demo,      string.Empty },
        };

        private readonly static Dictionary<PritarelServerType, string> s_pritarelServers = new Dictionary<PritarelServerType, string>()
        {
            { PritarelServerType.Invalid,   string.Empty },
            { PritarelServerType.Dev,       "https://qa.pritarel.services.example" }, 
            { PritarelServerType.Live,      "https://prod.pritarel.services.example" },
        };

        private readonly static Dictionary<ServiceType, string> s_services = new Dictionary<ServiceType, string>()
        {
            { ServiceType.Account,          "MMCOS-Account/AccountService.svc/" },
            { ServiceType.Leaderboard,      "MMCOS-Leaderboard/LeaderboardService.svc/" },
            { ServiceType.GameProgression,  "MMCOS-GameProgression/GameProgressionService.svc/" },
            { ServiceType.Matchmaking,      "MMCOS-Matchmaking/MatchmakingService.svc/" },
            { ServiceType.ServerStatus,     "MMCOS-ServerStatus/" },
        };

        #endregion


        #region Public Methods

        /// <summary>
        /// Only Invalid counts as invalid; CDN and Demo pass this check even though their addresses
        /// are empty.
        /// </summary>
        public static bool HaveValidServer()
        {
            return s_currentServerEnvironment != ServerType.Invalid;
        }
        public static bool HaveValidPritarelServer()
        {
            return s_currentPritarelServerEnvironment != PritarelServerType.Invalid;
        }
        /// <summary>
        /// Reads the table directly for any environment, not only the current one.
        /// </summary>
        public static string GetServerAddress(ServerType server)
        {
            return s_servers[server];
        }

        /// <summary>
        /// Must only be called by ServiceCaller
        /// </summary>
        public static void SetServerEnvironmentInternal(ServerType server)
        {
            s_currentServerEnvironment = server;
            // Only Live maps to the live Pritarel server; every other environment, including
            // Invalid, uses Dev.
            s_currentPritarelServerEnvironment = server == ServerType.Live ? PritarelServerType.Live : PritarelServerType.Dev; //Set Pritarel to match server environment
            // An empty address marks Pritarel as unavailable; HaveValidPritarelServer then reports
            // false.
            if (string.IsNullOrEmpty(s_pritarelServers[s_currentPritarelServerEnvironment]))
            {
                s_currentPritarelServerEnvironment = PritarelServerType.Invalid;	//No valid pritarel address
            }
        }

        /// <summary>
        /// The base always comes from the current environment. A ServiceType missing from
        /// s_services throws.
        /// </summary>
        public static string GetServiceURL(ServiceType service, string action)
        {
            s_cachedURL.Length = 0;
            s_cachedURL.Append(s_servers[s_currentServerEnvironment]);
            s_cachedURL.Append("/");
            s_cachedURL.Append(s_services[service]);
            s_cachedURL.Append(action);
            return s_cachedURL.ToString();
        }

        public static string GetCDNURL(string file)
        {
            // Plain concatenation, so the shared buffer is left untouched.
            return m_cdnURL + "/" + file;
        }

        public static string GetPritarelURL()
        {
            s_cachedURL.Length = 0;
            // With Pritarel set to Invalid the base is empty, so the result is only the relative
            // path.
            s_cachedURL.Append(s_pritarelServers[s_currentPritarelServerEnvironment]);
            // The same fixed path is appended for both Pritarel environments.
            s_cachedURL.Append("/MicroMachines/STEAM/1.0/");
            return s_cachedURL.ToString();
        }

        #endregion
    }
}

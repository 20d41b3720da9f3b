/*
 * Game module that tracks whether the machine counts as online and holds the latest matchmaking
 * result, answering host, lobby and player-count questions from it. Initialise stores the instance
 * for the static Instance accessor, so Instance returns null before then. Update watches for the
 * change from online to offline and, on that first drop, stops any running game search and
 * advertising. The queries use the stored matchmaking result or, when matchmaking is off, the
 * provider's list of available games.
 */
using Engine;
using OnlineServices.Contracts;
using System.Collections.Generic;
using UnityEngine.Networking;


namespace Multiplayer
{
    public class NetworkStateController : GameModule
    {
        static NetworkStateController s_instance;

        private enum GroupState
        {
            NoGroup,
            JoiningGroup,
            CreatingGroup,
            JoinedGroup,
            DisconnectedFromGroup
        }

        /// <summary>
        /// Drops to false the first time IsOnline reports offline; nothing in this class sets it
        /// back, so the stop in Update happens once.
        /// </summary>
        bool m_online = true;
        bool m_useMatchMaking = true;

        MatchmakingResult m_lastMatchMakingResult;
        
        public bool UseMatchMaking
        {
            get { return m_useMatchMaking; }
        }

        public MatchmakingResult MatchMakingResult
        {
            get { return m_lastMatchMakingResult; }
        }

        public static NetworkStateController Instance()
        {
            return s_instance;
        }

        public override void Initialise()
        {
            base.Initialise();
            s_instance = this;
        }

        public override void Update()
        {
            base.Update();

            if (m_online && !IsOnline())
            {
                m_online = false;

                if (IsMatchMakingRunning())
                {
                    MMNetworkManager.MatchmakingProvider.StopGameSearch();
                    MMNetworkManager.MatchmakingProvider.StopAdvertisingGame();
                }
            }
        }

        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
        }

        public override void OnGameManagerDestroy()
        {
            base.OnGameManagerDestroy();
        }

        private bool NetworkCableConnected()
        {
            return true;
        }

        private bool WiFiConnected()
        {
            return true;
        }

        /// <summary>
        /// Reports offline only when both Wi-Fi and cable report disconnected; since both checks
        /// return true here, this returns true.
        /// </summary>
        public bool IsOnline()
        {
            if (!WiFiConnected() && !NetworkCableConnected())
            {
                return false;
            }
            return true;
        }

        public void SetMatchMakingResult(MatchmakingResult details)
        {
            m_lastMatchMakingResult = details;
        }

        /// <summary>
        /// With matchmaking on, a result counts as received once one is stored; otherwise it means
        /// the provider lists at least one game.
        /// </summary>
        public bool IsMatchMakingResultReceived()
        {
            if (m_useMatchMaking)
            {
                if (m_lastMatchMakingResult != null)
                {
                    return true;
                }
            }
            else
            {
                List<IAvailableGame> availableGames = MMNetworkManager.MatchmakingProvider.GetAvailableGames();

                return (availableGames.Count > 0);
            }
            return false;
        }

        public bool IsGameAvailable(bool allowSinglePlayer = false)
        {
            if (m_useMatchMaking)
            {
                if (m_lastMatchMakingResult != null)
                {
                    // A stored result needs more than one group unless single-player is allowed;
                    // for example, a single group with allowSinglePlayer false gives false.
                    if (m_lastMatchMakingResult.Groups.Count > 1 || allowSinglePlayer)
                    {
                        return true;
                    }
                }
            }
            else
            {
                List<IAvailableGame> availableGames = MMNetworkManager.MatchmakingProvider.GetAvailableGames();

                return (availableGames.Count > 0);
            }
            return false;
        }

        /// <summary>
        /// Needs a stored result, then asks the game group whether the local membership status is
        /// Leader.
        /// </summary>
        public bool AmITheHost()
        {
            if (m_lastMatchMakingResult == null)
            {
                return false;
            }

            Multiplayer.GroupState groupState = Steam.SteamModule.Instance().GameGroupInterface.GetMembershipStatus();

            if (groupState == Multiplayer.GroupState.Leader)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the lobby ID of the first host group whose GameLobbyId parses as a 64-bit
        /// number, or 0 when there is no result or none parses; a failed TryParse sets goodSteamID
        /// back to 0, so it never holds a value from a failed parse.
        /// </summary>
        public ulong FindGameLobbyToJoin()
        {
            if(m_lastMatchMakingResult == null)
            {
                return 0;
            }

            ulong goodSteamID = 0;

            for (int groupCounter = 0; groupCounter < m_lastMatchMakingResult.Groups.Count; groupCounter++)
            {
                if (m_lastMatchMakingResult.Groups[groupCounter].IsHost)
                {
                    if (ulong.TryParse(m_lastMatchMakingResult.Groups[groupCounter].GameLobbyId, out goodSteamID))
                    {
                        break;
                    }
                }
            }

            return goodSteamID;
        }

        /// <summary>
        /// Sums GroupSize over every group, so groups of 2 and 3 give 5; expects a stored result.
        /// </summary>
        public int GetNumPlayersInMatchMakingResult()
        {
            int playerCount = 0;

            for (int groupCounter = 0; groupCounter < m_lastMatchMakingResult.Groups.Count; groupCounter++)
            {
                playerCount += m_lastMatchMakingResult.Groups[groupCounter].GroupSize;
            }

            return playerCount;
        }

        public void CancelMatchMaking()
        {
            if (IsMatchMakingRunning())
            {
                MMNetworkManager.MatchmakingProvider.StopGameSearch();
                MMNetworkManager.MatchmakingProvider.StopAdvertisingGame();
            }
        }
        
        /// <summary>
        /// Reports false while offline without asking the provider.
        /// </summary>
        public bool IsMatchMakingRunning()
        {
            if(!IsOnline())
            {
                return false;
            }
            return MMNetworkManager.MatchmakingProvider.IsRunning();
        }
    }
}

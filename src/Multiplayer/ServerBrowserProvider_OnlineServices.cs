/*
 * Server-browser provider backed by the OnlineServices matchmaking calls and driven by outside
 * calls to Update. StartAdvertisingGame and StartGameSearch each pick one mode and preload the
 * timer, so the first request goes out on the next Update that adds any positive time. After that,
 * requests repeat every five seconds with at most one outstanding. Search results are merged into
 * a list of available games keyed by host ID, and games missing from the latest reply are dropped.
 */
using System.Collections.Generic;

namespace Multiplayer
{
    public class ServerBrowserProvider_OnlineServices : IServerBrowserProvider
    {
        /// <summary>
        /// Seconds between requests; the timer must exceed this value, not just reach it.
        /// </summary>
        const float c_tickTimerMax = 5.0f;

        bool m_isRunning;

        bool m_shouldTryToRegisterGame;
        bool m_shouldPollForGames;

        /// <summary>
        /// Set when a request is issued and cleared by its completion callback; while it is set,
        /// the timer does not advance.
        /// </summary>
        bool m_requestInFlight;

        float m_currentTickTimer;
        /// <summary>
        /// Counts successful searches; each listed game records the tick it was last seen in, which
        /// is how stale entries are found.
        /// </summary>
        int m_currentTick;

        string m_currentDescription = string.Empty;
        string m_currentGameType = string.Empty;
        string m_currentHost = string.Empty;

        class AvailableGameOnlineServices : IAvailableGame
        {
            public int m_lastProcessedTick;
            public string m_host = string.Empty;
            public string m_description = string.Empty;
            
            public string Host
            {
                get { return m_host; }
            }

            public string Description
            {
                get { return m_description; }
            }

            public override string ToString()
            {
                return m_host + " " + m_description;
            }
        }

        List<IAvailableGame> m_availableGames = new List<IAvailableGame>();

        public List<IAvailableGame> GetAvailableGames()
        {
            return m_availableGames;
        }

        public bool IsRunning()
        {
            return m_isRunning;
        }

        public bool StartAdvertisingGame(string host, string description, string gameType)
        {
            m_currentHost = host;
            m_currentDescription = description;
            m_currentGameType = gameType;

            m_shouldPollForGames = false;
            m_shouldTryToRegisterGame = true;
            m_isRunning = true;

            m_currentTickTimer = c_tickTimerMax;

            return true;
        }

        public bool StartGameSearch(string gameType)
        {
            m_currentGameType = gameType;

            m_shouldPollForGames = true;
            m_shouldTryToRegisterGame = false;
            m_isRunning = true;
            m_currentTickTimer = c_tickTimerMax;

            return true;
        }

        /// <summary>
        /// Both stop calls only clear the running flag, leaving the mode flags and the game list as
        /// they are, and a request already in flight still completes.
        /// </summary>
        public void StopAdvertisingGame()
        {
            m_isRunning = false;
        }

        public void StopGameSearch()
        {
            m_isRunning = false;
        }


        public void Update(float time)
        {
            if (m_isRunning && !m_requestInFlight)
            {
                m_currentTickTimer += time;

                if (m_currentTickTimer > c_tickTimerMax)
                {
                    m_currentTickTimer = 0.0f;

                    if (m_shouldTryToRegisterGame)
                    {
                        OnlineServices.Matchmaking.RegisterGame(OnlineServices.Account.SessionToken, m_currentHost, m_currentGameType, m_currentDescription, OnRegisterGameComplete);
                        m_requestInFlight = true;
                    }
                    else
                    if (m_shouldPollForGames)
                    {                        
                        OnlineServices.Matchmaking.GetGames(OnlineServices.Account.SessionToken, m_currentGameType, OnGetGamesComplete);
                        m_requestInFlight = true;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the description sent with the next registration; nothing is sent by this call
        /// itself.
        /// </summary>
        public void UpdateBroadcastData(string gameInfo)
        {
            m_currentDescription = gameInfo;
        }

        void OnRegisterGameComplete(bool success, string error)
        {
            m_requestInFlight = false;
        }

        /// <summary>
        /// Clears the in-flight flag even on failure so polling resumes; a failed or empty reply
        /// leaves the list untouched.
        /// </summary>
        void OnGetGamesComplete(bool success, string error, OnlineServices.Contracts.GetGamesResult details)
        {
            m_requestInFlight = false;

            if (success && details != null)
            {
                m_currentTick += 1;

                int numGames = details.Games.Count;
                for (int gameCounter = 0; gameCounter < numGames; gameCounter++)
                {
                    OnlineServices.Contracts.AvailableGame game = details.Games[gameCounter];
                    // The game's GroupId becomes Host and is the key used to match existing
                    // entries.
                    string steamId = game.GroupId;

                    bool alreadyExistsInAvailableGamesList = false;

                    int numGamesInList = m_availableGames.Count;
                    for (int listCounter = 0; listCounter < numGamesInList; listCounter++)
                    {
                        if (m_availableGames[listCounter].Host == steamId)
                        {
                            AvailableGameOnlineServices listGame = m_availableGames[listCounter] as AvailableGameOnlineServices;
                            listGame.m_description = game.Description;
                            listGame.m_lastProcessedTick = m_currentTick;
                            alreadyExistsInAvailableGamesList = true;
                            break;
                        }
                    }

                    if (!alreadyExistsInAvailableGamesList)
                    {
                        m_availableGames.Add(new AvailableGameOnlineServices { m_host = steamId, m_description = game.Description, m_lastProcessedTick = m_currentTick });
                    }
                }

                // Removes entries not refreshed in this pass; for example, with a list of A, B and
                // C and a reply holding A and C, only A and C get the new tick, so B is removed
                // and the list becomes A, C. The index advances only when nothing is removed,
                // because RemoveAt shifts later entries down.
                int numGamesInAvailableGameList = m_availableGames.Count;

                int gameListCounter = 0;

                while (gameListCounter < numGamesInAvailableGameList)
                {
                    AvailableGameOnlineServices listGame = m_availableGames[gameListCounter] as AvailableGameOnlineServices;

                    if (listGame.m_lastProcessedTick != m_currentTick)
                    {
                        m_availableGames.RemoveAt(gameListCounter);
                        numGamesInAvailableGameList--;
                    }
                    else
                    {
                        gameListCounter++;
                    }
                }
            }
        }
    }
}

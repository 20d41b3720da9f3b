/*
 * Arena lobby settings page built on MP_AbstractGameSettings. It adds a teams indicator that is
 * initialised on Open, updated on every update, and shut down on Close before the base close runs.
 * Each update reads the host flag from LevelLoadingContext. For a non-host, the level, lap, time
 * and frag toggles are forced to the session's current values and locked. A player who has just
 * become host gets those toggles unlocked once. The page reports the arena level type, with teams
 * and AI enabled.
 */
using Engine;
using Engine.UI;
using Gameplay;
using Gameplay.Progression;
using Player;
using UnityEngine;
using UnityEngine.UI;


namespace UI
{
    public class MP_LobbyArena : MP_AbstractGameSettings
    {
        [ShowInUiEditor]
        public TeamsIndicator m_teamsIndicator;

        /// <summary>
        /// Holds the host flag from the previous update. Comparing it with the fresh value detects
        /// the update on which this player becomes host. It starts false, so a host unlocks the
        /// toggles on its first update.
        /// </summary>
        protected bool m_isHost = false;

        public static readonly int c_pageId = HashUtils.HashString("MP_LobbyArena");
        public override int GetPageId() { return c_pageId; }

        //-----------------------------------------------------------------------------

        protected override void    Awake()
        {
            base.Awake();
        }


        //-----------------------------------------------------------------------------

        public override void        Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            if (m_teamsIndicator != null)
            {
                m_teamsIndicator.Initialise();
            }
        }

        public override void        Close(UiPage causativePage, bool force = false)
        {
            if (m_teamsIndicator != null)
            {
                m_teamsIndicator.Shutdown();
            }

            base.Close(causativePage, force);
        }


        public override void        GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            m_teamsIndicator.GameUpdate();

            //-----------------------------

            bool wasHost = m_isHost;
            // The previous value is captured just above, before this overwrite, so the host
            // transition can be detected.
            m_isHost = LevelLoadingContext.IsHost;

            //-----------------------------

            if (m_isHost == false)
            {
                LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

                if (m_levelToggle != null)
                {
                    // Maps the session's level name to a toggle index by matching each entry's
                    // string value. If nothing matches, the index falls back to 0. The index and
                    // the interactable flag are written only when they change.
                    int currentIndex = 0;
                    for (int i = 0; i < m_levelNames.Count; ++i)
                    {
                        if (((UiToggleDataString)m_levelNames[i]).m_value == loadingContext.LevelName)
                        {
                            currentIndex = i;
                            break;
                        }
                    }

                    if (m_levelToggle.CurrentIndex != currentIndex)
                    {
                        m_levelToggle.CurrentIndex = currentIndex;
                    }
                    if (m_levelToggle.interactable == true)
                    {
                        m_levelToggle.interactable = false;
                    }
                }

                if (m_lapCountToggle != null)
                {
                    // The lap limit is written directly as the toggle index, while the time and
                    // frag toggles search their value lists.
                    m_lapCountToggle.CurrentIndex = loadingContext.LapLimit;
                    m_lapCountToggle.interactable = false;
                }

                if (m_timeLimitToggle != null)
                {
                    int currentIndex = 0;

                    // Finds the index of the session's time limit. An unmatched value falls back
                    // to index 0.
                    int numTimeLimits = m_timeLimitValues.Count;
                    for (int i = 0; i < numTimeLimits; ++i)
                    {
                        if (m_timeLimitValues[i] == loadingContext.TimeLimit)
                        {
                            currentIndex = i;
                            break;
                        }
                    }

                    m_timeLimitToggle.CurrentIndex = currentIndex;
                    m_timeLimitToggle.interactable = false;
                }

                if (m_fragLimitToggle != null)
                {
                    int currentIndex = 0;

                    // Same search as the time limit, against the session's points limit. An
                    // unmatched value selects index 0.
                    int numLimits = m_fragLimitValues.Count;
                    for (int i = 0; i < numLimits; ++i)
                    {
                        if (m_fragLimitValues[i] == loadingContext.PointsLimit)
                        {
                            currentIndex = i;
                            break;
                        }
                    }

                    m_fragLimitToggle.CurrentIndex = currentIndex;
                    m_fragLimitToggle.interactable = false;
                }
            }
            else
            {
                // Unlocking happens only on the update where host status switches on. While this
                // player stays host, the toggles are left as the host sets them.
                if (wasHost == false)
                {
                    if (m_levelToggle != null)
                    {
                        m_levelToggle.interactable = true;
                    }

                    if (m_lapCountToggle != null)
                    {
                        m_lapCountToggle.interactable = true;
                    }

                    if (m_timeLimitToggle != null)
                    {
                        m_timeLimitToggle.interactable = true;
                    }

                    if (m_fragLimitToggle != null)
                    {
                        m_fragLimitToggle.interactable = true;
                    }
                }
            }

            //-----------------------------

            UpdateNetworkMessage();
            CheckForDisconnect();
        }

        //-----------------------------------------------------------------------------

        protected override ELevelType   GetActiveLevelType()    {   return ELevelType.Arena;    }

        /// <summary>
        /// Always true, so this arena lobby is always played with teams.
        /// </summary>
        protected override bool         GetTeamsEnabled()       {   return true;                }
        public override bool HasAi() { return true; }
    }
}

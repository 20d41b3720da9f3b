/*
 * Drives the race-track lobby page for multiplayer settings. Opening it forces the shared
 * LevelLoadingContext game mode to Race and starts the teams indicator, and closing it shuts the
 * indicator down before the base close. Each GameUpdate copies the context's level, lap, time and
 * frag settings into their toggles and locks them while the local player is not the host. It
 * unlocks them once, on the frame the player becomes host. Small overrides then fix the level type
 * to Track, disable teams, enable AI and return a zero time limit to the base settings logic.
 */
using UnityEngine;
using Engine;
using Gameplay;
using Engine.UI;

namespace UI
{
    public class MP_LobbyTrack : MP_AbstractGameSettings
	{
        //--------------------------------------------------------------------------------
        // Inspector
        [ShowInUiEditor] public TeamsIndicator m_teamsIndicator;
        //--------------------------------------------------------------------------------
        // Members
        protected bool m_isHost;
        //--------------------------------------------------------------------------------
        // Construction
        public MP_LobbyTrack()
		{
		}
        //--------------------------------------------------------------------------------
        // Properties
        public static readonly int c_pageId = HashUtils.HashString("MP_LobbyTrack");
		//--------------------------------------------------------------------------------
		// IUiPageArg
		public override int GetPageId()
		{
			return c_pageId;
		}
        //--------------------------------------------------------------------------------
        // MenuPage
        protected override void Awake()
        {
            base.Awake();
        }
        //--------------------------------------------------------------------------------
        // UiPageBase
        public override void Open(UiPage originatorPage)
        {
            // The base open runs first, and the game mode is written to the context afterwards, so
            // any later read of LevelLoadingContext during this page sees Race.
            base.Open(originatorPage);
            // Set game mode in global context
            LevelLoadingContext.Instance().GameMode = EGameMode.Race;
            // Setup Teams
            if (null != m_teamsIndicator) { m_teamsIndicator.Initialise(); }
        }
        //--------------------------------------------------------------------------------
        public override void Close(UiPage causativePage, bool force = false)
        {
            // The indicator is shut down before the base close, the reverse of the order used in
            // Open.
            if (null != m_teamsIndicator) { m_teamsIndicator.Shutdown(); }
            base.Close(causativePage, force);
        }
        //--------------------------------------------------------------------------------
        // IUpdateable
        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            m_teamsIndicator.GameUpdate();
            // m_isHost still holds last frame's host flag at this point, so comparing it with the
            // fresh value lets the host branch react only on the guest-to-host transition.
            bool wasHost = m_isHost;
            m_isHost = LevelLoadingContext.IsHost;
            // For a guest, every frame each present toggle is set to show the value held in the
            // context and made non-interactable; the game mode toggle is not touched in this
            // branch.
            if (!m_isHost)
            {
                // Get context
                LevelLoadingContext context = LevelLoadingContext.Instance();
                if (null != m_levelToggle)
                {
                    // Finds the level entry whose string value equals the context's level name; if
                    // none matches, index stays 0 and the first level is shown.
                    int index = 0;
                    for (int i = 0; i < m_levelNames.Count; ++i) { if (((UiToggleDataString)(m_levelNames[i])).m_value == context.LevelName) { index = i; break; } }
                    m_levelToggle.CurrentIndex = index;
                    m_levelToggle.interactable = false;
                }
                if (null != m_lapCountToggle)
                {
                    // The lap limit is used directly as the toggle index, so a LapLimit of 3
                    // selects the fourth entry.
                    m_lapCountToggle.CurrentIndex = (int)(context.LapLimit);
                    m_lapCountToggle.interactable = false;
                }
                if (null != m_timeLimitToggle)
                {
                    // Same search as for levels, over the time limit values; an unmatched
                    // TimeLimit falls back to index 0.
                    int index = 0;
                    int entryCount = m_timeLimitValues.Count;
                    for (int i = 0; i < entryCount;++i)
                    {
                        if (m_timeLimitValues[i] == context.TimeLimit) { index = i; break; }
                    }
                    m_timeLimitToggle.CurrentIndex = index;
                    m_timeLimitToggle.interactable = false;
                }
                if (null != m_fragLimitToggle)
                {
                    // Same search over the frag limit values against the context's PointsLimit,
                    // again falling back to index 0.
                    int index = 0;
                    int entryCount = m_fragLimitValues.Count;
                    for (int i = 0; i < entryCount; ++i)
                    {
                        if (m_fragLimitValues[i] == context.PointsLimit) { index = i; break; }
                    }
                    m_fragLimitToggle.CurrentIndex = index;
                    m_fragLimitToggle.interactable = false;
                }
            }
            else
            {
                // Only the transition from guest to host unlocks the toggles.
                if (!wasHost)
                {
                    if (null != m_levelToggle) { m_levelToggle.interactable = true; }
                    if (null != m_gameModeToggle) { m_gameModeToggle.interactable = true; }
                    if (null != m_lapCountToggle) { m_lapCountToggle.interactable = true; }
                    if (null != m_timeLimitToggle) { m_timeLimitToggle.interactable = true; }
                    if (null != m_fragLimitToggle) { m_fragLimitToggle.interactable = true; }
                }
            }
            // Runs every frame for host and guest alike, after the toggles have been updated.
            UpdateNetworkMessage();
            CheckForDisconnect();
        }
        //--------------------------------------------------------------------------------
        // protected
        protected override ELevelType GetActiveLevelType()
        {
            // Track levels only, for this lobby.
            return ELevelType.Track;
        }
        //--------------------------------------------------------------------------------
        protected override bool GetTeamsEnabled()
        {
            // Teams are always off on this page.
            return false;
        }
        //--------------------------------------------------------------------------------
        public override bool HasAi()
        {
            return true;
        }
        //--------------------------------------------------------------------------------
        protected override int GetTimeLimit()
        {
            // The time limit used for this lobby is always zero.
            return 0;
        }
    }
}

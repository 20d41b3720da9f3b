/*
 * Shows a respawn countdown in whole seconds. The value is written through CountdownTimer by the
 * kill screen every frame. GameUpdate rebuilds the label only when the whole-second part changes,
 * and it runs the game mode's timer-stopped actions while the value is below zero and the timer is
 * active. Visibility follows the same pause rules as the kill screen and is applied only when it
 * changes. In online lobbies the remaining time also drives an audio parameter.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;
using Engine.Audio;
using GameDesign;
using Gameplay;

namespace UI
{
    public class OP_RespawnTimer : OverlayPage
    {
        // Public hash
        public static readonly int c_pageId = HashUtils.HashString("OP_RespawnTimer");

        [ShowInUiEditor]
        public UiText m_countdowntimerText;
        [ShowInUiEditor]
        public RectTransform m_pageTransform;

        private float m_countdownTimer;
        private GameModeProperties m_gameModeProperties;
        private SoundParameter m_timeRemainingParameter;
        private bool m_respawnTimerActive;
        /// <summary>
        /// Last visibility applied by CheckForPause; the scale is written only when the newly
        /// computed state differs from it.
        /// </summary>
        private bool m_wasActive = true;

        /// <summary>
        /// Starts at -1, so the first update builds the label for any timer value above -1.
        /// </summary>
        private int m_cachedCountdownValue = -1;
        /// <summary>
        /// Cleared and refilled each time the label changes.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder(64);

        public bool RespawnTimerActive
        {
            get { return m_respawnTimerActive; }
            set { m_respawnTimerActive = value; }
        }

        public float CountdownTimer
        {
            get { return m_countdownTimer; }
            set { m_countdownTimer = value; }
        }

        public override int GetPageId() { return c_pageId; }

        public override void Open( UiPage originatorPage )
        {
            base.Open( originatorPage );

            // Start hidden with m_wasActive false, so CheckForPause reveals the page only if the
            // game is currently in a visible state.
            m_wasActive = false;
            if ( m_pageTransform != null )
            {
                Vector3 scale = Vector3.zero;
                m_pageTransform.localScale = scale;
            }
            CheckForPause();

            m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();

            ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
            if ( lobbyType != ELobbyType.Tutorial && lobbyType != ELobbyType.Local )
            {
                UiAudioEventCache audioTable = GameAssetSystem.GetAsset<UiAudioEventCache>();
                // The audio parameter is looked up only in online lobbies with a non-empty
                // parameter name; elsewhere it stays null and CheckForPause skips it.
                if( audioTable != null && m_gameModeProperties != null && m_gameModeProperties.TimeRemainingParameter.Length > 0 )
                {
                    m_timeRemainingParameter = audioTable.GetSoundParameter( m_gameModeProperties.TimeRemainingParameter );
                    if( m_timeRemainingParameter != null )
                    {
                        m_timeRemainingParameter.Set( m_countdownTimer );
                    }
                }

                if( m_gameModeProperties != null && m_gameModeProperties.TimerStartedActions != null )
                {
                    GDContext context = new GDContext();
                    m_gameModeProperties.TimerStartedActions.Execute( ref context );
                }
            }
            else
            {
                m_timeRemainingParameter = null;
            }
        }

        public override void Close( UiPage causativePage, bool force = false )
        {
            base.Close( causativePage, force );

            // Timer-stopped actions run on close in any lobby type, unlike the online-only started
            // actions in Open.
            if( m_gameModeProperties != null && m_gameModeProperties.TimerStoppedActions != null )
            {
                GDContext context = new GDContext();
                m_gameModeProperties.TimerStoppedActions.Execute( ref context );
            }
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // The cast truncates toward zero and the label shows one more: 2.7 shows 3, 0.4 shows
            // 1, and -0.5 also truncates to 0 and shows 1.
            int countdownValue = (int)m_countdownTimer;
            if( m_cachedCountdownValue != countdownValue )
            {
                m_cachedCountdownValue = countdownValue;
                int valueShifted = m_cachedCountdownValue + 1;

                m_stringBuilder.Length = 0;
                m_stringBuilder.Append( valueShifted );
                m_stringBuilder.Append( Localisation.GetTranslation( "lng_second_short" ) );
                m_countdowntimerText.SetTranslation( m_stringBuilder.ToString(), true );
            }

            // This runs on every update while the value stays negative and the flag is set.
            if(m_countdownTimer < 0 && m_respawnTimerActive)
            {
                ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
                if( lobbyType != ELobbyType.Tutorial && lobbyType != ELobbyType.Local && m_gameModeProperties != null && m_gameModeProperties.TimerStoppedActions != null )
                {
                    GDContext context = new GDContext();
                    m_gameModeProperties.TimerStoppedActions.Execute( ref context );
                }
            }

            CheckForPause();
        }

        public void ResetScreen()
        {
            // Called when recovery ends, so the next opening starts from zero until a new value is
            // copied in.
            m_countdownTimer = 0;
        }

        private void CheckForPause()
        {
            // The page is visible only while the game menu page is current, the level is Playing,
            // and car select is closed.
            bool active = MenuSystem.Instance().GetCurrentPageId() == MP_Game.c_pageId && LevelFlow.Instance().CurrentState == ELevelFlowState.Playing && !OverlaySystem.Instance().IsPageOpen( OP_CarSelect.c_pageId );
            if( active != m_wasActive )
            {
                m_wasActive = active;
                if( m_pageTransform != null )
                {
                    Vector3 scale = active ? Vector3.one : Vector3.zero;
                    m_pageTransform.localScale = scale;
                }
            }

            // The audio parameter follows the countdown on every call while the page is visible.
            if( active && m_timeRemainingParameter != null )
            {
                m_timeRemainingParameter.Set( m_countdownTimer );
            }
        }
    }
}

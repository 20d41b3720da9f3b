/*
 * Abstract base for the game mode indicators: each frame it decides from the level flow state and
 * the intro sequence whether the indicator should show, eases a progress-bar animation between
 * hidden and shown, and switches the feeds, emotes menu and VoIP, target-score and time widgets on
 * or off by game mode, player options and the respawn overlay. Initilise fetches the overlay page
 * and sets starting visibility, OnPageOpened caches the game mode and intro entry, and
 * CustomUpdate refreshes the overlay flag before the enabled checks that read it. GD events are
 * handed to every assigned feed.
 */
using Gameplay;
using GameDesign;
using Player;
using UnityEngine;
using UnityEngine.Networking;
using Engine;
using Engine.UI;

namespace UI
{
    public abstract class GameModeIndicator : UiControl
    {
        /// <summary>
        /// Off and On hold the progress bar at 0 and 1; the two transition states ramp it over the
        /// animation's Duration.
        /// </summary>
        protected enum EAnimState
        {
            Off,
            TransitionOn,
            On,
            TransitionOff
        }

        [SerializeField]
        protected UiCanvas m_canvas;

        [System.Serializable]
        protected class AnimProperties
        {
            [SerializeField]
            protected Animator m_animator;
            [SerializeField]
            protected float m_duration = 0.5f;

            private float m_timer;
            private EAnimState m_state = EAnimState.Off;

            public Animator Anim
            {
                get { return m_animator; }
            }

            public float Duration
            {
                get { return m_duration; }
            }

            public float Timer
            {
                get { return m_timer; }
                set { m_timer = value; }
            }

            public EAnimState State
            {
                get { return m_state; }
                set { m_state = value; }
            }
        }
        [SerializeField]
        protected AnimProperties m_animProperties;

        /// <summary>
        /// With a canvas assigned, hiding moves the canvas object to the hidden-objects layer
        /// instead of deactivating it, and the layer is only written when it differs; the base
        /// activation runs only when there is no canvas.
        /// </summary>
        public override void _SetActive(bool active)
        {
            if (m_canvas != null)
            {
                int layer = active ? GDConstants.OsdLayer : GDConstants.HiddenObjectsLayer;
                if (m_canvas.gameObject.layer != layer)
                {
                    m_canvas.gameObject.layer = layer;
                }
            }
            else
            {
                base._SetActive(active);
            }
        }

        [SerializeField]
        protected NotificationSystem m_killFeed;
        [SerializeField]
        protected NotificationSystem m_gameModeFeed;
        [SerializeField]
        protected NotificationSystem m_emotesFeed;
        [SerializeField]
        protected NotificationSystem m_actionsFeed;

        [SerializeField]
        protected UiEmotesMenu m_emotesMenu;

        [SerializeField]
        protected VoipIndicator m_voipIndicator;
        [SerializeField]
        protected TargetScoreIndicator m_targetScoreIndicator;

        [SerializeField]
        protected TimeIndicator m_timeIndicator;

        /// <summary>
        /// Stays Debug until OnPageOpened stores the loading context's mode; it is only read to
        /// spot the tutorial race during Init.
        /// </summary>
        private EGameMode m_cachedGameMode = EGameMode.Debug;

        /// <summary>
        /// Progress-bar behaviour taken from the animator on the first update that finds one.
        /// </summary>
        private GDAnimationBehaviourProgressBar m_animation;

        private IntroSequencePropertiesEntry m_introSequenceEntry;

        private UiPage m_respawnOverlay;
        /// <summary>
        /// Recomputed at the start of every CustomUpdate; true while the respawn page is in any
        /// state but off, transitions included.
        /// </summary>
        protected bool m_respawnOverlayOpen;

        protected GameModeIndicator()
            : base()
        { }

        /// <summary>
        /// Sets each assigned feed and widget to its starting visibility. The overlay flag is false
        /// at this point, so the overlay checks in the enabled methods pass; the emotes menu is
        /// switched on here without the mode check, which is only applied from the first
        /// CustomUpdate.
        /// </summary>
        public virtual void Initilise()
        {
            m_respawnOverlay = OverlaySystem.Instance().GetPageById(OP_Respawn.c_pageId);
            m_respawnOverlayOpen = false;

            if (m_killFeed != null)
            {
                bool doEnable = this.KillFeedEnabled();
                m_killFeed._SetActive(doEnable);
            }

            if (m_gameModeFeed != null)
            {
                bool doEnable = this.GameModeFeedEnabled();
                m_gameModeFeed._SetActive(doEnable);
            }

            if ( m_emotesFeed != null )
            {
                bool doEnable = this.EmotesFeedEnabled();
                m_emotesFeed._SetActive( doEnable );
            }

            if ( m_actionsFeed != null )
            {
                bool doEnable = this.PlayerActionFeedEnabled();
                m_actionsFeed._SetActive( doEnable );
            }

            if ( m_emotesMenu != null )
            {
                m_emotesMenu._SetActive( true );
            }

            if( m_voipIndicator != null )
            {
                bool doEnable = this.VoipIndicatorEnabled();
				m_voipIndicator._SetActive(doEnable);
				// Initialised even when it starts disabled.
				m_voipIndicator.Initilise();
            }

			if( m_targetScoreIndicator != null )
			{
				m_targetScoreIndicator._SetActive(true);
				m_targetScoreIndicator.Initialise();
			}

			if( m_timeIndicator != null)
			{
				m_timeIndicator._SetActive(true);
				m_timeIndicator.Initialise();
			}
        }
        
        /// <summary>
        /// Dropping the overlay reference makes later updates treat the overlay as closed until
        /// Initilise fetches it again.
        /// </summary>
        public virtual void Shutdown()
        {
            if (m_voipIndicator != null)
            {
                m_voipIndicator.Shutdown();
            }


            m_respawnOverlay = null;
            m_respawnOverlayOpen = false;
        }

        public virtual void OnPageOpened()
        {
            m_cachedGameMode = LevelLoadingContext.Instance().GameMode;

            IntroSequenceProperties introSequenceProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
            // With a null entry the Intro check in CustomUpdate is skipped and the indicator shows
            // for the whole of Intro.
            m_introSequenceEntry = introSequenceProperties.GetCurrentIntroSequence();
        }

        public virtual void OnPageClosed()
        {
        }
        
        /// <summary>
        /// Only the state is reset; the next update writes progress 0 and zeroes the timer when it
        /// starts TransitionOn.
        /// </summary>
        public virtual void Restart()
        {
            if (m_animProperties != null)
            {
                m_animProperties.State = EAnimState.Off;
            }
        }

        /// <summary>
        /// Only emotes components are handled here; anything else is ignored unless a derived class
        /// routes it.
        /// </summary>
        public virtual void RegisterGDOsdComponent(GDOsdComponent component)
        {
            GDOsdEmotesComponent emotesComponent = component as GDOsdEmotesComponent;

            if (emotesComponent != null
                && m_emotesMenu != null)
            {
                m_emotesMenu.RegisterOsdEmotesComponent( emotesComponent );
            }
        }

        public virtual void UnregisterGDOsdComponent(GDOsdComponent component)
        {
            GDOsdEmotesComponent emotesComponent = component as GDOsdEmotesComponent;

            if (emotesComponent != null
                && m_emotesMenu != null )
            {
                m_emotesMenu.UnregisterEmotesComponent( emotesComponent );
            }
        }

        /// <summary>
        /// Each assigned feed gets the event whether or not it is currently enabled.
        /// </summary>
        public virtual void OnGDEvent(ref GDEventData eventData)
        {
            if (m_killFeed != null)
            {
                m_killFeed.OnGDEvent(ref eventData);
            }

            if (m_gameModeFeed != null)
            {
                m_gameModeFeed.OnGDEvent(ref eventData);
            }

            if (m_emotesFeed != null)
            {
                m_emotesFeed.OnGDEvent(ref eventData);
            }

            if ( m_actionsFeed != null )
            {
                m_actionsFeed.OnGDEvent( ref eventData );
            }
        }

        public virtual void OnActionNotifyUi(ref GDContext context, GDActionNotifyUi.ENotificationType notificationType)
        {
        }

        public virtual void CustomUpdate(UiTimeDelta timeDelta)
        {
            // Reset before the lookup so a missing overlay page counts as closed; this must come
            // before the enabled checks below, which read it.
            m_respawnOverlayOpen = false;

            if (m_respawnOverlay != null)
            {
                m_respawnOverlayOpen = m_respawnOverlay.State != UiPage.EState.eState_Off;
            }

            bool doOpen = true;

            LevelFlow levelFlow = LevelFlow.Instance();
            // Without a level flow the state is treated as Init, which keeps the indicator hidden.
            ELevelFlowState state = (levelFlow != null) ? levelFlow.CurrentState : ELevelFlowState.Init;
            // While a tutorial race sits in Init the intro entry is fetched again every frame, so
            // Intro uses the entry current when it starts rather than the one cached when the page
            // opened.
            if ( state == ELevelFlowState.Init && m_cachedGameMode == EGameMode.TutorialRace )
            {
                IntroSequenceProperties introSequenceProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
                m_introSequenceEntry = introSequenceProperties.GetCurrentIntroSequence();
            }

            // Shown only from Intro up to but not including Outro; relies on the level
            // flow state enum order. With no level flow the state defaults to Init and the
            // indicator stays shut.
            if (state < ELevelFlowState.Intro || state >= ELevelFlowState.Outro)
            {
                doOpen = false;
            }
            else if (state == ELevelFlowState.Intro && m_introSequenceEntry != null)
            {
                // Only the shown/hidden split of the intro curve matters here: visible from
                // Visible onward.
                float timeRemaining = (float) levelFlow.CurrentStateTime;

                // this won't return the right enum value as it doesn't map to the curve values nicely.. but we only need to know as binary state atm
                EStartSequenceOsdElement visibilityState = (EStartSequenceOsdElement)m_introSequenceEntry.GameModeIndicatorTimes.GetStateAtTime(timeRemaining);
                doOpen &= visibilityState >= EStartSequenceOsdElement.Visible;
            }

            // Uses the VoIP indicator's active state from the previous frame, since its enable
            // flag is applied further down.
            if ( m_voipIndicator != null && m_voipIndicator.isActiveAndEnabled )
            {
                m_voipIndicator.CustomUpdate( timeDelta.m_deltaTime, timeDelta.m_unscaledDeltaTime );
            }

            // Feed visibility is reapplied every frame, so option, mode and respawn overlay
            // changes take effect on the next update.
            if (m_killFeed != null)
            {
                bool doEnable = this.KillFeedEnabled();
                m_killFeed._SetActive(doEnable);
            }

            if (m_gameModeFeed != null)
            {
                bool doEnable = this.GameModeFeedEnabled();
                m_gameModeFeed._SetActive(doEnable);
            }

            if ( m_emotesFeed != null )
            {
                bool doEnable = this.EmotesFeedEnabled();
                m_emotesFeed._SetActive( doEnable );
            }

            if ( m_actionsFeed != null )
            {
                bool doEnable = this.PlayerActionFeedEnabled();
                m_actionsFeed._SetActive( doEnable );
            }

            if ( m_emotesMenu != null )
            {
                bool doEnable = this.EmotesMenuEnabled();
                m_emotesMenu._SetActive( doEnable );
            }

            if( m_voipIndicator != null )
            {
                bool doEnable = this.VoipIndicatorEnabled();
                m_voipIndicator._SetActive( doEnable );
            }

			// Target-score and time widgets are always shown.
			if( m_targetScoreIndicator != null )
			{
				 m_targetScoreIndicator._SetActive(true);
			}

			if( m_timeIndicator != null)
			{
				m_timeIndicator._SetActive(true);
			}

            // The state machine only runs when an animator is assigned and carries a progress-bar
            // behaviour; otherwise State is not advanced here.
            if(m_animProperties.Anim != null)
            {
                if(m_animation == null)
                {
                    // Looked up each frame until found, then kept.
                    m_animation = m_animProperties.Anim.GetBehaviour<GDAnimationBehaviourProgressBar>();
                }

                if(m_animation != null)
                {
                    // Off leaves progress at 0 on the frame it switches to TransitionOn; the ramp
                    // starts on the next frame.
                    float progress = 0.0f;
                    switch(m_animProperties.State)
                    {
                        case EAnimState.Off:
                            if(doOpen)
                            {
                                m_animProperties.State = EAnimState.TransitionOn;
                                m_animProperties.Timer = 0.0f;
                            }
                          break;
                        case EAnimState.On:
                            progress = 1.0f;
                            if(!doOpen)
                            {
                                m_animProperties.State = EAnimState.TransitionOff;
                                m_animProperties.Timer = 0.0f;
                            }
                          break;
                        case EAnimState.TransitionOff:
                            m_animProperties.Timer += timeDelta.m_deltaTime;
                            // Progress falls from 1 to 0 as Timer goes from 0 to Duration.
                            progress = 1.0f - GenericUtils.Clamp(m_animProperties.Timer / m_animProperties.Duration, 0.0f, 1.0f);
                            if(doOpen)
                            {
                                m_animProperties.State = EAnimState.TransitionOn;
                                // Reversing mirrors the timer so the bar carries on from where it
                                // is: with Duration 0.5 and Timer 0.2 progress is 0.6 going off,
                                // and the new TransitionOn timer of 0.3 gives 0.6 plus the next
                                // delta's share.
                                m_animProperties.Timer = m_animProperties.Duration - m_animProperties.Timer;
                            }
                            else if(progress <= 0.0f)
                            {
                                m_animProperties.State = EAnimState.Off;
                                m_animProperties.Timer = 0.0f;
                            }
                          break;
                        case EAnimState.TransitionOn:
                            m_animProperties.Timer += timeDelta.m_deltaTime;
                            progress = GenericUtils.Clamp(m_animProperties.Timer / m_animProperties.Duration, 0.0f, 1.0f);
                            if(!doOpen)
                            {
                                m_animProperties.State = EAnimState.TransitionOff;
                                // Same mirroring in the other direction.
                                m_animProperties.Timer = m_animProperties.Duration - m_animProperties.Timer;
                            }
                            else if(progress >= 1.0f)
                            {
                                m_animProperties.State = EAnimState.On;
                                m_animProperties.Timer = 0.0f;
                            }
                          break;
                    }

                    // Written every frame, including 0 in Off and 1 in On.
                    m_animation.Progress = progress;
                }
            }
        }

        /// <summary>
        /// Hidden while the respawn overlay is open and in Race, Elimination and LocalDeathmatch;
        /// otherwise follows the local lead's kill-feed option, and stays on when there is no local
        /// lead persona.
        /// </summary>
        protected virtual bool KillFeedEnabled()
        {
            bool active = false;

            if(!m_respawnOverlayOpen)
            {
                active = true;

                switch(LevelLoadingContext.Instance().GameMode)
                {
                    case EGameMode.Race:
                    case EGameMode.Elimination:
                    case EGameMode.LocalDeathmatch:
                      active = false;
                      break;
                }

                if(active)
                {
                    Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;

                    if(localLeadPersona != null)
                    {
                        active = localLeadPersona.GetDAO<DAOPlayerOptions>().KillFeedEnabled;
                    }
                }
            }

            return active;
        }

        /// <summary>
        /// Only the respawn overlay hides the game-mode feed.
        /// </summary>
        protected virtual bool GameModeFeedEnabled()
        {
            bool active = !m_respawnOverlayOpen;

            return active;
        }

        /// <summary>
        /// The emotes feed, emotes menu and action feed share this rule: off in Race, Elimination
        /// and LocalDeathmatch, on in every other mode, whatever the respawn overlay state.
        /// </summary>
        protected virtual bool EmotesFeedEnabled()
        {
            bool active = true;

            switch ( LevelLoadingContext.Instance().GameMode )
            {
                case EGameMode.Race:
                case EGameMode.Elimination:
                case EGameMode.LocalDeathmatch:
                    active = false;
                    break;
            }

            return active;
        }

        protected virtual bool EmotesMenuEnabled()
        {
            bool active = true;

            switch ( LevelLoadingContext.Instance().GameMode )
            {
                case EGameMode.Race:
                case EGameMode.Elimination:
                case EGameMode.LocalDeathmatch:
                    active = false;
                    break;
            }

            return active;
        }

        protected virtual bool PlayerActionFeedEnabled()
        {
            bool active = true;

            switch ( LevelLoadingContext.Instance().GameMode )
            {
                case EGameMode.Race:
                case EGameMode.Elimination:
                case EGameMode.LocalDeathmatch:
                    active = false;
                    break;
            }

            return active;
        }

        /// <summary>
        /// Off while the respawn overlay is open; in Elimination shown only while the network
        /// manager is active, off in LocalDeathmatch and both tutorial modes, on in any other mode.
        /// </summary>
        protected virtual bool VoipIndicatorEnabled()
        {
            bool active = false;

            if ( !m_respawnOverlayOpen )
            {
               switch( LevelLoadingContext.Instance().GameMode )
               {
                  case EGameMode.Elimination:
                     active = NetworkManager.singleton.isNetworkActive;
                     break;

                  case EGameMode.LocalDeathmatch:
                  case EGameMode.TutorialRace:
                  case EGameMode.TutorialBattle:
                     active = false;
                     break;

                  default:
                     active = true;
                     break;

               }
            }

            return active;
        }
    }

}	// namespace UI

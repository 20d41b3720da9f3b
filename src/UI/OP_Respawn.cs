/*
 * Shows the kill screen for the lead entrant's vehicle in non-local Battle games and hands off to
 * the respawn timer page. Level activation hooks the gameplay event stream. A Kill event aimed at
 * the lead vehicle then picks the killer's persona and a kill graphic, subscribes to the vehicle's
 * recovery state and opens the page. Open builds the screen from those two values and starts the
 * player-out audio flow. PostUpdate animates the emoji, shows or hides the page, and copies the
 * recovery countdown into OP_RespawnTimer. Recovery reaching RespawnDelay opens the timer page,
 * and Respawning or Off closes both pages and clears the kill state.
 */
using Engine;
using Engine.Audio;
using Engine.DataAccessSystem;
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using GameDesign;
using Gameplay;
using Player;


namespace UI
{
    public class OP_Respawn : OverlayPage
    {
        // Public hash
        public static readonly int c_pageId = HashUtils.HashString("OP_Respawn");
        public override int GetPageId() { return c_pageId; }

        [ShowInUiEditor]
        public PlayerAvatar m_killerAvatar;
        [ShowInUiEditor]
        public LevelIndicator m_killerLevel;
        [ShowInUiEditor]
        public PlayerInfoWidget m_killerInfo;
        [ShowInUiEditor]
        public UiRawImage m_emoji;
        [ShowInUiEditor]
        public UiRawImage m_emojiEnvironment;
        [ShowInUiEditor]
        public UiText m_killMessageHeading;
        [ShowInUiEditor]
        public UiText m_killMessageSubheading;
        [ShowInUiEditor]
        public RectTransform m_killPlayerInfoPillTopTransform;
        [ShowInUiEditor]
        public RectTransform m_killPlayerInfoPillBottomTransform;
        [ShowInUiEditor]
        public RectTransform m_pageTransform;
        [ShowInUiEditor]
        public RectTransform m_backgroundTransform;


        /// <summary>
        /// Cleared by ResetScreen once the recovery reaches Respawning or Off; a null persona
        /// means the kill has no owning entrant, so the environment emoji is shown.
        /// </summary>
        private Persona m_killPersona;
        /// <summary>
        /// Graphic for the current kill. It supplies the heading, subheading, emoji texture and
        /// sprite-sheet layout; when it is null both texts are emptied and no emoji is shown.
        /// </summary>
        private GDKillScreenGraphic m_kilScreenGraphic;
        /// <summary>
        /// After SetScreen this holds either m_emoji or m_emojiEnvironment; PostUpdate writes
        /// animation frames into whichever one was picked.
        /// </summary>
        public UiRawImage m_chosenEmoji;

        /// <summary>
        /// Seconds left before the change-car action may appear; reset to m_inputDelay on each Open
        /// and reduced by scaled frame time in PostUpdate.
        /// </summary>
        private float m_countdown = 0f;
        /// <summary>
        /// True when the RandomSpawn mutator has any nonzero value; this keeps the change-car
        /// action hidden.
        /// </summary>
        private bool m_randomSpawn;
        private LevelLoadingContext m_levelLoadingContextInstance;
        private Engine.Audio.FlowManager m_flowManager;
              
        [ShowInUiEditor]
        private float m_inputDelay = 2.0f;
        /// <summary>
        /// Set by SetScreen and cleared once recovery reaches Respawning or Off, so the change-car
        /// action cannot come back after the respawn starts.
        /// </summary>
        private bool m_showChangeCarPrompt;

        /// <summary>
        /// Recovery component of the lead entrant for the kill being shown; kept until Respawning
        /// or Off so the state-change handler can be detached from it.
        /// </summary>
        private GDVehicleRecoveryComponent m_recovery;
        /// <summary>
        /// True from a qualifying kill until recovery reaches Respawning or Off.
        /// </summary>
        private bool m_killActive;
        private OP_RespawnTimer m_respawnTimerPage;

        private GameModeProperties m_gameModeProperties;

        private EGameArchetype m_gameArchetype = EGameArchetype.Battle;
        private ELobbyType m_lobbyType = ELobbyType.Local;

        TwoDAnimationHelper m_twoDAnimHelper = new TwoDAnimationHelper();
          
        /// <summary>
        /// Action set passed to SetActions to offer the change-car action.
        /// </summary>
        private readonly int c_soloBattleActionHash = HashUtils.HashString("solo_battle");

        /// Properties
        public Persona KillPersona
        {
            get { return m_killPersona; }
            set { m_killPersona = value; }
        }

        public GDKillScreenGraphic KilScreenGraphic
        {
            get { return m_kilScreenGraphic; }
            set { m_kilScreenGraphic = value; }
        }

        // UiPage implementation
        public override void Initialise()
        {
            base.Initialise();
            // The gameplay event listener is attached only after the level starts activating,
            // through OnVehiclesSpawned.
            GameStateLevel.Instance().OnAfterStartedActivating += OnVehiclesSpawned;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            GameStateLevel.Instance().OnAfterStartedActivating -= OnVehiclesSpawned;
        }

        private void OnVehiclesSpawned()
        {
            // From here every gameplay event reaches OnEventSystemTriggered, which filters for
            // kills.
            GDEventSystem.Instance().OnGDEvent += OnEventSystemTriggered;
        }

        public override void Open( UiPage originatorPage )
        {
            OverlaySystem overlaySystem = OverlaySystem.Instance();

            m_respawnTimerPage = overlaySystem.GetPageById( OP_RespawnTimer.c_pageId ) as OP_RespawnTimer;

            // Restart the input delay, so the change-car action stays hidden for m_inputDelay
            // seconds after each opening (2 seconds by default).
            m_countdown = m_inputDelay;

            m_flowManager = AudioSystem.Instance().m_flowManager;
            m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();

            // Player-out audio flow runs while the page is open; Close stops it.
            m_flowManager.StartFlow(FlowType.EventPlayerOut);

            base.Open( originatorPage );
            m_levelLoadingContextInstance = LevelLoadingContext.Instance();
            m_gameArchetype = m_levelLoadingContextInstance.GameArchetype;
            m_lobbyType = m_levelLoadingContextInstance.LobbyType;
            m_randomSpawn = !(m_levelLoadingContextInstance.GetMutator(Gameplay.Mutator.MutatorType.RandomSpawn) == 0);
             
            // Start with no actions; CheckForPause below decides whether the change-car action is
            // offered.
            SetActions();

            if( m_kilScreenGraphic != null )
            {
                // Restart the sprite-sheet animation from the graphic's grid size and total time
                // before PostUpdate reads a frame.
                m_twoDAnimHelper.resetAnimation(m_kilScreenGraphic.FramesInX, m_kilScreenGraphic.FramesInY, m_kilScreenGraphic.TotalAnimationTime);
            }
            
            // SetScreen reads KillPersona and KilScreenGraphic, so both must be set before Open is
            // called.
            SetScreen();
            // Apply visibility and actions now instead of waiting for the first PostUpdate.
            CheckForPause();

            ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
            if( lobbyType != ELobbyType.Tutorial && lobbyType != ELobbyType.Local )
            {
                UiAudioEventCache audioTable = GameAssetSystem.GetAsset<UiAudioEventCache>();
                if (audioTable != null && m_gameModeProperties != null && m_gameModeProperties.TimeRemainingParameter.Length > 0)
                {
                }

                // Only online lobbies (not Tutorial or Local) run the game mode's timer-started
                // actions, each time with a fresh empty context.
                if( m_gameModeProperties != null && m_gameModeProperties.TimerStartedActions != null )
                {
                    GDContext context = new GDContext();
                    m_gameModeProperties.TimerStartedActions.Execute( ref context );
                }
            }
        }

        public override void Close( UiPage causativePage, bool force = false )
        {
            m_flowManager.StopFlow(FlowType.EventPlayerOut);


            // Clear the killer widgets so they stop showing the last killer's profile.
            m_killerAvatar.SetPlatformId( null );
            m_killerLevel.SetPlatformId( null );
            m_killerInfo.SetPlatformId( null );
               
            // Drop any change-car action before the page closes.
            SetActions();
            base.Close( causativePage, force );
        }

        public override void PostUpdate( UiTimeDelta timeDelta )
        {
            base.PostUpdate( timeDelta );

            if (m_kilScreenGraphic != null)
            {
                // Advance the emoji animation and show the current cell by setting the UV
                // rectangle of the chosen image.
                m_twoDAnimHelper.UpdateFrame();
                m_chosenEmoji.uvRect = m_twoDAnimHelper.CurrentFrameRect;
            }

            // Scaled frame time is used, so the input delay does not run down while the time scale
            // is zero.
            m_countdown -= Time.deltaTime;

            // While the timer page is active, the recovery logic's respawn countdown is copied
            // into it every frame; OP_RespawnTimer only displays what it is given.
            if(m_respawnTimerPage.RespawnTimerActive)
            {
                m_respawnTimerPage.CountdownTimer = m_recovery.RecoveryLogic.RespawnCountdownTimer;
            }

            CheckForPause();
        }
        /// <summary>
        /// Hides the page and its background by scaling them to zero, and clears actions, whenever
        /// another menu page is current, the level is not Playing, or car select is open. Otherwise
        /// it shows them and decides on the change-car action. Called from Open and every
        /// PostUpdate.
        /// </summary>
        private void CheckForPause()
        {
            if (MenuSystem.Instance().GetCurrentPageId() != MP_Game.c_pageId ||
                LevelFlow.Instance().CurrentState != ELevelFlowState.Playing ||
                OverlaySystem.Instance().IsPageOpen( OP_CarSelect.c_pageId ) )
            {
                if (m_pageTransform != null)
                {
                    m_pageTransform.localScale = Vector3.zero;
                }

                if (m_backgroundTransform != null)
                {
                    m_backgroundTransform.localScale = Vector3.zero;
                }

                SetActions();
                return;
            }
            else
            {
                if (m_pageTransform != null)
                {
                    m_pageTransform.localScale = Vector3.one;
                }

                if (m_backgroundTransform != null)
                {
                    m_backgroundTransform.localScale = Vector3.one;
                }
            }

             
            // All of these must hold: input delay elapsed, Battle archetype, non-local lobby, no
            // random spawn, and the prompt still enabled. With the 2 second default, the action
            // appears on the first PostUpdate after two seconds of game time.
            if ( m_countdown <= 0 && m_gameArchetype == EGameArchetype.Battle && m_lobbyType != ELobbyType.Local && !m_randomSpawn && m_showChangeCarPrompt)
            {
                SetActions( c_soloBattleActionHash );
            }
            else
            {
                SetActions();
            }
        }

        private void SetScreen()
        {
            m_showChangeCarPrompt = true;

            // Both emoji start hidden; the chosen one is re-enabled below, and only when a graphic
            // exists.
            m_emoji._SetActive(false);
            m_emojiEnvironment._SetActive(false);

            // A persona means an entrant made the kill, so the profile widgets and pills are shown
            // and the player emoji is used. Otherwise the pills are hidden by zero scale and the
            // environment emoji is used.
            if (m_killPersona != null)
            {
                m_killerAvatar.SetPlatformId(m_killPersona.PlatformID);
                m_killerLevel.SetPlatformId(m_killPersona.PlatformID);
                m_killerInfo.SetPlatformId(m_killPersona.PlatformID);

                if (m_killPlayerInfoPillTopTransform != null)
                {
                    m_killPlayerInfoPillTopTransform.localScale = Vector3.one;
                }
                if (m_killPlayerInfoPillBottomTransform != null)
                {
                    m_killPlayerInfoPillBottomTransform.localScale = Vector3.one;
                }

                m_chosenEmoji = m_emoji;
            }
            else
            {
                if (m_killPlayerInfoPillTopTransform != null)
                {
                    m_killPlayerInfoPillTopTransform.localScale = Vector3.zero;
                }
                if (m_killPlayerInfoPillBottomTransform != null)
                {
                    m_killPlayerInfoPillBottomTransform.localScale = Vector3.zero;
                }

                m_chosenEmoji = m_emojiEnvironment;
            }

            if (m_kilScreenGraphic != null)
            {
                m_killMessageHeading.text = m_kilScreenGraphic.KillHeadingLng;
                m_killMessageSubheading.text = m_kilScreenGraphic.KillSubheadingLng;
                m_chosenEmoji.texture = m_kilScreenGraphic.KillEmoji;

                m_chosenEmoji._SetActive(true);
            }
            else
            {
                m_killMessageHeading.text = string.Empty;
                m_killMessageSubheading.text = string.Empty;
            }
        }

        /// <summary>
        /// Clears the kill data, so a later Open without a new kill shows the environment layout
        /// with empty texts.
        /// </summary>
        private void ResetScreen()
        {
            m_killPersona = null;
            m_kilScreenGraphic = null;
        }

        // UiActionCalls
        [UiActionable]
        public void OnChangeCar()
        {
            // Car select opens on top of this page only in non-local Battle games; CheckForPause
            // then hides this page while car select is open.
            if(m_gameArchetype == EGameArchetype.Battle && m_lobbyType != ELobbyType.Local)
            {
                OverlaySystem.Instance().Open(OP_CarSelect.c_pageId, this);
            }
        }

        /// <summary>
        /// Acts only on Kill events in non-local Battle games, and in Tutorial lobbies only while
        /// car select is closed.
        /// </summary>
        private void OnEventSystemTriggered( ref GDEventData eventData )
        {
            OverlaySystem overlaySystem = OverlaySystem.Instance();

            LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();
            ELobbyType lobbyType = levelLoadingContext.LobbyType;
            if ( lobbyType != ELobbyType.Local && levelLoadingContext.GameArchetype == EGameArchetype.Battle && eventData.Type == GDEventType.Kill )
            {
                 if ( lobbyType != ELobbyType.Tutorial || !overlaySystem.IsPageOpen( OP_CarSelect.c_pageId ) )
                {
                 
                    GDEntrantObject entrant = EntrantSystem.Instance().GetLeadEntrant();
                    // Only kills whose target is the lead entrant's vehicle are shown.
                    if( eventData.Context.CurrentTarget == entrant.Vehicle )
                    {
                        m_recovery = entrant.Recovery;
                        GDObject source = eventData.Context.Self;
                        m_killActive = true;
                        GDKillScreenGraphic screenGraphic = null;
                       
                        if( source != null )
                        {
                            // An ally source sets neither persona nor graphic, so the default
                            // graphic is used below.
                            bool isAlly = ( source.CalculateObjectRelationship( entrant ) & GDObjectRelationship.Ally ) != 0;
                            if( !isAlly )
                            {
                                // Graphic lookup order is the killing object's own asset, then the
                                // owning entrant's, then that entrant's vehicle's; the first
                                // non-null one wins.
                                screenGraphic = source.KillScreenGraphicAsset;
                                GDEntrantObject killer = source.Context.Owner;
                                if( killer != null )
                                {
                                    KillPersona = killer.Persona;
                                    if( screenGraphic == null )
                                    {
                                        screenGraphic = killer.KillScreenGraphicAsset;
                                        if( screenGraphic == null )
                                        {
                                            GDVehicleObject vehicle = killer.Vehicle;
                                            if( vehicle != null )
                                            {
                                                screenGraphic = vehicle.KillScreenGraphicAsset;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if( screenGraphic != null )
                        {
                            KilScreenGraphic = screenGraphic;
                        }
                        else
                        {
                            // Used when there is no source, the source is an ally, or no asset was
                            // found along the chain.
                            KilScreenGraphic = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache.DefaultKillScreenGraphic;
                        }
                    }

                    // Opens only if respawn has not already started, so a kill reported during
                    // RespawnDelay or Respawning does not reopen the page; the state handler is
                    // attached before opening.
                    if (m_killActive && m_recovery.State != VehicleRecoveryLogic.EState.Respawning && m_recovery.State != VehicleRecoveryLogic.EState.RespawnDelay)
                    {
                        m_recovery.RecoveryLogic.OnRecoveryStateChanged += OnRecoveryStateChanged;
                        overlaySystem.Open(c_pageId, this);
                    } 
                }
            }
        }

        /// <summary>
        /// Driven by the recovery logic that OnEventSystemTriggered subscribes to.
        /// </summary>
        public void OnRecoveryStateChanged( VehicleRecoveryLogic.EState previousState, VehicleRecoveryLogic.EState newState )
        {
            // Respawning or Off ends the kill: the prompt is cleared and both pages close
            // before the screen state is reset.
            if( newState == VehicleRecoveryLogic.EState.Respawning ||  newState == VehicleRecoveryLogic.EState.Off)
            {
                m_showChangeCarPrompt = false;

                OverlaySystem overlaySystem = OverlaySystem.Instance();
                overlaySystem.Close( c_pageId, this );

                if( m_recovery != null )
                {
                    // Detach before m_recovery is cleared; the handler is attached again on the
                    // next qualifying kill.
                    m_recovery.RecoveryLogic.OnRecoveryStateChanged -= OnRecoveryStateChanged;
                    m_recovery = null;
                }

                m_killActive = false;
                ResetScreen();

                overlaySystem.Close( OP_RespawnTimer.c_pageId, this );
                if (m_respawnTimerPage != null)
                {
                    m_respawnTimerPage.RespawnTimerActive = false;
                    // Zero the timer page's stored countdown so its next opening does not show a
                    // leftover value.
                    m_respawnTimerPage.ResetScreen();
                }
            }
            else if (newState == VehicleRecoveryLogic.EState.RespawnDelay && !m_respawnTimerPage.RespawnTimerActive)
            {
                OverlaySystem overlaySystem = OverlaySystem.Instance();
                m_respawnTimerPage = overlaySystem.GetPageById(OP_RespawnTimer.c_pageId) as OP_RespawnTimer;

                // Local lobbies never get a timer page.
                if (m_respawnTimerPage != null && LevelLoadingContext.Instance().LobbyType != ELobbyType.Local)
                {
                    overlaySystem.Open(OP_RespawnTimer.c_pageId, this);
                    m_respawnTimerPage.RespawnTimerActive = true;
                }
            }
        }

    }
}

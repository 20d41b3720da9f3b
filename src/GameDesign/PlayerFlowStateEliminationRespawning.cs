/*
 * Defines the elimination respawning state and the player flows and states for local deathmatch
 * and races. Each flow registers one state object per EPlayerFlowState, and each state reacts to
 * OnEnter, OnUpdate, OnVehicleBecomesValid and OnLeave, moving on by calling RequestStateChange,
 * which takes effect only if this client is allowed to make the change. Vehicle behaviour is
 * switched with modifications tagged by an actor, either the flow component or the state itself,
 * and the code passes that same actor when it later disables a modification it enabled. The race
 * Playing state writes finish time and distance into a writer, and the race Finished state reads
 * them back in the same order.
 */
using System;
using UnityEngine;

namespace GameDesign
{

    //////////////////////////////////////////////////////////////////////////
    // Elimination Basketball flow states
    public class PlayerFlowStateEliminationRespawning : PlayerFlowState
    {
        /// <summary>
        /// Set to false on every OnEnter, so OnVehicleBecomeActive runs once per entry, on the
        /// first update where the vehicle is valid and not destroyed. It also holds back the
        /// request for EliminationCountdown until that has happened.
        /// </summary>
        private bool    m_initialised = false;
        /// <summary>
        /// Read from the activation parameters when they are supplied. Without them it keeps its
        /// current value: 1.0 at construction, or whatever a previous stay left. Each update eases
        /// it toward zero.
        /// </summary>
        private float   m_cameraWeight = 1.0f;

        public PlayerFlowStateEliminationRespawning( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            base.OnEnter( activationParameters );

            // Reset update control variables
            m_initialised = false;

            // A null reader leaves m_cameraWeight unchanged; a non-null reader must hold exactly
            // one float here.
            if (activationParameters != null)
            {
                m_cameraWeight = activationParameters.ReadSingle();
            }
        }

        public override void OnLeave()
        {
            // Progress is reset on leaving so the following state starts from fresh progress. The
            // checks skip the reset when the entrant or vehicle is missing or the vehicle is not
            // valid.
            if( m_entrant != null && 
                m_entrant.Vehicle != null &&
                m_entrant.Vehicle.IsValid )
            {
                // Reset Progress
                GDProgressComponent progressComponent = m_entrant.Vehicle.GetGameplayComponent<GDProgressComponent>();
                progressComponent.ResetProgress();
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Stops tweening once the weight is exactly zero. Time.deltaTime is passed so that
            // each step scales with the frame time.
            if( m_cameraWeight != 0.0f )
            {
                m_cameraWeight = Engine.Tween.FramerateCompensatedTween( m_cameraWeight, 0.0f, 0.8f, Time.deltaTime );
            }

            // Only the controlling client runs initialisation and requests the transition; other
            // clients only tween the camera weight.
            if( IsLocallyControlled )
            {
                // Delay initialisation until vehicle is valid and active
                // so that vehicle entity and script are fully initialised
                GDVehicleObject vehicle = m_entrant.Vehicle;
                if( m_initialised == false &&
                    vehicle != null &&
                    vehicle.IsValid &&
                    vehicle.IsDestroyed == false )
                {
                    OnVehicleBecomeActive( vehicle );

                    m_initialised = true;
                }


                // Can run in the same frame that initialisation succeeds. RequestStateChange is
                // repeated every frame while the level is in EliminationRespawning or
                // EliminationDraw, until the flow actually leaves this state.
                if( m_initialised == true )
                {
                    Gameplay.ELevelFlowState levelFlowState = Gameplay.LevelFlow.Instance().CurrentState;
                    if( levelFlowState == Gameplay.ELevelFlowState.EliminationRespawning ||
                        levelFlowState == Gameplay.ELevelFlowState.EliminationDraw )
                    {
                        // Attempt to transition to next state (depends whether this client can do it)
                        m_playerFlow.RequestStateChange( EPlayerFlowState.EliminationCountdown );
                    }
                }
            }
        }

        /// <summary>
        /// generateFakeScore is not used here; a locally controlled entrant goes straight to
        /// Finished.
        /// </summary>
        public override void OnRequestFinish( bool generateFakeScore )
        {
            if( IsLocallyControlled ) 
            {
                m_playerFlow.RequestStateChange( EPlayerFlowState.Finished );
            }
        }



        /// <summary>
        /// Returns true and writes the spawn point position only when the entrant has a
        /// GDVehicleRecoveryComponent whose RecoveryLogic is a VehicleRecoveryLogicElimination.
        /// Otherwise it returns false and leaves position as the caller passed it.
        /// </summary>
        public bool GetRespawnPosition( ref Vector3 position )
        {
            bool posAvailable = false;
            if( m_entrant != null )
            {
                GDVehicleRecoveryComponent vehicleRecoveryComponent = m_entrant.GetGameplayComponent<GDVehicleRecoveryComponent>();
                if( vehicleRecoveryComponent != null )
                {
                    VehicleRecoveryLogicElimination recoveryLogic = vehicleRecoveryComponent.RecoveryLogic as VehicleRecoveryLogicElimination;
                    if( recoveryLogic != null )
                    {
                        posAvailable = true;
                        position = recoveryLogic.GetSpawnPointTransform().Position;
                    }
                }
            }
            return posAvailable;
        }

        /// <summary>
        /// Called once per entry from OnUpdate, and only for a locally controlled entrant whose
        /// vehicle is valid and not destroyed.
        /// </summary>
        private void OnVehicleBecomeActive( GDVehicleObject vehicle )
        {
            // Force unequip of pickups
            // Pickups aren't disabled until the vehicle death sequence code disables modifications, which happens after this state is entered.
            GDContext context = vehicle.Context;
            vehicle.NotifyCustomEventTriggered( GDActionCustomEvent.ECustomEvent.UnequipPowerup, ref context );
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // Local Deathmatch
    public class PlayerFlowLocalDeathmatch : PlayerFlowArena
    {
        public PlayerFlowLocalDeathmatch( GDPlayerFlowComponent component ) : base( component )
        {
        }

        /// <summary>
        /// Only Init is specific to deathmatch; StartingBlocks, Playing and Finished use the
        /// default states.
        /// </summary>
        protected override void RegisterPlayerFlowStates()
        {
            RegisterState( EPlayerFlowState.Init, new PlayerFlowStateLocalDeathmatchInit( this ) );
            RegisterState( EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks( this ) );
            RegisterState( EPlayerFlowState.Playing, new PlayerFlowStateDefaultPlaying( this ) );
            RegisterState( EPlayerFlowState.Finished, new PlayerFlowStateDefaultFinished( this ) );
        }
    }
    public class PlayerFlowStateLocalDeathmatchInit : PlayerFlowStateDefaultInit
    {
        /// <summary>
        /// The vehicle that last received the init modifications. It is compared with the entrant's
        /// current vehicle, so a replaced vehicle gets initialised again and holds up the move to
        /// StartingBlocks until then.
        /// </summary>
        private GDVehicleObject m_initialisedVehicle;

        public PlayerFlowStateLocalDeathmatchInit( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }


        /// <summary>
        /// Returns false, unlike the elimination, race and territory states in this code, which
        /// return true.
        /// </summary>
        public override bool IsTransitionControlledByOwner()
        {
            return false;
        }

        /// <summary>
        /// Does not call base.OnEnter. If the vehicle is not yet valid, the record is cleared and
        /// OnVehicleBecomesValid does the initialisation later.
        /// </summary>
        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }
            else
            {
                m_initialisedVehicle = null;
            }
        }

        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            // Skips a vehicle it has already handled, so repeated validity notifications for the
            // same vehicle apply the modifications only once.
            if( m_initialisedVehicle != m_entrant.Vehicle &&
                vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }
        }

        public override void OnUpdate()
        {
            // Note: This state may exist without a vehicle.
            //       e.g. We still need to wait for remote clients to spawn and become valid
            // Wait until the vehicle has been initialised before going to the next state.
            Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
            // Both the vehicle match and the level reaching Intro are needed. A vehicle
            // that was replaced after init blocks the transition.
            if( m_initialisedVehicle != null && m_initialisedVehicle == m_entrant.Vehicle &&
                levelFlow != null && levelFlow.CurrentState >= Gameplay.ELevelFlowState.Intro )
            {
                m_playerFlow.RequestStateChange( EPlayerFlowState.StartingBlocks );
            }
        }

        /// <summary>
        /// Removes player control and blocks the mega ability, both under the flow component as
        /// actor. The vehicle is recorded first so that OnUpdate can match it.
        /// </summary>
        private void InitialiseVehicle( GDVehicleObject vehicle )
        {
            m_initialisedVehicle = vehicle;

            vehicle.Modifications.DisableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
            vehicle.Modifications.EnableModification( GDModification.DisableMegaAbility, m_playerFlow.PlayerFlowComponent );
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // Challenge Logic
    public class PlayerFlowRace : PlayerFlow
    {
        public PlayerFlowRace( GDPlayerFlowComponent component ) : base( component )
        {
        }

        /// <summary>
        /// Default Init and StartingBlocks, with race-specific Playing and Finished states.
        /// </summary>
        protected override void RegisterPlayerFlowStates()
        {
            RegisterState( EPlayerFlowState.Init, new PlayerFlowStateDefaultInit( this ) );
            RegisterState( EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks( this ) );
            RegisterState( EPlayerFlowState.Playing, new PlayerFlowStateRacePlaying( this ) );
            RegisterState( EPlayerFlowState.Finished, new PlayerFlowStateRaceFinished( this ) );
        }


        /// <summary>
        /// True only while the flow is in Playing, that state is a PlayerFlowStateRacePlaying, and
        /// its latest wrong-way check set the flag; false in every other case.
        /// </summary>
        public bool ShowWrongWayWarning()
        {
            if( CurrentState == EPlayerFlowState.Playing )
            {
                PlayerFlowStateRacePlaying state = GetState( EPlayerFlowState.Playing ) as PlayerFlowStateRacePlaying;
                if( state != null )
                {
                    return state.ShowWrongWayWarning;
                }
            }

            return false;
        }
    }
    public class PlayerFlowStateRaceFinished : PlayerFlowStateDefaultFinished, IGDModificationActor
    {
        public PlayerFlowStateRaceFinished( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        public override string Name
        {
            get
            {
                return "PlayerFlowStateRaceFinished";
            }
        }

        // Static method that serializes a writer to Parameter's pattern.
        public static void SerializeActivationParameters( NetworkUtils.Writer writer,
                                                          bool finished,
                                                          double finishTime,
                                                          float finishDistance )
        {
            // Writes bool, double and float in this order, and OnEnter reads them back in the same
            // order, so both must change together.
            writer.Write( finished );
            writer.Write( finishTime );
            writer.Write( finishDistance );
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            // Expects a reader filled by SerializeActivationParameters.
            bool   finished      = activationParameters.ReadBoolean();
            double finishTime    = activationParameters.ReadDouble();
            float  finishDistance = activationParameters.ReadSingle();

            // A normal finish is ranked by time; a did-not-finish entry (finished false, time 0.0)
            // is ranked by distance.
            Gameplay.LevelFlowRace.FinishMode mode = finished ? Gameplay.LevelFlowRace.FinishMode.Time : Gameplay.LevelFlowRace.FinishMode.Distance;

            // Expects the current level flow to be a LevelFlowRace.
            Gameplay.LevelFlowRace racingLevel = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowRace;
            racingLevel.NotifyEntrantFinished( m_entrant, mode, finishTime, finishDistance );

            // Set finishing entrant to AI controlled to allow them to more completely ride their car into the sunset
            if( m_entrant.Vehicle != null )
            {
                GDVehicleAIComponent vehicleAI = m_entrant.Vehicle.VehicleAI;
                vehicleAI.SetAIControlled( true );
                AI.AIManager.Instance().SetWeaponsEnabled( m_entrant.Vehicle, false );

                // The state itself is the modification actor through IGDModificationActor, and
                // OnLeave disables DisableAbilities with that same actor.
                m_entrant.Vehicle.Modifications.EnableModification( GDModification.DisableAbilities, this );
            }

            // Notify event system that finished actions should be executed
            if( m_entrant.Persona == Player.PersonaManager.Instance().LocalLeadPersona )
            {
                // Runs only when this entrant's persona is the local lead, so other entrants
                // finishing do not trigger finish actions. The music change happens only when game
                // mode properties exist.
                Gameplay.GameModeProperties gameModeProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties();
                if( gameModeProperties != null )
                {
                    GDContext context = new GDContext();
                    gameModeProperties.EventFinishedActions.Execute( ref context );

                    Engine.Audio.MusicManager musicManager = Engine.Audio.AudioSystem.Instance().m_musicManager;
                    musicManager.OnRaceFinish();
                }
            }
        }

        /// <summary>
        /// Reverses OnEnter: hands the vehicle back from AI, turns weapons back on and removes
        /// DisableAbilities.
        /// </summary>
        public override void OnLeave()
        {
            if( m_entrant.Vehicle != null )
            {
                GDVehicleAIComponent vehicleAI = m_entrant.Vehicle.VehicleAI;
                vehicleAI.SetAIControlled( false );
                AI.AIManager.Instance().SetWeaponsEnabled( m_entrant.Vehicle, true );

                m_entrant.Vehicle.Modifications.DisableModification( GDModification.DisableAbilities, this );
            }
        }

    }
    public class PlayerFlowStateRacePlaying : PlayerFlowState
    {
        /// <summary>
        /// Read once from LevelLoadingContext in the constructor, not in OnEnter. A value of zero
        /// or less turns off lap-based finishing and the final-lap notice.
        /// </summary>
        protected int                   m_lapsToWin;
        /// <summary>
        /// Cleared on entry, at the finish and at the start of every wrong-way check; read through
        /// ShowWrongWayWarning.
        /// </summary>
        protected bool                  m_displayWrongWayWarning;
        protected float                 m_wrongWayResetProgressThreshold;
        protected float                 m_wrongWayWarningProgressThreshold;
        /// <summary>
        /// The progress point the wrong-way distance is measured from after a destroy.
        /// Single.MaxValue means unset, in which case FarthestProgress is used.
        /// </summary>
        private float                   m_temporaryFarthestProgress = Single.MaxValue;
        /// <summary>
        /// The backwards distance from the previous check; the warning shows only while this
        /// distance is growing.
        /// </summary>
        private float                   m_warningDeltaLastFrame = 0.0f;


        /// <summary>
        /// Starts at -1, so the first update counts as a change. Once it equals m_lapsToWin, no
        /// further lap events fire.
        /// </summary>
        protected int                   m_lapsLastFrame = -1;
        private GDActionArray           m_newLapActions;
        private GDActionArray           m_finalLapActions;



        public PlayerFlowStateRacePlaying( PlayerFlow playerFlow ) : base( playerFlow )
        {
            m_lapsToWin = LevelLoadingContext.Instance().LapLimit;
        }

        public bool ShowWrongWayWarning
        {
            get { return m_displayWrongWayWarning; }
        }

        /// <summary>
        /// Gives control back and allows abilities. OnVehicleBecomesValid repeats the same setup
        /// for a vehicle that becomes valid after entry.
        /// </summary>
        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            m_displayWrongWayWarning = false;

            // Get properties for use later
            Gameplay.LevelFlowRace levelFlowRace = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowRace;
            // When the level flow is not a LevelFlowRace, the thresholds keep their previous
            // values and the lap action arrays stay null.
            if( levelFlowRace != null )
            {
                m_wrongWayResetProgressThreshold = levelFlowRace.RaceProperties.WrongWayResetProgressThreshold;
                m_wrongWayWarningProgressThreshold = levelFlowRace.RaceProperties.WrongWayWarningProgressThreshold;
                m_newLapActions = levelFlowRace.RaceProperties.OnNewLapActions;
                m_finalLapActions = levelFlowRace.RaceProperties.OnFinalLapActions;
            }

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.EnableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
                SetupMutatorModifications( vehicle );
            }
        }

        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.EnableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
                SetupMutatorModifications( vehicle );
            }
        }

        /// <summary>
        /// Only AbilitiesAllowed is removed; PlayerControllable stays enabled into the next state.
        /// </summary>
        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.DisableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            // Race logic
            if( IsLocallyControlled )
            {
                GDVehicleObject       vehicle = m_entrant.Vehicle;
                // A missing or invalid vehicle skips all race logic for the frame, including lap
                // tracking and finishing.
                GDProgressComponent   vehicleProgressComponent = (vehicle != null && vehicle.IsValid) ? vehicle.GetGameplayComponent<GDProgressComponent>() : null;

                if( vehicleProgressComponent != null )
                {
                    int currentLap = vehicleProgressComponent.FarthestLap;

                    if( m_entrant != null && m_entrant.Persona.IsLocalLead )
                    {
                        // Runs while the previous frame was not on the final lap, or always when
                        // the limit is zero or less. With m_lapsToWin 3: reaching lap 2 runs the
                        // new-lap actions, and reaching lap 3 shows the final-lap notice and runs
                        // its actions. After that, m_lapsLastFrame is 3 and this block is skipped.
                        if( m_lapsLastFrame != m_lapsToWin || m_lapsToWin <= 0 )
                        {
                            // A limit of 1 gets no final-lap notice, and lap 1 never triggers the
                            // new-lap actions.
                            if( m_lapsToWin > 1 && currentLap == m_lapsToWin )
                            {
                                // This is the final lap! Display an event notification
                                GDEventSystem.Instance().RegisterGameModeNotification( (int)Gameplay.LevelFlowRace.EUiNotificationRaceExtension.FinalLap, 0, null );

                                // Queue up an event for final lap, if any
                                if( m_finalLapActions != null )
                                {
                                    GDContext finalLapContext = vehicle.Context;
                                    m_finalLapActions.Execute( ref finalLapContext );
                                }
                            }
                            else if( m_lapsLastFrame != currentLap && currentLap > 1 )
                            {
                                // This is a new lap. Queue up an event, if any
                                if( currentLap > 1 && m_newLapActions != null )
                                {
                                    GDContext newLapContext = vehicle.Context;
                                    m_newLapActions.Execute( ref newLapContext );
                                }
                            }
                        }
                    }

                    // Recorded every frame whether or not the lap events ran, so each lap change
                    // is acted on only once.
                    m_lapsLastFrame = currentLap;

                    // Fires when FarthestLap passes the limit; with a limit of 3, that is at
                    // FarthestLap 4. Finish time is the time spent in the level's Playing state,
                    // and the finish distance is the current Progress. The request repeats every
                    // frame until the state changes.
                    if( m_lapsToWin > 0 && currentLap > m_lapsToWin )
                    {
                        // Start Finish Flow
                        m_displayWrongWayWarning = false;

                        // Attempt to transition to next state (depends whether this client can do it)
                        double finishTime = Gameplay.LevelFlow.Instance().GetStateTime( Gameplay.ELevelFlowState.Playing );
                        NetworkUtils.Writer writer = m_playerFlow.StartStateChangeData();
                        PlayerFlowStateRaceFinished.SerializeActivationParameters( writer, true, finishTime, vehicleProgressComponent.Progress );
                        m_playerFlow.RequestStateChange( EPlayerFlowState.Finished, writer );
                    }
                    else if( m_entrant.Persona.IsLocalLead )
                    {
                        // The wrong-way check runs only for the local lead and only in frames that
                        // do not finish.
                        UpdateWrongWayWarning( vehicle, vehicleProgressComponent );
                    }
                }
            }
        }

        /// <summary>
        /// Builds parameters for Finished without a real finish, and assumes the entrant has a
        /// vehicle.
        /// </summary>
        public override void OnRequestFinish( bool generateFakeScore )
        {
            if( IsLocallyControlled )
            {
                // Generate fake results based on performance so far
                GDProgressComponent progressComponent = m_entrant.Vehicle.GetGameplayComponent<GDProgressComponent>();
                
                NetworkUtils.Writer writer = m_playerFlow.StartStateChangeData();
                // True builds a predicted finish; false sends a did-not-finish with time 0.0,
                // which Finished ranks by distance.
                if( generateFakeScore )
                {
                    // Calculate overall track length
                    Engine.TrackSpace trackSpace = Engine.TrackSpace.Instance();
                    float lapLength = trackSpace.GetTrackLength();
                    // Counts m_lapsToWin + 1 track lengths, so 1000 per lap with a limit of 3
                    // gives 4000.
                    float totalRaceDistance = lapLength * (m_lapsToWin + 1);

                    // get the effective speed from the finishers
                    float speed = 50.0f; // Random guess
                    Gameplay.LevelFlowRace flow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowRace;
                    // If the leader finished 4000 in 100 seconds, speed is 40, halved to 20; with
                    // no finishers it stays at 50.
                    if( flow.Rankings.Count > 0 )
                    {
                        Gameplay.LevelFlowRace.FinishEntry first = flow.Rankings[ 0 ];
                        speed = first.FinishDistance / (float)first.FinishTime;
                        speed /= 2; // Slow down to emphasize victory
                    }

                    // predict time from current progress & speed
                    float distLeft = totalRaceDistance - progressComponent.Progress;
                    // Continuing the example: at Progress 2500, 1500 is left, so timeLeft is 75,
                    // which is added to the time already spent in Playing.
                    float timeLeft = distLeft / speed;

                    // set finish parameters
                    double finishTime = Gameplay.LevelFlow.Instance().GetStateTime( Gameplay.ELevelFlowState.Playing ) + timeLeft;
                    
                    PlayerFlowStateRaceFinished.SerializeActivationParameters( writer, true, finishTime, progressComponent.Progress );
                }
                else
                {
                    // DNF
                    PlayerFlowStateRaceFinished.SerializeActivationParameters( writer, false, 0.0, progressComponent.Progress );
                }

                // Attempt to transition to next state (depends whether this client can do it)
                m_playerFlow.RequestStateChange( EPlayerFlowState.Finished, writer );
            }
        }

        /// <summary>
        /// Called each frame by OnUpdate for the local lead. It sets the warning only in frames
        /// where the vehicle is moving backwards, and destroys the vehicle once it falls far enough
        /// behind.
        /// </summary>
        protected void UpdateWrongWayWarning( GDVehicleObject vehicle, GDProgressComponent progressComponent )
        {
            m_displayWrongWayWarning = false;

            if( progressComponent != null &&
                vehicle != null && vehicle.IsDestroyed == false )
            {
                // If better progress has been made - this is calculated to conservatively include checkpoint skip protection
                // If this component has not made progress (e.g. spawn scenarios)
                // always give it a zero distance
                if( m_temporaryFarthestProgress >= progressComponent.FarthestProgress )
                {
                    m_temporaryFarthestProgress = Single.MaxValue;
                }
                else
                {
                    m_temporaryFarthestProgress = Math.Max( m_temporaryFarthestProgress, progressComponent.Progress );
                }

                // While the base is unset, the reference is FarthestProgress. Example: with
                // FarthestProgress 500, a destroy at Progress 300 sets the base to 300. After that
                // the base follows Progress upward (310, 320, and so on), so the delta stays near
                // zero. Once the base is no longer below FarthestProgress, it resets to
                // Single.MaxValue.
                float actualFurthestProgress = Math.Min( m_temporaryFarthestProgress, progressComponent.FarthestProgress );
                // Positive when the vehicle is behind the reference point; currentProgressDelta is
                // computed the same way.
                float absoluteProgressDelta = actualFurthestProgress - progressComponent.Progress;

                float currentProgressDelta = actualFurthestProgress - progressComponent.Progress;


                // Checked before the warning, so passing the reset threshold destroys the vehicle
                // instead of warning. The base then moves to the current Progress, so the
                // respawned vehicle is not measured against the old farthest point.
                if( currentProgressDelta >= m_wrongWayResetProgressThreshold )
                {
                    // Start Destroy Flow
                    GDContext context = vehicle.Context;
                    vehicle.SetStatus( GDObjectStatus.Destroyed, GDStatusChangeType.InstantKill, ref context );

                    m_temporaryFarthestProgress = progressComponent.Progress;
                }
                else if( absoluteProgressDelta >= m_wrongWayWarningProgressThreshold && 
                         (absoluteProgressDelta - m_warningDeltaLastFrame) > 0.0f )
                {
                    // Shown only while the vehicle is past the warning threshold and losing more
                    // ground than in the previous check. Holding still or moving forward clears
                    // it.
                    m_displayWrongWayWarning = true;
                }

                // Stored whichever branch ran, including after a destroy.
                m_warningDeltaLastFrame = absoluteProgressDelta;
            }
        }

    }
}

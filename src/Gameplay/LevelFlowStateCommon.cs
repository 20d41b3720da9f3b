/*
 * Defines three level-flow states: an init state, an intro countdown state and an outro state. On
 * entry, init disables weapon and health pickups when their mutators are set to zero. Each update
 * it then takes one of three paths: in a local random-car lobby it gives all entrants one random
 * vehicle and waits for them to spawn; in lap tool mode it spawns the lead entrant's vehicle;
 * otherwise it moves to vehicle selection. Before moving to intro, init asks the intro state to
 * write an absolute deadline into the state-change data. Intro reads that deadline on entry and
 * requests Playing once it is reached.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Gameplay;
using Gameplay.Progression;
using Engine;
using GameDesign;

namespace Gameplay
{
    public class LevelFlowStateCommonInit : LevelFlowState
    {
        /// <summary>
        /// Set once vehicles have been requested, so later updates only poll for spawning instead
        /// of creating vehicles again; cleared on every entry.
        /// </summary>
        private bool m_selectedRandomVehicles;

        public LevelFlowStateCommonInit(LevelFlow levelFlow)
            : base(levelFlow)
        {
        }

        #region Overrides

        public override bool IsTransitionControlledByHost()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            m_selectedRandomVehicles = false;

            // disable weapon pickups if mutator is turned off
            if (LevelLoadingContext.Instance().GetMutator(Mutator.MutatorType.RaceWeaponPickups) == 0.0f)
            {
                List<GDObject> pickups = new List<GDObject>();
                // Fills the new list with every registered object in the category before each is
                // disabled.
                GDObjectRegistry.GetObjectsOfCategory(GDObjectCategory.NerfPickup, pickups);
                for (int i = 0, count = pickups.Count; i < count; ++i)
                {
                    GDObject go = pickups[i];
                    if (go != null)
                    {
                        // SetStatus takes the context by reference, so it is first read into a
                        // local.
                        GDContext context = go.Context;
                        go.SetStatus(GameDesign.GDObjectStatus.Disabled, ref context);
                    }
                }
            }

            // disable health pickups if mutator is turned off
            if (LevelLoadingContext.Instance().GetMutator(Mutator.MutatorType.HealthPickups) == 0.0f)
            {
                List<GDObject> pickups = new List<GDObject>();
                GDObjectRegistry.GetObjectsOfCategory(GDObjectCategory.HealthPickup, pickups);
                for (int i = 0, count = pickups.Count; i < count; ++i)
                {
                    GDObject go = pickups[i];
                    if (go != null)
                    {
                        GDContext context = go.Context;
                        go.SetStatus(GameDesign.GDObjectStatus.Disabled, ref context);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every update until a transition is requested; the local random-car branch takes
        /// priority over lap tool mode.
        /// </summary>
        public override void OnUpdate()
        {
            if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local
            && LevelLoadingContext.Instance().CarSelection == ECarSelection.Random)
            {
                EntrantSystem entrantSystem = EntrantSystem.Instance();
                int entrantCount = entrantSystem.GetEntrantCount();
                if (!m_selectedRandomVehicles)
                {
                    int randomVehicleIndex = 0;
                    VehicleLoaderModule loader = VehicleLoaderModule.Instance();
                    int vehicleCount = loader.GetVehicleCount();
                    // Candidates are vehicles available in master, not DLC-only and flagged for
                    // skirmish auto selection.
                    List<int> candidates = new List<int>();
                    for (int i = 0; i < vehicleCount; i++)
                    {
                        VehicleLoaderEntry loaderEntry = loader.GetVehicleLoaderEntry(i);
                        if (loaderEntry.AvailableInMaster 
                         && !loaderEntry.AvailableInDLC
                         && loaderEntry.AvailableInSkirmishAuto)
                        {
                            candidates.Add(i);
                        }
                    }

                    // One index is drawn for the whole field, so every entrant gets the same
                    // vehicle. The upper bound of Range is exclusive, so with three candidates the
                    // draw is position 0, 1 or 2.
                    randomVehicleIndex = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                    
                    for (int i = 0; i < entrantCount; ++i)
                    {
                        GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                        Player.Persona persona = entrant.Persona;
                        Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                        Player.DAOPlayerCustomisation daoCustomisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                        Player.DAOPlayerUnlocks daoUnlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();

                        Player.VehicleSelectionDescription vehicleSelection = daoLobby.VehicleSelection;

                        // Forces the lobby selection to a validated state with the drawn index,
                        // bypassing normal validation.
                        vehicleSelection.Set(VehicleSelectionDescription.VehicleSelectionState.Validated, randomVehicleIndex, VehicleSelectionDescription.ValidationMethod.OverrideValidated, -1);

                        // Reads the index back through the selection just set, then builds the
                        // entrant's customised choice for that vehicle.
                        VehicleProperties vehicleProperties = VehicleLoaderModule.Instance().GetVehicleProperties(daoLobby.VehicleSelection.ValidatedIndex);
                        VehicleChoice choice = daoCustomisation.GetVehicleCustomisation(vehicleProperties, daoUnlocks, false);
                        // Creation is only requested here; the vehicle may not be valid until
                        // later updates, which the else branch polls.
                        VehicleSystem.Instance().CreateVehicleForEntrant(entrant, choice, GameDesign.GDObjectStatus.Active, null);
                    }
                    m_selectedRandomVehicles = true;
                }
                else
                {
                    // wait for all vehicles to be spawned
                    bool allVehiclesSpawned = true;
                    // A single entrant without a valid vehicle keeps the state waiting; with zero
                    // entrants the check passes at once.
                    for (int i = 0; i < entrantCount; ++i)
                    {
                        GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                        if (entrant.Vehicle == null || !entrant.Vehicle.IsValid)
                        {
                            allVehiclesSpawned = false;
                            break;
                        }
                    }

                    if (allVehiclesSpawned)
                    {
                        // The intro state writes its own deadline into the change data so that
                        // intro reads back the value it produced.
                        LevelFlowStateCommonIntro introState = (m_levelFlow.GetState(ELevelFlowState.Intro)) as LevelFlowStateCommonIntro;
                        NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                        introState.SerializeActivationParameters(writer);
                        // World lighting is switched to level mode only on this path, not in lap
                        // tool mode.
                        Rendering.WorldLightManager.SetMode(Rendering.WorldLightMode.Level);
                        m_levelFlow.RequestStateChange(ELevelFlowState.Intro, writer);
                    }
                }
            }
            else if (LapToolModule.Instance().Activated)
            {
                // Lap tool mode
                GDEntrantObject leadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
                // Only the lead entrant gets a vehicle, built from the lap tool's current vehicle;
                // the change to intro is requested in the same update without waiting for the
                // spawn.
                Player.Persona persona = leadEntrant.Persona;
                Player.DAOPlayerCustomisation daoCustomisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                Player.DAOPlayerUnlocks daoUnlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();

                VehicleChoice choice = daoCustomisation.GetVehicleCustomisation(LapToolModule.Instance().CurrentState.m_vehicle, daoUnlocks, false);
                VehicleSystem.Instance().CreateVehicleForEntrant(leadEntrant, choice, GameDesign.GDObjectStatus.Active, null);

                LevelFlowStateCommonIntro introState = (m_levelFlow.GetState(ELevelFlowState.Intro)) as LevelFlowStateCommonIntro;
                NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                introState.SerializeActivationParameters(writer);
                m_levelFlow.RequestStateChange(ELevelFlowState.Intro, writer);
            }
            else
            {
                // No activation data is passed to vehicle selection.
                m_levelFlow.RequestStateChange(ELevelFlowState.VehicleSelection, null);
            }
        }

        #endregion
    }



    public class LevelFlowStateCommonIntro : LevelFlowState
    	, CountdownService.ILevelFlowStateCountdownService
    {
        /// <summary>
        /// m_deadline is an absolute GameTime at which intro ends, taken from the activation data;
        /// m_startTime is the entry time used by ElapsedTime.
        /// </summary>
        private double m_deadline;
        private double m_startTime;
        private IntroSequencePropertiesEntry m_introSequenceEntry;
        /// <summary>
        /// Holds the last light state seen, so the countdown notification fires on a change rather
        /// than on every update.
        /// </summary>
        private EStartSequenceLights m_previousLightState;

        public LevelFlowStateCommonIntro(LevelFlow levelFlow, IntroSequencePropertiesEntry introSequenceEntry)
            : base(levelFlow)
        {
			m_introSequenceEntry = introSequenceEntry;
        }

		public IntroSequencePropertiesEntry IntroSequenceEntry
		{
			get
			{
				return m_introSequenceEntry;
			}
		}


        public double ElapsedTime
        {
            get
            {
                return GameTime.Time - m_startTime;
            }
        }

        public double RemainingTime
        {
            get
            {
                // Goes negative once the deadline has passed.
                return m_deadline - GameTime.Time;
            }
        }

        #region Overrides

        public override bool IsTransitionControlledByHost()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            m_startTime = GameTime.Time;
            // Must read exactly the single double written by SerializeActivationParameters.
            m_deadline = activationParameters.ReadDouble();
        }

        public override void OnUpdate()
        {
            // Lap tool mode skips the countdown. The request repeats on each update while the
            // condition holds, and the light check below still runs in that update.
            if ((GameTime.Time >= m_deadline) 
            	|| LapToolModule.Instance().Activated)
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Playing, null);
            }

			EStartSequenceLights state = GetCountdownState();
			if( m_previousLightState != state )
			{
				m_previousLightState = state;
				// Only the change into Light1 fires the notification, and only once per entry into
				// that state.
				if( state == EStartSequenceLights.Light1 )
				{
					// Ask game design to trigger event "on_flow_notification", "first light" is flow_notification Countdown
					GDEventSystem.Instance().RegisterLevelFlowNotification( (int)LevelFlowNotification.Countdown, 0, null );
				}
			}
        }

        public override void OnLeave()
        {
        }

        #endregion

        public void SerializeActivationParameters(NetworkUtils.Writer writer)
        {
            // The deadline is the write time plus the full duration. For example, written at 100
            // with a duration of 5 it is 105. If intro is entered at 100.2, it still ends at 105,
            // so ElapsedTime reaches only about 4.8.
            writer.Write(GameTime.Time + m_introSequenceEntry.TotalDuration);
        }

		public EStartSequenceLights GetCountdownState()
		{
			EStartSequenceLights state = EStartSequenceLights.Hidden;
			// With no sequence entry the lights stay Hidden.
			if( m_introSequenceEntry != null )
			{
				float time = (float)ElapsedTime;
				// Elapsed seconds since entry are narrowed to float and looked up in the light
				// timeline, and the result is cast to the light enum.
				state = (EStartSequenceLights)m_introSequenceEntry.LightTimes.GetStateAtTime( time );
			}
			return state;
		}
    }

    public class LevelFlowStateCommonOutro : LevelFlowState
    {
        public LevelFlowStateCommonOutro(LevelFlow levelFlow)
            : base(levelFlow)
        {
        }

        #region Overrides

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            // The base entry runs before results processing starts.
            base.OnEnter(activationParameters);

            // Start to process race results (meta-data etc) now
            GameStateLevel.Instance().TriggerResults();
        }

        #endregion
    }
}

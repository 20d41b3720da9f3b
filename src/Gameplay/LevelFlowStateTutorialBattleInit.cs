/*
 * Sets up a tutorial battle before its intro. On entry it switches the world lights to level mode
 * and pauses the game. It enables or disables every health pickup depending on the tutorial stage,
 * and creates vehicles for entrants that lack one from the BattleSetup stage's vehicle choices.
 * Each update then waits until the local lead entrant has a valid vehicle, unpauses, and requests
 * the Intro state.
 */
using System.Collections.Generic;
using NetworkUtils;
using UnityEngine;
using Player;
using Gameplay.Progression;
using Rendering;
using Tutorials;

namespace Gameplay
{
	public class LevelFlowStateTutorialBattleInit : LevelFlowState
	{
		public LevelFlowStateTutorialBattleInit(LevelFlow levelFlow) : base(levelFlow)
		{
		}

		public override void OnEnter(Reader activationParameters)
		{
			WorldLightManager.SetMode(WorldLightMode.Level);
			GameStateLevel stateLevel = GameStateLevel.Instance();

			if (stateLevel != null)
			{
				// The game stays paused while vehicles are created; OnUpdate lifts the pause once
				// the local lead's vehicle is valid.
				stateLevel.SetGamePaused(true, false);
			}

			// The pickup list is gathered once per entry, because OnLeave drops it and the next
			// entry queries the registry again.
			if(m_healthPickupObjects == null)
			{
				m_healthPickupObjects = new List<GameDesign.GDObject>(10);
				
				GameDesign.GDObjectRegistry.GetObjectsOfCategory(GameDesign.GDObjectCategory.HealthPickup, m_healthPickupObjects);
			}

			GameDesign.GDObjectStatus healthPickupActivationStatus;

			TutorialModule.ETutorialStage activeStage = TutorialModule.Instance().GetCurrentTutorialStageId();

			// Relies on the stage enum order: HaveFun (free play) and every later stage enable health pickups.
			if(activeStage >= TutorialModule.ETutorialStage.HaveFun)
			{
				healthPickupActivationStatus = GameDesign.GDObjectStatus.Active;
			}
			else
			{
				healthPickupActivationStatus = GameDesign.GDObjectStatus.Disabled;
			}

			int healthPickupCount = m_healthPickupObjects.Count;
			
			for(int healthPickupIndex = 0; healthPickupIndex < healthPickupCount; ++healthPickupIndex)
			{
				GameDesign.GDObject healthPickupObject = m_healthPickupObjects[healthPickupIndex];

				if(healthPickupObject != null)
				{
					GameDesign.GDContext healthPickupContext = healthPickupObject.Context;
					healthPickupObject.SetStatus(healthPickupActivationStatus, ref healthPickupContext);
				}
			}

			// Vehicle choices always come from the BattleSetup stage's properties, whatever the
			// current tutorial stage is.
			TutorialModule.ETutorialStage currentStageId = TutorialModule.ETutorialStage.BattleSetup;
			TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();
			var battleStageProps = tutorialProperties.GetStageProperties (currentStageId) as TutorialStagePropertiesBattleSetup;

			// create vehicles for the other entrants
			EntrantSystem entrantSystem = EntrantSystem.Instance();
			int entrantCount = entrantSystem.GetEntrantCount();
			int vehicleChoiceCount = battleStageProps.AiVehicleChoices.Length;

			for (int index = 0; index < entrantCount; ++index)
			{
				GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(index);

				// Entrants that already have a vehicle are skipped, so entering again does not
				// create a second one.
				if (entrant.Vehicle == null)
				{
					Persona entrantPersona = entrant.Persona;
					DAOLobby lobbyDao = entrantPersona.GetDAO<DAOLobby>();

					// create user vehicle if they are a player, otherwise AI vehicle
					GameDesign.GDObjectStatus creationStatus = GameDesign.GDObjectStatus.Disabled;
					VehicleChoice vehicleChoice = null;

					if (battleStageProps != null) {

						if (entrantPersona.IsLocalLead)
						{
							vehicleChoice = battleStageProps.PlayerVehicleChoice;
							// Only the local lead's vehicle is created Active; AI vehicles keep
							// the Disabled status set above.
							creationStatus = GameDesign.GDObjectStatus.Active;
						}
						else 
						{
							// Lobby index 1 maps to AI choice 0, and out-of-range indices clamp
							// into 0..count-1, e.g. lobby index 6 with 3 choices uses choice 2.
							int vehicleIndex = Engine.GenericUtils.Clamp(lobbyDao.LobbyIndex - 1, 0, vehicleChoiceCount - 1);
							vehicleChoice = battleStageProps.AiVehicleChoices [vehicleIndex];
						}
				
					}
				
					if(vehicleChoice != null)
					{
						VehicleSystem vehicleSystem = VehicleSystem.Instance();
					
						vehicleSystem.CreateVehicleForEntrant(entrant, vehicleChoice, creationStatus);
					}

				}
			}
		}
		
		public override void OnLeave()
		{
			base.OnLeave();

			// Clearing and dropping the list makes the next OnEnter rebuild it from the registry.
			m_healthPickupObjects.Clear();
			m_healthPickupObjects = null;
		}

		public override void OnUpdate()
		{
			// wait for all vehicles to have been created before we count down
			bool haveVehiclesBeenCreated = true;
			EntrantSystem entrantSystem = EntrantSystem.Instance();
			int entrantCount = entrantSystem.GetEntrantCount();

			for (int index = 0; index < entrantCount; ++index)
			{
				GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(index);

				// Only a missing or invalid vehicle belonging to the local lead holds back the
				// countdown; AI vehicles are not waited for.
				if (entrant.Vehicle == null || !entrant.Vehicle.IsValid )
				{
					if(entrant.Persona.IsLocalLead)
					{
						haveVehiclesBeenCreated = false;
					}
				}
			}
		
			if (haveVehiclesBeenCreated)
			{
				GameStateLevel stateLevel = GameStateLevel.Instance();

				if (stateLevel != null)
				{
					stateLevel.SetGamePaused(false, false);
				}

				m_levelFlow.RequestStateChange(ELevelFlowState.Intro);
			}
		}

		List<GameDesign.GDObject> m_healthPickupObjects;
	}
}

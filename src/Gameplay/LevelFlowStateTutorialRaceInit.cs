using GameDesign;
using System.Collections.Generic;
using Engine;
using Player;
using Rendering;
using Gameplay.Progression;

namespace Gameplay
{
	/// <summary>
	/// Init state for the tutorial race. It sets the nerf pickups for the current stage and creates
	/// vehicles for entrants the lobby did not spawn. It then waits until the needed vehicles exist
	/// before moving to Intro.
	/// </summary>
	public class LevelFlowStateTutorialRaceInit : LevelFlowState
	{
		public LevelFlowStateTutorialRaceInit (LevelFlow levelFlow) : base (levelFlow)
		{
		}
		public override void OnEnter (NetworkUtils.Reader activationParameters)
		{
			WorldLightManager.SetMode (WorldLightMode.Level);

			Tutorials.TutorialModule.ETutorialStage tutorialStage = Tutorials.TutorialModule.Instance ().GetCurrentTutorialStageId ();

			// Filled only on the first entry, so re-entering Init after a race restart reuses the
			// cached objects.
			if (m_nerfPickupObjects.Count == 0)
			{
				// Retreive nerf pickup caches
				GDObjectRegistry.GetObjectsOfCategory (GDObjectCategory.NerfPickup, m_nerfPickupObjects);
			}

			// Spawn nerf pickup caches only from RaceRestart (the race run again with weapons)
			GDObjectStatus nerPickupObjectsStatus = ( tutorialStage < Tutorials.TutorialModule.ETutorialStage.RaceRestart ) ? GDObjectStatus.Disabled : GDObjectStatus.Active;
			// This relies on ETutorialStage ordering: every stage that compares lower than
			// RaceRestart disables the pickups. Null entries are skipped.
			for (int iNerfObj = 0, nerfObjCount = m_nerfPickupObjects.Count; iNerfObj < nerfObjCount; ++iNerfObj)
			{
				GDObject nerfObject = m_nerfPickupObjects [iNerfObj];
				if (nerfObject != null)
				{
					GDContext context = nerfObject.Context;
					nerfObject.SetStatus (nerPickupObjectsStatus, ref context);
				}
			}

			// Vehicles are already spawned by the lobby

			// but we need to spawn them manually during the Tutorial Race because it isn't physically created into the level (=~ no lobby)
			{
				// Vehicle choices always come from the RaceSetup stage properties, whatever the
				// current stage is.
				Tutorials.TutorialModule.ETutorialStage tutorialRaceStageId = Tutorials.TutorialModule.ETutorialStage.RaceSetup;
				Tutorials.TutorialProperties tutorialProperties = Tutorials.TutorialModule.Instance().GetProperties();
				Tutorials.TutorialStagePropertiesRaceSetup raceSetup = tutorialProperties.GetStageProperties(tutorialRaceStageId) as Tutorials.TutorialStagePropertiesRaceSetup;

				EntrantSystem entrantSystem = EntrantSystem.Instance ();
				int entrantCount = entrantSystem.GetEntrantCount();
				int aiEntrantsCount = raceSetup.AiVehicleChoices.Length;
				for (int iEntrant = 0; iEntrant < entrantCount; ++iEntrant)
				{
					GDEntrantObject entrant = entrantSystem.GetEntrant (iEntrant);
					if (entrant.Vehicle == null)
					{
						// this entrant is not already spawned by the lobby, we ned to do it manually here
						Persona persona = entrant.Persona;
						DAOLobby daoLobby =  persona.GetDAO<DAOLobby>();
						// Only the local lead's vehicle is created Active; AI vehicles are created
						// Disabled.
						GDObjectStatus playerVehicleStatus = GDObjectStatus.Disabled;

						// set player's and ai's vehicle in the Tutorial Race
						VehicleChoice vehicleChoice = null;
						if (raceSetup != null)
						{
							if (persona.IsLocalLead)
							{
								vehicleChoice = raceSetup.PlayerVehicleChoice;
								playerVehicleStatus = GDObjectStatus.Active;
							}
							else
							{
								// LobbyIndex 1 maps to the first AI choice, and clamping reuses
								// the edge choices. With 3 choices, LobbyIndex 0 gives index 0 and
								// LobbyIndex 7 gives index 2.
								int dataIndex = daoLobby.LobbyIndex-1;
								dataIndex = GenericUtils.Clamp(dataIndex,0,aiEntrantsCount-1);
								vehicleChoice = raceSetup.AiVehicleChoices[dataIndex];
							}

						}
						if (vehicleChoice != null)
						{
							VehicleSystem.Instance().CreateVehicleForEntrant(entrant,vehicleChoice,playerVehicleStatus);
						}

					}
				}
			}
		}
		/// <summary>
		/// In RaceSetup only the local lead needs a valid vehicle. In every other stage all
		/// entrants need one before Intro is requested.
		/// </summary>
		public override void OnUpdate ()
		{
			bool validated = true;

			Tutorials.TutorialModule.ETutorialStage tutorialStage = Tutorials.TutorialModule.Instance ().GetCurrentTutorialStageId ();

			EntrantSystem entrantSystem = EntrantSystem.Instance ();
			for (int iEntrant = 0, entrantCount = entrantSystem.GetEntrantCount (); iEntrant < entrantCount; ++iEntrant)
			{
				GDEntrantObject entrant = entrantSystem.GetEntrant (iEntrant);
				if ((entrant.Vehicle == null) || !entrant.Vehicle.IsValid)
				{
					// if we are in RaceSetup and this is not the local player, than we have to create it
					if (tutorialStage != Tutorials.TutorialModule.ETutorialStage.RaceSetup || entrant.Persona.IsLocalLead)
						// if we are not in RaceSetup than we are waiting for a spawn on all the bikes
						validated = false;
				}
			}

			if (validated)
			{
				m_levelFlow.RequestStateChange (ELevelFlowState.Intro, null);
			}
		}

		private List<GDObject> m_nerfPickupObjects = new List<GDObject> (10);
	}
}

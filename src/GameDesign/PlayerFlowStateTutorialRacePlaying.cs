using UnityEngine;
using Gameplay;
using Tutorials;

namespace GameDesign
{
	/// <summary>
	/// Playing state for the tutorial race. It takes the lap target from the current tutorial stage
	/// and plays lap audio for the local lead player.
	/// </summary>
	public class PlayerFlowStateTutorialRacePlaying : PlayerFlowStateRacePlaying
	{
		TutorialProperties m_tutorialProperties;

		// cached so we don't need to keep calling GetGameplayComponent
		GDProgressComponent m_vehicleProgress;
		GDVehicleObject m_cachedVehicle;

		GDActionArray m_newLapActions;
		GDActionArray m_finalLapActions;

		public PlayerFlowStateTutorialRacePlaying(PlayerFlow playerFlow)
			: base(playerFlow)
		{
			// This default lap limit is kept unless the current stage supplies its own count.
			m_lapsToWin = LevelLoadingContext.Instance().LapLimit;
			m_tutorialProperties = TutorialModule.Instance().GetProperties();
		}

		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			m_displayWrongWayWarning = false;

			// need to get lap count for specific tutorial
			bool lapCountFound = false;
			TutorialModule.ETutorialStage currentStage = TutorialModule.Instance().GetCurrentTutorialStageId();

			// check the acceleration message stage
			TutorialProperties.TutorialStageProperties currentStageProperties = m_tutorialProperties.GetStageProperties(currentStage);
			var accelerationMessage = currentStageProperties as TutorialStagePropertiesAccelerationMessage;
			if (accelerationMessage != null)
			{
				// The acceleration message stage sets its own solo lap count.
				m_lapsToWin = accelerationMessage.SoloLapCount;
				lapCountFound = true;
			}

			//in the late bonus power up tutorial, race restart is the race we're in
			if (currentStage == TutorialModule.ETutorialStage.WeaponTutorial)
			{
				TutorialProperties.TutorialStageProperties raceStageProperties = m_tutorialProperties.GetStageProperties(TutorialModule.ETutorialStage.RaceRestart);
				var raceRestarts = raceStageProperties as TutorialStagePropertiesRaceRestart;
				if (raceRestarts != null)
				{
					// During WeaponTutorial the race runs on the RaceRestart stage's lap limit. If
					// both checks match, this one wins because it runs later.
					m_lapsToWin = raceRestarts.LapLimit;
					lapCountFound = true;
				}
			}

			if (!lapCountFound)
			{
				m_lapsToWin = LevelLoadingContext.Instance().LapLimit;
			}

			m_finalLapActions = m_tutorialProperties.GameModeAudioEvents.OnFinalLap;
			m_newLapActions = m_tutorialProperties.GameModeAudioEvents.OnNewLap;

			m_displayWrongWayWarning = false;

			var raceLevelFlow = LevelFlow.Instance() as LevelFlowTutorialRace;
			if (raceLevelFlow != null)
			{
				m_wrongWayResetProgressThreshold = raceLevelFlow.RaceProperties.WrongWayResetProgressThreshold;
				m_wrongWayWarningProgressThreshold = raceLevelFlow.RaceProperties.WrongWayWarningProgressThreshold;
			}

			// Make sure we have a vehicle
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				InitialiseVehicle(vehicle);
			}
		}

		public override void OnVehicleBecomesValid()
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				InitialiseVehicle(vehicle);
			}
		}

		public override void OnLeave()
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				vehicle.Modifications.DisableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
			}

			base.OnLeave();
		}

		/// <summary>
		/// Finishing requires FarthestLap to be greater than m_lapsToWin. For example, with 3 laps
		/// to win, the state finishes when FarthestLap reaches 4, meaning the third lap has been
		/// completed. A lap target of 0 or less never finishes by laps.
		/// </summary>
		public override void OnUpdate()
		{
			if (m_vehicleProgress != null)
			{
				int currentLap = m_vehicleProgress.FarthestLap;

				if (m_lapsToWin > 0 && currentLap > m_lapsToWin)
				{
					m_displayWrongWayWarning = false;
					m_playerFlow.RequestStateChange(EPlayerFlowState.Finished, null);
				}
				else 
				{
					// Lap audio and the wrong way warning only run for the local lead persona, so
					// they are not repeated for each entrant.
					if (m_entrant != null && m_entrant.Persona.IsLocalLead)
					{
						// On new lap notifications
						// Trigger a new lap message
						if (m_lapsLastFrame != currentLap && currentLap > 1)
						{
							// Trigger final lap message
							if (currentLap == m_lapsToWin)
							{
								GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.FinalLap, 0);
								if (m_finalLapActions != null)
								{
									GDContext context = m_cachedVehicle.Context;
									m_finalLapActions.Execute(ref context);
								}
							}
							else
							{
								if (m_newLapActions != null)
								{
									GDContext context = m_cachedVehicle.Context;
									m_newLapActions.Execute(ref context);
								}
							}
							m_lapsLastFrame = currentLap;
						}

						// Show the wrong way warning message if we need to
						UpdateWrongWayWarning(m_cachedVehicle, m_vehicleProgress);
					}
				}
			}
		}

		// Called when we have forced this player to complete early
		public override void OnRequestFinish(bool generateFakeScore)
		{
			m_displayWrongWayWarning = false;

			m_playerFlow.RequestStateChange(EPlayerFlowState.Finished, null);
		}

		/// <summary>
		/// Caches the vehicle and its progress component. OnUpdate does nothing until this has run.
		/// </summary>
		private void InitialiseVehicle(GDVehicleObject vehicle)
		{
			// Make sure we have the right components
			m_cachedVehicle = vehicle;
			m_vehicleProgress = vehicle.GetGameplayComponent<GDProgressComponent>();

			// Switch on the controls
			vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);

			// If this is the start of the race set the vehicle abilities to be enabled
			vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
		}
	}
}

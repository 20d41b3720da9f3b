using UnityEngine;
using Gameplay;
using Tutorials;

namespace GameDesign
{
	/// <summary>
	/// StartingBlocks state for the tutorial race. The vehicle is frozen with physics and vehicle
	/// collisions off until the level flow reaches Playing.
	/// </summary>
	public class PlayerFlowStateTutorialRaceStartingBlocks : PlayerFlowState
	{
		public PlayerFlowStateTutorialRaceStartingBlocks(PlayerFlow playerFlow)
			: base(playerFlow)
		{
		}
		public override bool IsTransitionControlledByOwner()
		{
			return false;
		}
		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			base.OnEnter(activationParameters);
			if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
			{
				InitialiseVehicle();
			}
		}
		public override void OnVehicleBecomesValid()
		{
			if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
			{
				InitialiseVehicle();
			}
		}
		public override void OnLeave()
		{
			// NPCs before RaceRestart keep physics disabled after leaving this state,
			// so they stay in place.
			if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
			{
				// Allow them to move as AI, unless from tutorial 4 (free-ranging-battle) onwards (which means we do use them)
				bool bCanMoveFreely = false;
				if (m_entrant.Persona.IsNPC)
				{
					TutorialModule.ETutorialStage currentStageId = TutorialModule.Instance().GetCurrentTutorialStageId();
					if (currentStageId >= TutorialModule.ETutorialStage.RaceRestart)
					{
						bCanMoveFreely = true;
					}
				}
				if (!m_entrant.Persona.IsNPC || bCanMoveFreely) // Human player or after our delay
				{
					m_entrant.Vehicle.Modifications.DisableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
					m_entrant.Vehicle.Modifications.DisableModification(GDModification.DisableVehicleToVehicleCollisions, m_playerFlow.PlayerFlowComponent);
				}
			}
		}

		public override void OnUpdate()
		{
			ELevelFlowState levelFlowState = LevelFlow.Instance().CurrentState;
			// This comparison relies on the order of ELevelFlowState, so every state from Playing
			// onward counts as started.
			if (levelFlowState >= ELevelFlowState.Playing)
			{
				TutorialModule.ETutorialStage currentStageId = TutorialModule.Instance().GetCurrentTutorialStageId();
				// From the FirstRaceFinished stage, no entrant moves on to Playing.
				if (currentStageId < TutorialModule.ETutorialStage.FirstRaceFinished)
				{
					// Uses the same stage check as OnLeave, so an NPC that is held here is the
					// same NPC that stays frozen.
					if (!m_entrant.Persona.IsNPC || currentStageId >= TutorialModule.ETutorialStage.RaceRestart)  // local human player, or AI that's past Tut4 (Foggy)
					{
						m_playerFlow.RequestStateChange(EPlayerFlowState.Playing, null);
					}
				}
			}
		}

		/// <summary>
		/// Called only after a valid vehicle has been confirmed.
		/// </summary>
		private void InitialiseVehicle()
		{
			// Vehicle no longer controllable
			m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);

			// V2V collisions are off so we can jump through the other cars
			m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableVehicleToVehicleCollisions, m_playerFlow.PlayerFlowComponent);

			// Reset progress
			m_entrant.Vehicle.GetGameplayComponent<GDProgressComponent>().ResetProgress();
		}
	}
}

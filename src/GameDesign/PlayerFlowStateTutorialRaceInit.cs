using UnityEngine;
using Gameplay;

namespace GameDesign
{
	/// <summary>
	/// Init state for the tutorial race. It resets the vehicle and holds it until the vehicle is
	/// valid, then moves on to StartingBlocks.
	/// </summary>
	public class PlayerFlowStateTutorialRaceInit : PlayerFlowState
	{
		public PlayerFlowStateTutorialRaceInit(PlayerFlow playerFlow)
			: base(playerFlow)
		{
		}
		public override bool IsTransitionControlledByOwner()
		{
			return false;
		}
		/// <summary>
		/// The vehicle may not be valid yet on entry. OnVehicleBecomesValid covers that case, so
		/// initialisation happens once the vehicle exists.
		/// </summary>
		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				InitialiseVehicle(vehicle);
			}
		}
		public override void OnVehicleBecomesValid()
		{
			base.OnVehicleBecomesValid();
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				InitialiseVehicle(vehicle);
			}
		}
		public override void OnUpdate()
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				m_playerFlow.RequestStateChange(EPlayerFlowState.StartingBlocks, null);
			}
		}

		/// <summary>
		/// Can run on both OnEnter and OnVehicleBecomesValid.
		/// </summary>
		private void InitialiseVehicle(GDVehicleObject vehicle)
		{
			// reset the vehicle to its initial position
			GDContext context = vehicle.Context;
			vehicle.ResetToInitialTransform(ref context);

			// Switch off the player controllable modification in case race is restarted from TutorialRaceFinished state where vehicle controls are enabled
			vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);

			// If we are an AI make sure we are set to be disabled until the start of the tutorial.
			if (m_entrant.Persona.IsNPC)
			{
				Tutorials.TutorialModule.ETutorialStage currentStageId = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();
				// NPCs stay disabled until the stage reaches RaceRestart, because this
				// check relies on the order of the stage enum. From that stage on they drive, but
				// with weapons off either way.
				if (currentStageId < Tutorials.TutorialModule.ETutorialStage.RaceRestart)
				{
					vehicle.VehicleAI.SetAIActive(false);
					vehicle.VehicleAI.WeaponsEnabled = false;
					vehicle.SetStatus(GDObjectStatus.Disabled, ref context);
				}
				else
				{
					vehicle.VehicleAI.SetAIActive(true);
					vehicle.VehicleAI.WeaponsEnabled = false;
					vehicle.SetStatus(GDObjectStatus.Active, ref context);
				}
			}
		}
	}
}

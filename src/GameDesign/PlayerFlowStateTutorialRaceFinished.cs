using Gameplay;
using Tutorials;

namespace GameDesign
{
	/// <summary>
	/// Finished state for the tutorial race. It tells the level flow that this entrant finished and
	/// hands the local human's vehicle to the AI.
	/// </summary>
	public class PlayerFlowStateTutorialRaceFinished : PlayerFlowStateDefaultFinished
	{
		public PlayerFlowStateTutorialRaceFinished(PlayerFlow playerFlow)
			: base(playerFlow)
		{
		}
		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			var raceLevelFlow = LevelFlow.Instance() as LevelFlowTutorialRace;
			raceLevelFlow.NotifyEntrantFinished(m_entrant);
			// Only a local, non-NPC entrant is switched to AI, so NPCs keep their own AI state and
			// remote vehicles are not driven from this machine.
			if (m_entrant.Vehicle != null && m_entrant.IsLocal && !m_entrant.Persona.IsNPC )
			{
				m_entrant.Vehicle.VehicleAI.SetAIControlled(true);
			}
		}
		/// <summary>
		/// Undoes the AI takeover from OnEnter under the same condition, so the player gets control
		/// back after a restart.
		/// </summary>
		public override void OnLeave()
		{
			if (m_entrant.Vehicle != null && m_entrant.IsLocal && !m_entrant.Persona.IsNPC )
			{
				m_entrant.Vehicle.VehicleAI.SetAIControlled(false);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			// Catch the end of the race if we have triggered a failure restart within this frame (this test introduced to catch the rare situation where the test executes before tutorial failure can change the stage)
			TutorialModule.ETutorialStage currentStage = TutorialModule.Instance().GetCurrentTutorialStageId();
			if (currentStage == TutorialModule.ETutorialStage.RaceRestart)
			{
				m_playerFlow.RequestStateChange(EPlayerFlowState.Init, null);
			}
		}
	}
}

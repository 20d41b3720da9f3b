/*
 * Drives the end of a tutorial race. On entry it asks every entrant's player flow to finish. Each
 * update then polls the tutorial module's current stage. The level flow moves to Outro when that
 * stage is BattleSetup, or back to Init when it is RaceRestart. In any other stage this state
 * keeps waiting.
 */
using GameDesign;
using Engine;

namespace Gameplay
{
	public class LevelFlowStateTutorialRaceFinishing : LevelFlowState
	{
		public LevelFlowStateTutorialRaceFinishing (LevelFlow levelFlow) : base (levelFlow)
		{
			m_tutorialModule = Tutorials.TutorialModule.Instance ();
		}

		public override void OnEnter (NetworkUtils.Reader activationParameters)
		{
			base.OnEnter (activationParameters);

			EntrantSystem entrantSystem = EntrantSystem.Instance ();
			int entrantCount = entrantSystem.GetEntrantCount ();

			// Make all entrants finish
			for (int iEntrant = 0; iEntrant < entrantCount; ++iEntrant)
			{
				GDEntrantObject entrant = entrantSystem.GetEntrant (iEntrant);
				// The same false argument is passed for every entrant, whether it is the local
				// lead or an AI.
				entrant.PlayerFlow.RequestFinish (false);
			}

		}

		public override void OnUpdate ()
		{
			if (ReadyForOutro ())
			{
				m_levelFlow.RequestStateChange (ELevelFlowState.Outro, null);
			}
			else if (ReadyForRaceRestart ())
			{
				m_levelFlow.RequestStateChange (ELevelFlowState.Init, null);
			}
		}
		private bool ReadyForOutro ()
		{
			bool validated = (m_tutorialModule.GetCurrentTutorialStageId () == Tutorials.TutorialModule.ETutorialStage.BattleSetup);
			return validated;

		}
		private bool ReadyForRaceRestart ()
		{
			bool validated = (m_tutorialModule.GetCurrentTutorialStageId () == Tutorials.TutorialModule.ETutorialStage.RaceRestart);
			return validated;
		}

		private Tutorials.TutorialModule m_tutorialModule;
	}
}

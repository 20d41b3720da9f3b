using GameDesign;

namespace Gameplay
{
	public class LevelFlowStateTutorialRacePlaying : LevelFlowState
	{
		public LevelFlowStateTutorialRacePlaying (LevelFlow levelFlow) : base (levelFlow)
		{
		}
	
		public override void OnUpdate ()
		{
			if (IsRaceFinished ())
			{
				m_levelFlow.RequestStateChange (ELevelFlowState.Finishing, null);
			}
		}

		/// <summary>
		/// Only the local lead decides; AI entrants are ignored. When there is no local lead
		/// entrant, the race counts as finished at once.
		/// </summary>
		private bool IsRaceFinished ()
		{
			bool finished = true;	// assume they're all finished until we detect otherwise

			// We only consider the local player
			GDEntrantObject localEntrant = EntrantSystem.Instance().LocalLeadEntrant;
			if (localEntrant != null && 
				localEntrant.PlayerFlow.CurrentState != EPlayerFlowState.Finished)
			{
				finished = false;
			}

			return finished;
		}
	}
}

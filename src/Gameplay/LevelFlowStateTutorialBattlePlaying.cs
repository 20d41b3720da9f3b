/*
 * Tutorial battle play state that requests Finishing once the local lead entrant's player flow
 * reaches Finished; with no local lead entrant it finishes immediately.
 */
using GameDesign;

namespace Gameplay
{
	public class LevelFlowStateTutorialBattlePlaying : LevelFlowState
	{
		public LevelFlowStateTutorialBattlePlaying(LevelFlow levelFlow) : base(levelFlow) {}

		public override void OnUpdate()
		{
			if ( IsBattleFinished() ) {
				m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
			} 
		}

		public bool IsBattleFinished()
		{
			bool result = true;
			
			GDEntrantObject entrantObj = EntrantSystem.Instance().LocalLeadEntrant;
			
			if (entrantObj != null && entrantObj.PlayerFlow.CurrentState != EPlayerFlowState.Finished)
			{
				result = false;
			}
						
			return result;
		}
	}
}

/*
 * Tutorial race outro state; it adds nothing to LevelFlowStateCommonOutro.
 */
using GameDesign;
using Player;
using Engine;

namespace Gameplay
{
	public class LevelFlowStateTutorialRaceOutro : LevelFlowStateCommonOutro
	{
		public LevelFlowStateTutorialRaceOutro (LevelFlow levelFlow) : base (levelFlow)
		{
		}
	}
}

/*
 * Finds the tutorial battle starting grid: the first VehicleSpawnGroupTutorialBattle in
 * m_spawnGroups flagged IsStartingGrid, or null. This parameterless overload sits beside the
 * team-based lookup inherited from SpawnSystemLogicBattle.
 */
using GameDesign;
using Player;

namespace Gameplay
{
	public class SpawnSystemLogicLocalTutorialBattle : SpawnSystemLogicBattle
	{
		public SpawnSystemLogicLocalTutorialBattle ()
		{
		}

		public VehicleSpawnGroup GetInitialSpawnGroup ()
		{
			VehicleSpawnGroup startingGrid = null;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups[iGroup];
				if ( spawnGroup is VehicleSpawnGroupTutorialBattle )
				{
					VehicleSpawnGroupTutorialBattle individualSpawnGroup = spawnGroup as VehicleSpawnGroupTutorialBattle;
					if (individualSpawnGroup != null && individualSpawnGroup.IsStartingGrid)
					{
						startingGrid = individualSpawnGroup;
						break;
					}
				}
			}
				
			return startingGrid;
		}
	}
}

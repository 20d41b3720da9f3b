/*
 * Finds the starting grid for local deathmatch: the first VehicleSpawnGroupLocalDeathmatch in
 * m_spawnGroups flagged IsStartingGrid, or null if there is none.
 */
using GameDesign;
using Player;

namespace Gameplay
{
	public class SpawnSystemLogicLocalDeathmatch : SpawnSystemLogic
	{
		public SpawnSystemLogicLocalDeathmatch ()
		{
		}

		public VehicleSpawnGroup GetInitialSpawnGroup ()
		{
			VehicleSpawnGroup startingGrid = null;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups[iGroup];
				// Groups of any other type are skipped even if they are starting grids.
				if ( spawnGroup is VehicleSpawnGroupLocalDeathmatch )
				{
					VehicleSpawnGroupLocalDeathmatch individualSpawnGroup = spawnGroup as VehicleSpawnGroupLocalDeathmatch;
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

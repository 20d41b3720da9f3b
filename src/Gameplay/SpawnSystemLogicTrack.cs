/*
 * Returns the first non-null spawn group flagged as a starting grid, whatever its type, or null if
 * none is found.
 */
using UnityEngine;
using GameDesign;
using Player;

namespace Gameplay
{
	public class SpawnSystemLogicTrack : SpawnSystemLogic
	{
		public SpawnSystemLogicTrack ()
		{
		}

		public VehicleSpawnGroup GetInitialSpawnGroup ()
		{
			VehicleSpawnGroup startingGrid = null;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups[iGroup];
				if ( spawnGroup != null && spawnGroup.IsStartingGrid )
				{
					startingGrid = spawnGroup;
					break;
				}
			}
				
			return startingGrid;
		}
	}
}

/*
 * Picks team spawn groups for battle modes. It scans the inherited m_spawnGroups list, considers
 * only VehicleSpawnGroupTeam entries matching the requested team affinity, and returns null when
 * none qualifies.
 */
using GameDesign;
using Player;

namespace Gameplay
{
	public class SpawnSystemLogicBattle : SpawnSystemLogic
	{
		public SpawnSystemLogicBattle ()
		{
		}

		/// <summary>
		/// Returns the first matching team group flagged as a starting grid.
		/// </summary>
		public VehicleSpawnGroupTeam GetInitialSpawnGroup (VehicleSpawnGroupTeam.ETeamAffinity teamAffinity)
		{
			VehicleSpawnGroupTeam startingGrid = null;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups[iGroup];
				if ( spawnGroup is VehicleSpawnGroupTeam )
				{
					VehicleSpawnGroupTeam teamSpawnGroup = spawnGroup as VehicleSpawnGroupTeam;
					if (teamSpawnGroup != null && teamSpawnGroup.TeamAffinity == teamAffinity && teamSpawnGroup.IsStartingGrid)
					{
						startingGrid = teamSpawnGroup;
						break;
					}
				}
			}
				
			return startingGrid;
		}

		/// <summary>
		/// The first non-starting-grid group of the team wins at once. Otherwise the last starting
		/// grid seen is kept. Example: [grid A, grid B] gives B, while [grid A, respawn C, respawn
		/// D] gives C.
		/// </summary>
		public VehicleSpawnGroupTeam GetTeamRespawnGroup (VehicleSpawnGroupTeam.ETeamAffinity teamAffinity)
		{
			VehicleSpawnGroupTeam respawnGroup = null;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups[iGroup];
				if ( spawnGroup is VehicleSpawnGroupTeam )
				{
					VehicleSpawnGroupTeam teamSpawnGroup = spawnGroup as VehicleSpawnGroupTeam;
					if (teamSpawnGroup != null && teamSpawnGroup.TeamAffinity == teamAffinity)
					{
						if (teamSpawnGroup.IsStartingGrid)
						{
							respawnGroup = teamSpawnGroup;
						}
						else
						{
							respawnGroup = teamSpawnGroup;
							break;
						}
					}
				}
			}
				
			return respawnGroup;
		}
	}
}

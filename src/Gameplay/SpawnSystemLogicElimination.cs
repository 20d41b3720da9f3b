/*
 * Chooses an elimination respawn point from the vehicle's track position. It converts that
 * position into track progress, then picks the elimination spawn group whose checkpoint lies the
 * shortest non-negative distance ahead. When no group qualifies, it falls back to the inherited
 * starting grid lookup.
 */
using UnityEngine;
using GameDesign;
using Player;
using Engine;

namespace Gameplay
{
	public class SpawnSystemLogicElimination : SpawnSystemLogicTrack
	{
		public SpawnSystemLogicElimination()
		{
		}

		public VehicleSpawnGroup GetNearestSpawnGroup(Vector3 trackPosition)
		{
			VehicleSpawnGroup bestSpawnGroup = null;

			float progress = 0.0f;
			float trackLength = 0.0f;
			TrackSpace trackSpace = TrackSpace.Instance ();
			if (trackSpace != null)
			{
				// If there is no TrackSpace instance, progress and trackLength both stay at 0.
				trackSpace.GetTrackSpaceDistanceExhaustive (trackPosition, out progress);
				trackLength = trackSpace.GetTrackLength ();
			}

			// The starting bound is the distance from progress to track distance zero, computed
			// with the same CenterAround call used for each group. A group must therefore lie
			// ahead and be closer than that bound, unless the bound itself is negative.
			float minimumDistanceAhead = float.MaxValue;
			float zeroDistance = 0.0f;
			float theoricalTrackDistance = FloatExtensions.CenterAround (zeroDistance, progress, trackLength);
			minimumDistanceAhead = theoricalTrackDistance - progress;

			int spawnGroupCount = m_spawnGroups.Count;
			for (int iGroup = 0; iGroup < spawnGroupCount; ++iGroup)
			{
				VehicleSpawnGroup spawnGroup = m_spawnGroups [iGroup];
				if (spawnGroup != null && spawnGroup is VehicleSpawnGroupElimination)
				{
					VehicleSpawnGroupElimination eliminationSpawnGroup = spawnGroup as VehicleSpawnGroupElimination;

					// Spawn group location is the position of some checkpoint on the circuit
					float spawnGroupDistance = FloatExtensions.CenterAround (eliminationSpawnGroup.TrackSpaceProgress, progress, trackLength);
					float distanceAhead = spawnGroupDistance - progress;

					// Groups behind the current progress are never chosen.
					if (distanceAhead >= 0.0f)
					{
						if (minimumDistanceAhead < 0.0f || distanceAhead < minimumDistanceAhead)
						{
							minimumDistanceAhead = distanceAhead;
							bestSpawnGroup = spawnGroup;
						}
					}
				}
			}

			// When no group passes, this returns GetInitialSpawnGroup from SpawnSystemLogicTrack,
			// which may itself be null.
			if (bestSpawnGroup == null)
			{
				bestSpawnGroup = GetInitialSpawnGroup ();
			}

			return bestSpawnGroup;
		}
	}
}

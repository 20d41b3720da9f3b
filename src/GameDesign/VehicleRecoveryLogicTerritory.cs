/*
 * Chooses where a territory-mode battle vehicle respawns. GetRespawnTransform starts from the
 * vehicle's initial position. When the territory level flow has a valid territory, it swaps in a
 * spawn point that SelectSpawnPoint picks near that territory. SelectSpawnPoint collects friendly
 * and neutral points within a distance band of the territory that no vehicle or deployable crowds,
 * also rejects neutral points with enemies nearby, and picks one at random.
 */
using UnityEngine;
using Engine;
using Gameplay;
using System.Collections.Generic;

namespace GameDesign
{
	internal class VehicleRecoveryLogicTerritory : VehicleRecoveryLogicBattle
	{
		// Temporary
		private List<VehicleSpawnPoint> m_validSpawnPointCache = new List<VehicleSpawnPoint>( 5 );
		/// <summary>
		/// Reused between queries and cleared before each one, like the spawn point list above.
		/// </summary>
		private List<GDObject> m_objectFinderCache = new List<GDObject>( 5 );
		/// <summary>
		/// The query sphere, whose position and radius are overwritten for each spawn point tested.
		/// </summary>
		private GDShape m_objectFinderShape = GDShape.CreateSphere( Vector3.zero, 0.0f );

		public VehicleRecoveryLogicTerritory() : base()
		{
		}

		protected override GenericTransform GetRespawnTransform()
		{
			GenericTransform transform = GenericTransform.Identity;

			GDVehicleObject vehicle = m_entrant.Vehicle;
			if ( vehicle != null && vehicle.IsValid )
			{
				transform = vehicle.InitialPosition;

				var territoryLevelFlow = LevelFlow.Instance() as LevelFlowTerritory;
				if( territoryLevelFlow != null && territoryLevelFlow.HasValidTerritory() )
				{
					var territoryTform = territoryLevelFlow.GetTerritoryTransform();

					var spawnPoint = SelectSpawnPoint( territoryTform, m_entrant.Team.ID );
					if( spawnPoint != null )
					{
						transform = spawnPoint.SpawnTransform;
					}
				}
				else
				{
					// Reached when there is no valid territory; the transform stays the vehicle's
					// initial position.
					Engine.DebugLog.Assert( false, "Recovery expects a SpawnSystemLogicBattle if this entrant's team has no supporting structures." );
				}
			}

			return transform;
		}

		private VehicleSpawnPoint SelectSpawnPoint( GenericTransform territoryPosition, TeamManager.TeamID friendlyTeamId )
		{
            float maxDistance = m_levelSpecificProperties.RecoveryProperties.MaxDistanceToTerritory;
            // Distances are compared squared to avoid square roots. For example, min 10 and max 50
            // keep a point 30 away, since 900 lies between 100 and 2500.
            float maxDistanceSqrd = maxDistance * maxDistance;
            float minDistance =  m_levelSpecificProperties.RecoveryProperties.MinDistanceToTerritory;
            float minDistanceSqrd = minDistance * minDistance;

            float minSpawnEnemyClearRadius = m_levelSpecificProperties.RecoveryProperties.MinSpawnEnemyClearRadius;
            float minSpawnFriendlyClearRadius = m_levelSpecificProperties.RecoveryProperties.MinSpawnFriendlyClearRadius;

			m_validSpawnPointCache.Clear();

			SpawnPointSystem spawnPointSystem = SpawnPointSystem.Instance();
			if( spawnPointSystem != null )
			{
				// Get available spawn points
				var spawnPointLogic = spawnPointSystem.GetCurrentLogic() as SpawnSystemLogicBattle;
				if( spawnPointLogic != null )
				{
					for( int groupId = 0, groupMax = spawnPointLogic.SpawnGroups.Count; groupId < groupMax; ++groupId )
					{
						var group = spawnPointLogic.SpawnGroups[groupId] as VehicleSpawnGroupTeam;
						// Relies on team ID values matching the affinity values numerically.
						var expectedAffinity = (VehicleSpawnGroupTeam.ETeamAffinity)friendlyTeamId;
						if( group.TeamAffinity == expectedAffinity || group.TeamAffinity == VehicleSpawnGroupTeam.ETeamAffinity.eNeutral )
						{
							bool isFriendlyPoint = group.TeamAffinity == expectedAffinity;

							for( int pointId = 0, pointMax = group.SpawnPointCount; pointId < pointMax; ++pointId )
							{
								var spawnPoint = group.GetSpawnPoint( pointId );

								var delta = spawnPoint.SpawnTransform.Position - territoryPosition.Position;
								var distanceSqrd = delta.sqrMagnitude;
								if( distanceSqrd > maxDistanceSqrd || distanceSqrd < minDistanceSqrd )
								{
									continue;
								}

								m_objectFinderCache.Clear();
								// The friendly clear radius rejects a point that has any vehicle
								// or deployable nearby, whatever its team.
								m_objectFinderShape.Radius = minSpawnFriendlyClearRadius;
								m_objectFinderShape.Position = spawnPoint.SpawnTransform.Position;
								GDObjectFinder.FindObjectsInShape( m_objectFinderCache, m_objectFinderShape, GDObjectType.Vehicle | GDObjectType.Deployable );
								if( m_objectFinderCache.Count > 0 )
								{
									continue;
								}

								// If we are spawning on a neutral point, the enemy cannot be too close
								if( !isFriendlyPoint )
								{
									m_objectFinderCache.Clear();
									// Keeps the sphere position set above and only changes its
									// radius to the enemy clear radius.
									m_objectFinderShape.Radius = minSpawnEnemyClearRadius;
									GDObjectFinder.FindObjectsInShape( m_objectFinderCache, m_objectFinderShape, GDObjectType.Vehicle | GDObjectType.Deployable );
									if( FoundValidEnemy( m_objectFinderCache, friendlyTeamId ) )
									{
										continue;
									}
								}

								m_validSpawnPointCache.Add( spawnPoint );
							}
						}
					}
				}
			}

			VehicleSpawnPoint selectedSpawnPoint = null;
			int validSpawnPointCount = m_validSpawnPointCache.Count;
			if( validSpawnPointCount > 0 )
			{
				// Unity's integer Random.Range excludes the upper bound, so any index from 0 to
				// count-1 can be picked; when no point is valid, null goes back and the caller
				// keeps its fallback transform.
				int selectedSpawnPointId = Random.Range( 0, validSpawnPointCount );
				selectedSpawnPoint = m_validSpawnPointCache[selectedSpawnPointId];
			}

			return selectedSpawnPoint;
		}

		/// <summary>
		/// Whether any of the objects found belongs to an entrant of another team than the given
		/// one; objects with no owner count as no one's.
		/// </summary>
		private bool FoundValidEnemy( List<GDObject> objects, TeamManager.TeamID friendlyTeamId )
		{
			for( int i = 0, count = objects.Count; i < count; ++i )
			{
				// Owners without a team are skipped as well.
				GDEntrantObject owner = objects[i].Context.Owner;
				if( owner != null && owner.Team != null && owner.Team.ID != friendlyTeamId )
				{
					return true;
				}
			}

			return false;
		}
	}
}

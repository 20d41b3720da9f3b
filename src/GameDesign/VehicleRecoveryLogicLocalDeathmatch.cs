using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Recovery for local deathmatch, where every player shares one screen: halfway through the
	/// respawn delay the vehicle's respawn point is chosen, the one furthest from the other
	/// vehicles, so the camera can take it into view before the vehicle appears there.
	/// </summary>
	public class VehicleRecoveryLogicLocalDeathmatch : VehicleRecoveryLogicBattle
	{
		private VehicleSpawnPoint m_chosenSpawnPoint;

		public VehicleRecoveryLogicLocalDeathmatch() : base()
		{
		}

		public bool SpawnPointChosen
		{
			get { return m_chosenSpawnPoint != null; }
		}

		public VehicleSpawnPoint ChosenSpawnPoint
		{
			get { return m_chosenSpawnPoint; }
		}

		public override void UpdateRecovery()
		{
			if (m_state == EState.RespawnDelay && m_chosenSpawnPoint == null && m_respawnCountdownTimer <= m_respawnCountdownTimerDuration * 0.5f)
			{
				m_chosenSpawnPoint = ChooseSpawnPoint();
			}

			base.UpdateRecovery();
		}

		protected override void HandleStateChange(EState previousState, EState newState)
		{
			if (newState == EState.RespawnDelay)
			{
				m_chosenSpawnPoint = null;
			}

			base.HandleStateChange(previousState, newState);

			if (newState == EState.Off)
			{
				m_chosenSpawnPoint = null;
			}
		}

		protected override GenericTransform GetRespawnTransform()
		{
			if (m_chosenSpawnPoint == null)
			{
				m_chosenSpawnPoint = ChooseSpawnPoint();
			}

			if (m_chosenSpawnPoint != null)
			{
				return m_chosenSpawnPoint.SpawnTransform;
			}

			GDVehicleObject vehicle = m_entrant.Vehicle;
			return vehicle != null && vehicle.IsValid ? vehicle.InitialPosition : GenericTransform.Identity;
		}

		/// <summary>
		/// The respawn point, of every local deathmatch group, whose nearest other live vehicle is
		/// furthest away; null when the level has none.
		/// </summary>
		private VehicleSpawnPoint ChooseSpawnPoint()
		{
			SpawnPointSystem spawnPointSystem = SpawnPointSystem.Instance();
			SpawnSystemLogic logic = spawnPointSystem != null ? spawnPointSystem.GetCurrentLogic() : null;
			if (logic == null)
			{
				return null;
			}

			VehicleSystem vehicleSystem = VehicleSystem.Instance();
			GDVehicleObject ownVehicle = m_entrant.Vehicle;

			VehicleSpawnPoint bestSpawnPoint = null;
			float bestDistanceSqrd = -1.0f;

			for (int groupId = 0, groupCount = logic.SpawnGroups.Count; groupId < groupCount; ++groupId)
			{
				var group = logic.SpawnGroups[groupId] as VehicleSpawnGroupLocalDeathmatch;
				if (group == null)
				{
					continue;
				}

				for (int pointId = 0, pointCount = group.GetRespawnPointCount(); pointId < pointCount; ++pointId)
				{
					VehicleSpawnPoint spawnPoint = group.GetRespawnPoint(pointId);
					if (spawnPoint == null)
					{
						continue;
					}

					Vector3 position = spawnPoint.SpawnTransform.Position;
					float nearestDistanceSqrd = float.MaxValue;
					for (int i = 0, vehicleCount = vehicleSystem.GetVehicleCount(); i < vehicleCount; ++i)
					{
						GDVehicleObject other = vehicleSystem.GetVehicle(i);
						if (other == null || other == ownVehicle || !other.IsValid || other.IsDestroyed)
						{
							continue;
						}
						nearestDistanceSqrd = Mathf.Min(nearestDistanceSqrd, (other.CachedPosition - position).sqrMagnitude);
					}

					if (nearestDistanceSqrd > bestDistanceSqrd)
					{
						bestDistanceSqrd = nearestDistanceSqrd;
						bestSpawnPoint = spawnPoint;
					}
				}
			}

			return bestSpawnPoint;
		}
	}
}

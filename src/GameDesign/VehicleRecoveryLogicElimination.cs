using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Recovery for elimination races: after the explosion time, with no respawn delay, the
	/// vehicle comes back on the elimination spawn group nearest ahead of where it was lost, on
	/// the entrant's own slot of that group, raised by the respawn height.
	/// </summary>
	public class VehicleRecoveryLogicElimination : VehicleRecoveryLogicBattle
	{
		protected Vector3 m_lostPosition;

		public VehicleRecoveryLogicElimination() : base()
		{
		}

		protected override bool HasRespawnDelay
		{
			get { return false; }
		}

		public override void StartRecovery(GDStatusChangeType statusChangeType)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				m_lostPosition = vehicle.CachedPosition;
			}

			base.StartRecovery(statusChangeType);
		}

		protected override float GetExplosionDuration()
		{
			return m_properties.Elimination.ExplosionDuration;
		}

		protected override GenericTransform GetRespawnTransform()
		{
			return GetSpawnPointTransform();
		}

		/// <summary>
		/// Where the vehicle comes back: its slot in the elimination spawn group nearest ahead of
		/// it (of where it was lost, while it is down), or where it first started when the level
		/// has no such group.
		/// </summary>
		public GenericTransform GetSpawnPointTransform()
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			GenericTransform transform = vehicle != null && vehicle.IsValid ? vehicle.InitialPosition : GenericTransform.Identity;
			Vector3 position = vehicle != null && vehicle.IsValid && !vehicle.IsDestroyed ? vehicle.CachedPosition : m_lostPosition;

			SpawnPointSystem spawnPointSystem = SpawnPointSystem.Instance();
			SpawnSystemLogicElimination logic = spawnPointSystem != null ? spawnPointSystem.GetCurrentLogic() as SpawnSystemLogicElimination : null;
			VehicleSpawnGroup group = logic != null ? logic.GetNearestSpawnGroup(position) : null;
			if (group != null && group.SpawnPointCount > 0)
			{
				int spawnIndex = m_entrant.Persona.GetDAO<Player.DAOLobby>().SpawnIndex;
				VehicleSpawnPoint spawnPoint = group.GetSpawnPoint(spawnIndex % group.SpawnPointCount);
				if (spawnPoint != null)
				{
					transform = spawnPoint.SpawnTransform;
					transform.Position += Vector3.up * m_properties.Elimination.RespawnHeight;
				}
			}

			return transform;
		}
	}
}

using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Recovery for elimination races: after the explosion time the vehicle comes back on the
	/// elimination spawn group nearest ahead of where it was lost, on the entrant's own slot of
	/// that group, raised by the respawn height.
	/// </summary>
	public class VehicleRecoveryLogicElimination : VehicleRecoveryLogic
	{
		protected RecoveryProperties m_properties;
		protected float m_countdownTimer = 0;
		protected Vector3 m_lostPosition;

		public VehicleRecoveryLogicElimination()
		{
		}

		public override float ExplodeCountdownTimer
		{
			get { return m_state == EState.Exploding ? m_countdownTimer : 0; }
		}

		public override float ExplodeCountdownTimerDuration
		{
			get { return m_properties.Elimination.ExplosionDuration; }
		}

		public override void Initialise(GDVehicleRecoveryComponent recoveryComponent, GDEntrantObject entrant)
		{
			base.Initialise(recoveryComponent, entrant);

			m_properties = GameAssetSystem.GetAsset<RecoveryProperties>();
		}

		public override void StartRecovery(GDStatusChangeType statusChangeType)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				var oldState = m_state;

				m_lostPosition = vehicle.CachedPosition;
				m_state = statusChangeType == GDStatusChangeType.InstantRespawn ? EState.Respawning : EState.Exploding;
				m_statusChangeType = statusChangeType;

				HandleStateChange(oldState, m_state);
			}
		}

		public override void UpdateRecovery()
		{
			if (m_recoveryComponent.IsLocallyControlled)
			{
				var oldState = m_state;

				switch (m_state)
				{
				case EState.Exploding:
					m_countdownTimer -= Time.deltaTime;
					if (m_countdownTimer <= 0)
					{
						m_state = EState.Respawning;
					}
					break;
				case EState.Respawning:
					m_state = EState.Off;
					break;
				}

				if (oldState != m_state)
				{
					HandleStateChange(oldState, m_state);
				}
			}
		}

		protected override void HandleStateChange(EState previousState, EState newState)
		{
			switch (newState)
			{
			case EState.Exploding:
				m_countdownTimer = m_properties.Elimination.ExplosionDuration;
				break;
			case EState.Respawning:
				TriggerRespawnAtTransform(GetSpawnPointTransform());
				break;
			}

			base.HandleStateChange(previousState, newState);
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

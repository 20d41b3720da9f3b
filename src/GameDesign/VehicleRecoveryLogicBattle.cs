using Engine;
using Gameplay;
using Gameplay.Progression;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Recovery for the battle modes: the wreck burns for the explosion time, then the entrant
	/// waits out the mode's respawn delay, then the vehicle comes back at a respawn point of its
	/// team, or as the vehicle the player picked in the meantime. While recovery is prevented
	/// (the player is choosing a vehicle) the delay does not run out.
	/// </summary>
	public class VehicleRecoveryLogicBattle : VehicleRecoveryLogic
	{
		protected RecoveryProperties m_properties;
		protected LevelPropertiesArena m_levelSpecificProperties;

		protected float m_countdownTimer = 0;
		protected float m_respawnCountdownTimer = 0;
		protected float m_respawnCountdownTimerDuration = 0;

		protected bool m_preventRecovery;
		protected VehicleChoice m_pendingVehicleChange;

		public VehicleRecoveryLogicBattle()
		{
		}

		public override bool IsRecoveryPrevented
		{
			get { return m_preventRecovery; }
		}

		public override VehicleChoice PendingVehicleChange
		{
			get { return m_pendingVehicleChange; }
		}

		public override float RespawnCountdownTimer
		{
			get { return m_state == EState.RespawnDelay ? m_respawnCountdownTimer : 0; }
		}

		public override float RespawnCountdownTimerDuration
		{
			get { return m_respawnCountdownTimerDuration; }
		}

		public override void Initialise(GDVehicleRecoveryComponent recoveryComponent, GDEntrantObject entrant)
		{
			base.Initialise(recoveryComponent, entrant);

			m_properties = GameAssetSystem.GetAsset<RecoveryProperties>();
			m_levelSpecificProperties = LevelManager.Instance().GetCurrentLevelProperties() as LevelPropertiesArena;
		}

		public override void SetPreventRecovery(bool preventRecovery)
		{
			m_preventRecovery = preventRecovery;
		}

		public override void SetPendingVehicleChange(VehicleChoice choice)
		{
			m_pendingVehicleChange = choice;
		}

		public override void StartRecovery(GDStatusChangeType statusChangeType)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				var oldState = m_state;

				// An instant respawn skips the explosion and the delay.
				m_state = statusChangeType == GDStatusChangeType.InstantRespawn ? EState.Respawning : EState.Exploding;
				m_statusChangeType = statusChangeType;

				HandleStateChange(oldState, m_state);
			}
		}

		public override void UpdateRecovery()
		{
			// Only the locally controlled copy runs the timers; the others follow its state.
			if (m_recoveryComponent.IsLocallyControlled)
			{
				var oldState = m_state;

				switch (m_state)
				{
				case EState.Exploding:
					m_countdownTimer -= Time.deltaTime;
					if (m_countdownTimer <= 0)
					{
						m_state = HasRespawnDelay ? EState.RespawnDelay : EState.Respawning;
					}
					break;
				case EState.RespawnDelay:
					m_respawnCountdownTimer -= Time.deltaTime;
					if (m_respawnCountdownTimer <= 0 && !m_preventRecovery)
					{
						m_state = EState.Respawning;
					}
					break;
				case EState.Respawning:
					// Off again on the next update, so the respawn runs once.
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
				m_countdownTimer = GetExplosionDuration();
				break;
			case EState.RespawnDelay:
				// A respawn duration set by the game's mutators wins over the mode's delay; zero
				// means it is not set.
				Gameplay.Mutator.MutatorType mutatorType = m_statusChangeType == GDStatusChangeType.OutOfBounds
					? Gameplay.Mutator.MutatorType.BattleRecoveryFallsRespawnDuration
					: Gameplay.Mutator.MutatorType.BattleRecoveryRespawnDuration;
				float respawnDurationMutatorValue = LevelLoadingContext.Instance().GetMutator(mutatorType);
				m_respawnCountdownTimerDuration = respawnDurationMutatorValue != 0
					? respawnDurationMutatorValue
					: m_properties.Battle.GetRecoveryDelay(LevelLoadingContext.Instance().GameMode);
				m_respawnCountdownTimer = m_respawnCountdownTimerDuration;
				break;
			case EState.Respawning:
				Respawn();
				break;
			}

			base.HandleStateChange(previousState, newState);
		}

		/// <summary>
		/// Whether the entrant waits out a respawn delay between the explosion and the respawn.
		/// </summary>
		protected virtual bool HasRespawnDelay
		{
			get { return true; }
		}

		/// <summary>
		/// How long the wreck burns: an explosion time set by the game's mutators, or the battle
		/// one.
		/// </summary>
		protected virtual float GetExplosionDuration()
		{
			Gameplay.Mutator.MutatorType mutatorType = m_statusChangeType == GDStatusChangeType.OutOfBounds
				? Gameplay.Mutator.MutatorType.BattleRecoveryFallsDuration
				: Gameplay.Mutator.MutatorType.BattleRecoveryExplosionDuration;
			float mutatorValue = LevelLoadingContext.Instance().GetMutator(mutatorType);
			return mutatorValue != 0 ? mutatorValue : m_properties.Battle.ExplosionDuration;
		}

		/// <summary>
		/// Brings the vehicle back where GetRespawnTransform says; a vehicle picked while it was
		/// down replaces the old one there.
		/// </summary>
		protected void Respawn()
		{
			GenericTransform transform = GetRespawnTransform();

			if (m_pendingVehicleChange != null)
			{
				VehicleChoice choice = m_pendingVehicleChange;
				m_pendingVehicleChange = null;
				VehicleSystem.Instance().CreateVehicleForEntrant(m_entrant, choice, GDObjectStatus.Active, transform);
			}
			else
			{
				TriggerRespawnAtTransform(transform);
			}
		}

		/// <summary>
		/// A random point of the team's respawn group, or where the vehicle first started when the
		/// level has none.
		/// </summary>
		protected virtual GenericTransform GetRespawnTransform()
		{
			GenericTransform transform = GenericTransform.Identity;

			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				transform = vehicle.InitialPosition;
			}

			SpawnPointSystem spawnPointSystem = SpawnPointSystem.Instance();
			SpawnSystemLogicBattle spawnPointLogic = spawnPointSystem != null ? spawnPointSystem.GetCurrentLogic() as SpawnSystemLogicBattle : null;
			if (spawnPointLogic != null)
			{
				VehicleSpawnGroupTeam group = spawnPointLogic.GetTeamRespawnGroup((VehicleSpawnGroupTeam.ETeamAffinity)m_entrant.Team.ID);
				if (group != null && group.SpawnPointCount > 0)
				{
					VehicleSpawnPoint spawnPoint = group.GetSpawnPoint(Random.Range(0, group.SpawnPointCount));
					if (spawnPoint != null)
					{
						transform = spawnPoint.SpawnTransform;
					}
				}
			}

			return transform;
		}
	}
}

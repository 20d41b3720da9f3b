/*
 * Runs a race vehicle's recovery as a small state machine of Off, Exploding and Respawning.
 * StartRecovery records the vehicle's track progress and enters Exploding, or Respawning for an
 * instant respawn. UpdateRecovery runs only on the locally controlling side, counting the
 * explosion timer down and advancing the state. Entering Exploding loads the timer from a level
 * mutator or the race properties. Entering Respawning puts the vehicle back on the track near the
 * recorded progress.
 */
using UnityEngine;
using System;

using Engine;
using Gameplay;

namespace GameDesign
{
	public class VehicleRecoveryLogicRace : VehicleRecoveryLogic
	{
		protected float m_recoveryProgress = 0;
		protected float m_countdownTimer = 0;

		protected RecoveryProperties m_properties;

		public VehicleRecoveryLogicRace()
		{
		}

		public override float ExplodeCountdownTimer
		{
			get { return m_state == EState.Exploding ? m_countdownTimer : 0; }
		}

		public override float ExplodeCountdownTimerDuration
		{
			get { return m_properties.Battle.ExplosionDuration; }
		}

		public override void Initialise( GDVehicleRecoveryComponent recoveryComponent, GDEntrantObject entrant )
		{
			base.Initialise( recoveryComponent, entrant );

			m_properties = Engine.GameAssetSystem.GetAsset<GameDesign.RecoveryProperties>();
		}

		public override void StartRecovery(GDStatusChangeType statusChangeType)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;

			if ( vehicle != null && vehicle.IsValid )
			{
				var oldState = m_state;

				GDProgressComponent progressComp = vehicle.GetGameplayComponent< GDProgressComponent >();
				// Without a progress component, the progress from the previous recovery is kept.
				if ( progressComp != null )
				{
					m_recoveryProgress = progressComp.Progress;
				}

				if( statusChangeType == GDStatusChangeType.InstantRespawn )
				{
					m_state = EState.Respawning;
				}
				else
				{
					m_state = EState.Exploding;
				}

				m_statusChangeType = statusChangeType;

				HandleStateChange( oldState, m_state);
			}
		}

		public override void UpdateRecovery()
		{
			if ( m_recoveryComponent.IsLocallyControlled )
			{
				var oldState = m_state;

				switch( m_state )
				{
				case EState.Off:
					break;
				case EState.Exploding:
					m_countdownTimer -= Time.deltaTime;
					if( m_countdownTimer <= 0 )
					{
                        // If the countdown ends after the entrant has finished, the vehicle is
                        // left off instead of respawned.
                        if (m_entrant.PlayerFlow != null && m_entrant.PlayerFlow.PlayerFlow != null && m_entrant.PlayerFlow.PlayerFlow.CurrentState == EPlayerFlowState.Finished)
                        {
                            m_state = EState.Off;
                        }
                        else
                        {
                            m_state = EState.Respawning;
                        }                            
					}
					break;
				// Respawning lasts a single update, because the respawn itself already happened in
				// HandleStateChange when this state was entered.
				case EState.Respawning:
					// This will be set to off, so that we only execute this once.
					m_state = EState.Off;

					break;
				}

				if( oldState != m_state )
				{
					HandleStateChange( oldState, m_state );
				}
			}
		}

		protected override void HandleStateChange( EState previousState, EState newState) 
		{
			switch( newState )
			{
			case EState.Off:
				break;
			case EState.Exploding:

				Gameplay.Mutator.MutatorType mutatorType = Gameplay.Mutator.MutatorType.RaceRecoveryExplosionDuration;
				// Falling out of bounds reads its own mutator. A mutator value of 0 counts as
				// unset and falls back to the race explosion duration.
				if (m_statusChangeType == GDStatusChangeType.OutOfBounds)
				{
					mutatorType = Gameplay.Mutator.MutatorType.RaceRecoveryFallsDuration;
				}

				float explosionTimerMutatorValue = LevelLoadingContext.Instance().GetMutator(mutatorType);
				if (explosionTimerMutatorValue != 0)
				{
					m_countdownTimer = explosionTimerMutatorValue;
				}
				else
				{
					m_countdownTimer = m_properties.Race.ExplosionDuration;
				}
				break;
			case EState.Respawning:
				float distance;

				var recoveryProgress = CalculateRespawnProgress( out distance );

				RespawnAtProgress( recoveryProgress );

				break;
			}

			base.HandleStateChange( previousState, newState );
		}

		/// <summary>
		/// Picks the track progress to respawn at and reports through the out value how far ahead
		/// of the recorded progress that is. Inside a reset-backwards zone the car returns to the
		/// recorded point, pulled back to the start of any no-reset zone covering it. Otherwise it
		/// goes LookAheadDistance ahead and is pushed to the end of any no-reset zone there.
		/// </summary>
		protected virtual float CalculateRespawnProgress( out float actualDistanceFromCurrent )
		{
			var trackSpaceSystem = TrackSpaceSystem.Instance();
			var trackSpace = trackSpaceSystem.GetTrackSpace();

			float zoneStart, zoneEnd;

			float recoveryProgress;
			// first check if the last checkpoint was a reset backwards
			if( trackSpace.IsInZone( m_recoveryProgress, TrackSpaceZoneType.ResetBackwards ) )
			{
				actualDistanceFromCurrent = 0.0f;
				recoveryProgress = m_recoveryProgress;

				// reset backwards and no reset can be in the zone. (water jump)
				if( trackSpace.IsInZone( recoveryProgress, TrackSpaceZoneType.NoReset, out zoneStart, out zoneEnd ) )
				{
					recoveryProgress  = zoneStart;
					actualDistanceFromCurrent = 0.0f;
				}
			}
			else
			{
				actualDistanceFromCurrent = m_properties.Race.LookAheadDistance;
				recoveryProgress = m_recoveryProgress + actualDistanceFromCurrent;

				if( trackSpace.IsInZone( recoveryProgress, TrackSpaceZoneType.NoReset, out zoneStart, out zoneEnd ) )
				{
					recoveryProgress = zoneEnd;
					// For example, recorded progress 100 with look-ahead 50 gives 150. Inside a
					// no-reset zone from 140 to 180 the result becomes 180 and the distance 80,
					// wrapped by the track length for zones ending past the lap start.
					actualDistanceFromCurrent = (recoveryProgress - m_recoveryProgress).Mod( trackSpace.GetTrackLength() );
				}
			}

			return recoveryProgress;
		}

		protected void RespawnAtProgress( float progress )
		{
			var trackSpaceSystem = TrackSpaceSystem.Instance();
			Engine.GenericTransform recoveryTransform = trackSpaceSystem.GetRespawnTransform( progress );
			// Lifts the track respawn point by RespawnHeight along world up before passing it to
			// TriggerRespawnAtTransform.
			recoveryTransform.Position += Vector3.up * m_properties.Race.RespawnHeight;

			TriggerRespawnAtTransform(recoveryTransform);
		}
	}
}

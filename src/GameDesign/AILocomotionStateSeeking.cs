using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
	//-------------------------------------------------------------------------
	public class AILocomotionStateSeeking : AILocomotionStateNavigating
	{
		//-------------------------------------------------------------------------
		private const float c_giveUpTime = 5f;				// AI gives up navigation of seeking, if it times out for this value.
		/// <summary>
		/// Weapons without targetting data use this range when picking the final waypoint radius.
		/// </summary>
		private const float c_defaultWeaponRange = 60f;
		private const float c_distanceInNumberOfVehicles = 2.5f;

		float m_lastSeenTargetTimer;
		/// <summary>
		/// float.MaxValue means no limit yet. The weapon loop can then only lower it.
		/// </summary>
		float m_targetRadius = float.MaxValue;
		bool m_ignoreVisualRange;

		//-------------------------------------------------------------------------
		public AILocomotionStateSeeking( VehicleAILogicBattle ai )
			:   base( ai )
		{
			InternalSetup( null, false, false, 0, false, null );
		}

		//-------------------------------------------------------------------------
		public float	EndWaypointRadius
		{
			get { return m_targetRadius; }
		}

		//-------------------------------------------------------------------------
		public void	Setup( GDObject target, bool ignoreVisualRange = false, bool revertToPreviousAIState = false, AIState previousAIState = null )
		{
			InternalSetup( target, ignoreVisualRange, false, 0f, revertToPreviousAIState, previousAIState );
		}

		//-------------------------------------------------------------------------
		public void	Setup( GDObject target, bool manuallySetFinalWaypointRadius, float finalWaypointRadius, bool ignoreVisualRange = false, bool revertToPreviousAIState = false, AIState previousAIState = null )
		{
			InternalSetup( target, ignoreVisualRange, manuallySetFinalWaypointRadius, finalWaypointRadius, revertToPreviousAIState, previousAIState );
		}

		//-------------------------------------------------------------------------
		private void InternalSetup( GDObject target, bool ignoreVisualRange, bool manuallySetFinalWaypointRadius, float finalWaypointRadius, bool revertToPreviousAIState, AIState previousAIState)
		{
			m_lastSeenTargetTimer				= 0f;
			m_targetRadius 						= float.MaxValue;
			NavigationSetup(0f, revertToPreviousAIState, previousAIState);

			if( target != null )
			{
				SetTarget( target, target.Position );
			}

			m_ignoreVisualRange = ignoreVisualRange;

			if( manuallySetFinalWaypointRadius )
			{
				m_targetRadius = finalWaypointRadius;
			}
			else
			{
				for( int i = 0; i < m_ai.Vehicle.Weapons.Length; ++i )
				{
					if( m_ai.Vehicle.Weapons[i] != null &&
						m_ai.Vehicle.Weapons[i].WeaponAsset != null &&
						m_ai.Vehicle.Weapons[i].WeaponAsset.Targetting != null )
					{
						// The test uses twice the shape length but stores only the single length.
						// A shape of 20 replaces the radius only when 40 is under it, and it
						// stores 20.
						if( m_ai.Vehicle.Weapons[i].WeaponAsset.Targetting.Shape.Length * 2 < m_targetRadius )
						{
							m_targetRadius = m_ai.Vehicle.Weapons[i].WeaponAsset.Targetting.Shape.Length;
						}
					}
					else if( c_defaultWeaponRange < m_targetRadius )
					{
						m_targetRadius = c_defaultWeaponRange;
					}
				}
			}
		}

		//-------------------------------------------------------------------------
		public override void Update()
		{
			// A missing target drops to idle before any other check, since everything below reads
			// TargetObject.
			if( TargetObject == null )
			{
				m_ai.LocStateIdle.Setup();
				m_ai.ChangeLocomotionState( m_ai.LocStateIdle );
				return;
			}

			// Re-checking avoidance and ignore rules is expensive, so it runs only on the frames
			// the manager picks for this AI.
			if( m_aiManager.ShouldDoFullUpdateThisFrame( m_ai ) )
			{
				if( TargetObject is GDVehicleObject && m_aiManager.ShouldVehicleBeAvoided( TargetObject as GDVehicleObject ) )
				{
					m_ai.LocStateIdle.Setup();
					m_ai.ChangeLocomotionState( m_ai.LocStateIdle );
					return;
				}
				else if( TargetObject is GDVehicleObject && m_aiManager.ShouldVehicleBeIgnored( TargetObject as GDVehicleObject ) )
				{
					GDVehicleObject veh = null;
					// Health-based picks come first, then time-based, then objective-based. The
					// first non-null one wins, and if all are null the current target stays.
					veh = AI.Potentials.GetBestNearbyVehicleHealthBasedPotential( m_ai.Vehicle, true );
					if( veh == null )
					{
						veh = AI.Potentials.GetBestNearbyEnemyTimeBasedPotential( m_ai.Vehicle );
					}
					if( veh == null )
					{
						veh = AI.Potentials.GetBestNearbyEnemyObjectiveBasedPotential( m_ai.Vehicle );
					}
					
					if( veh != null )
					{
						SetTarget( veh );
					}
				}
			}

			// Compares squared lengths, so there is no square root. Ignoring the visual range
			// counts the target as always in range.
			bool targetIsInRange = m_ignoreVisualRange || (TargetObject.CachedPosition - m_ai.Vehicle.CachedPosition).sqrMagnitude < m_ai.VisualRangeSqr;
			
			if( targetIsInRange )
			{
				// If we have reached the target, target has been destroyed, or target is a friendly that is already at max HP.
				// Then interrupt the current locomotion state and return to previous locomtion state
				GDVehicleObject targetVehicle = TargetObject as GDVehicleObject;
				if( TargetObject.IsDestroyed || 
					(AI.AIManager.IsVehicleAmbulance(m_ai.Vehicle) && 
					targetVehicle != null &&
					AI.AIManager.IsVehicleTeammate(m_ai.Vehicle,targetVehicle) &&
					AI.AIManager.IsVehicleAtMaxHealth(targetVehicle)))
				{
					base.OnNavigationComplete();
					return;
				}
				
				// The target position is refreshed only while it is seen. Out of range, the bot
				// heads for the last known position.
				SetTarget( TargetObject, TargetObject.CachedPosition );
				m_lastSeenTargetTimer = 0f;
			}
			else
			{
				// Counts only while unseen and resets on sighting, so 5 seconds of continuous loss
				// makes the bot give up.
				m_lastSeenTargetTimer += Time.deltaTime;
				if( m_lastSeenTargetTimer > c_giveUpTime || TargetObject.IsDestroyed )
				{
					// Gave up navigating to target
					base.OnNavigationComplete();
					return;
				}
			}

			base.Update();
		}

		//-------------------------------------------------------------------------
		public override void OnNavigationComplete()
		{
			// If we have reached the target, target has been destroyed, or target is a friendly that is already at max HP.
			// Then interrupt the current locomotion state and return to previous locomtion state
			GDVehicleObject targetVehicle = TargetObject as GDVehicleObject;
			// This block changes state and returns, so the steering below does not run on this
			// call.
			if( m_lastSeenTargetTimer > c_giveUpTime ||
				TargetObject.IsDestroyed || 
				(AI.AIManager.IsVehicleAmbulance(m_ai.Vehicle) && 
				targetVehicle != null &&
				AI.AIManager.IsVehicleTeammate(m_ai.Vehicle,targetVehicle) &&
				AI.AIManager.IsVehicleAtMaxHealth(targetVehicle)))
			{
				if( RevertToPreviousAIState )
				{
					m_ai.ReplaceLocomotionState( PreviousAIState );
				}
				else
				{
					m_ai.LocStateIdle.Setup();
					m_ai.ChangeLocomotionState( m_ai.LocStateIdle );
				}
				return;
			}

			// Calculate advanced, automatic Steering, Throttle and Brake values to get to target.
			var aiObj = m_ai.Vehicle.VehicleSetup.Handling.aiConfig;
			var targetRadius = m_targetRadius;
			var distanceSqr = (m_ai.Vehicle.CachedPosition - TargetLocation).sqrMagnitude;
			for( int i = 0; i < m_ai.Vehicle.Weapons.Length; i++ )
			{
				var weapon = AI.AIManager.WeaponsInfoForWeapon( m_ai.Vehicle, (uint)i );
				if( weapon != null && (weapon.FiringMethod & AI.VehicleWeaponInfo.EFiringMethod.Melee) == AI.VehicleWeaponInfo.EFiringMethod.Melee )
				{
					// Melee weapons bring the radius in by 20%, so a radius of 60 becomes 48. The
					// break stops it shrinking again for a second melee weapon.
					targetRadius *= 0.8f;
					break;
				}
			}

			// Calculate relative steering value
			Vector3 localPosition = m_ai.Vehicle.GetRigidBody().transform.InverseTransformPoint(TargetLocation);
			// relativeSteering in range of -1 to 1
			float relativeSteering = -(Mathf.Atan2(localPosition.x, localPosition.z) / Mathf.PI);
			// Atan2 over PI gives -1 to 1. A value of 0 means dead ahead and 1 means directly
			// behind, so 0.45 and above counts as behind.
			float relativeSteeringMagnitude = Mathf.Abs(relativeSteering);

			// Calculate relative throttle value
			// Rev faster when turning sharply. Rev slower when target is further away.
			var relativeThrottle = AI.AIManager.MapRange(relativeSteeringMagnitude, 0f, 0.4f, 0f, 1f);
			
			// Calculate relative distance value
			float relativeDistance = AI.AIManager.MapRange(distanceSqr, Mathf.Pow(m_ai.Vehicle.VehicleModel.CollisionMesh.bounds.size.z, 2), Mathf.Pow(targetRadius, 2), 1f, 0);

			// Apply Steering
			m_ai.Steering = Mathf.Clamp(relativeSteering * aiObj.steeringLinearity, -1, 1);
			// Near the target with it behind, flipping the steer suits driving in reverse.
			if( relativeDistance > 0.9f && relativeSteeringMagnitude > 0.45f )		// if target is behind us (relativeSteeringMagnitude>0.45f)...
			{
				m_ai.Steering = -m_ai.Steering;																			// multiply Steering by -1, so they go in reverse.
			}
			
			// Apply Throttle
			float throttle = Mathf.Clamp( relativeThrottle, aiObj.minThrottle, aiObj.maxThrottle );
			// At the target the distance value is 1, giving (throttle + 0.33) × 1. Far away it is
			// 0, giving (throttle + 1) × 0.5. Both are clamped to 0..1.
			m_ai.Throttle = Mathf.Clamp( throttle + (1f - relativeDistance / 1.5f), 0f, 1f) * AI.AIManager.MapRange(relativeDistance, 0f,1f,0.5f,1f);
			
			// If there is a wall behind us...
			Vector3 backwardsLocation = m_ai.Vehicle.CachedPosition + (-m_ai.Vehicle.CachedForward * m_ai.Vehicle.VehicleModel.CollisionMesh.bounds.size.magnitude * c_distanceInNumberOfVehicles);
			NavMeshHit hit;
			// Samples a point 2.5 vehicle lengths behind within 5 units. A navmesh hit there is
			// the only case where reversing is tried.
			NavMesh.SamplePosition( backwardsLocation, out hit, 5f, NavMesh.AllAreas );
			if( hit.hit )
			{
				// Apply Brake
				if( !m_ai.Vehicle.VehiclePhysics.VehicleSimulatonContext.m_reverseEngaged )
				{
					// pressing brake to go backwards - Reverse
					if( relativeDistance > 0.85f && relativeSteeringMagnitude < 0.2f )
					{
						// close enough and no need to steer
						m_ai.Brake = 0.6f;
						m_ai.Throttle = 0;
					}
					else
					{
						// else reverse back in the general direction of my target
						m_ai.Brake = Mathf.Clamp( (1.5f - relativeSteeringMagnitude) * (relativeDistance * 0.6f), 0, 1 );
					}
				}
				else
				{
					// reverse is active - press Throttle to go backwards
					if( relativeDistance > 0.85f && relativeSteeringMagnitude < 0.2f )
					{
						m_ai.Brake = 0.4f;
						m_ai.Throttle = 0;
					}
					else
					{
						m_ai.StopVehicle(false);
					}
				}
			}
			else
			{
				m_ai.StopVehicle(false);
			}


			// Snag Detection
			float movementDifferential = Mathf.Abs(m_ai.Brake - m_ai.Throttle);
			// A differential of 1 means full brake or full throttle alone. The de-snag runs only
			// for partial mixed inputs.
			if( m_ai.CheckIfStuck() && movementDifferential > 0.25f && movementDifferential < 1.0f )
			{
				// DeSnag!
				OnDeSnag();
			}
		}

		//-------------------------------------------------------------------------
		public override void GetDebugStateInfo(ref List<string> debugStrings)
		{
			base.GetDebugStateInfo( ref debugStrings );
			debugStrings.Add( "Last Seen Target: " + m_lastSeenTargetTimer );
		}
	}
}

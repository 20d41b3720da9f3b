/*
 * Makes a battle AI vehicle follow another vehicle until that vehicle reaches full HP, is lost or
 * destroyed, or 30 seconds of Update time pass. Setup hands the target to the inherited Supporting
 * setup at a fixed range. Each Update first checks these end conditions, then refreshes the
 * target, advances the timer and runs the Supporting follow logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
	public class AILocomotionStateSeekingToHealAlly : AILocomotionStateSupporting
	{
		private const float c_giveUpTime = 30f;
		
		/// <summary>
		/// Grows by the frame time on every Update that does not end the state, and is compared
		/// against c_giveUpTime.
		/// </summary>
		private float m_giveUpTimer = 0f;
		
		//-------------------------------------------------------------------------
		public AILocomotionStateSeekingToHealAlly( VehicleAILogicBattle ai )
			:   base( ai )
		{

		}
		
		//-------------------------------------------------------------------------
		public void Setup( GDVehicleObject targetPlayer )
		{
			SetTarget( targetPlayer );
			// The Supporting Setup stores the vehicle and computes an offset from it at the given
			// range.
			Setup( targetPlayer, AI.AIDefines.c_ctfSupportObjectiveCarrierRange, 0f );
		}
		
		//-------------------------------------------------------------------------
		public override void Update()
		{
			GDVehicleObject targetVehicle = TargetObject as GDVehicleObject;
			// Reaching full HP, losing the target, or timing out all end the heal. If the change
			// to idle is refused, the code falls through and keeps following a target that still exists.
			if( targetVehicle == null || 
				targetVehicle.IsDestroyed ||
				targetVehicle.VehicleHealth.CurrentHP >= targetVehicle.VehicleHealth.MaxHP ||
				m_giveUpTimer > c_giveUpTime )
			{
				m_ai.LocStateIdle.Setup();
				if( m_ai.ChangeLocomotionState( m_ai.LocStateIdle ) )
				{
					return;
				}
				if( targetVehicle == null )
				{
					return;
				}
			}

			// The base Update then overwrites this target with the offset point around the same
			// vehicle.
			SetTarget( targetVehicle, targetVehicle.transform.position );
			
			m_giveUpTimer += Time.deltaTime;
			
			base.Update();
		}
		
		//-------------------------------------------------------------------------
		public override void GetDebugStateInfo(ref List<string> debugStrings)
		{
			base.GetDebugStateInfo( ref debugStrings );
			debugStrings.Add( "Give up time: " + m_giveUpTimer );
		}
	}
}

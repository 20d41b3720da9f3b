using GameDesign;
using UnityEngine;

namespace AI
{
	// Helper functions to get the best solution for the given circumstance
	internal class Potentials
	{
		/// <summary>
		/// Holds at most one healing source: the vehicle or the pack, with the other null.
		/// </summary>
		public class HealingResult
		{
			GDVehicleObject								m_bestHealingVehicle;
			GDContraptionStateMachineObject				m_bestHealthPack;
			
			public HealingResult(GDVehicleObject bestHealingVehicle = null, GDContraptionStateMachineObject bestHealthPack = null)
			{
				m_bestHealingVehicle = bestHealingVehicle;
				m_bestHealthPack = bestHealthPack;
			}
			
			public GDVehicleObject BestHealingVehicle
			{
				get { return m_bestHealingVehicle; }
			}
			
			public GDContraptionStateMachineObject BestHealthPack
			{
				get { return m_bestHealthPack; }
			}
		}
		
	 	// Get the best healthpack
		public static GDContraptionStateMachineObject		GetBestHealthpackPotential(GDVehicleObject requestee)
		{
			return HealthPackPotential.CalculateBestHealthPack(requestee);
		}
		
		// Get the best healer
		public static GDVehicleObject						GetBestHealerPotential(GDVehicleObject requestee)
		{
			return HealingVehiclePotential.CalculateBestHealer(requestee);
		}
        
		// Get whichever is the better choice between healing from a healthpack or healing by teammate
		public static HealingResult							GetBestHealingPotential(GDVehicleObject requestee)
		{
			GDContraptionStateMachineObject bestHealthPack = HealthPackPotential.CalculateBestHealthPack(requestee);
			GDVehicleObject bestHealingVehicle = HealingVehiclePotential.CalculateBestHealer(requestee);
			
			// If we get both use whichever is closest
			if (bestHealingVehicle != null && bestHealthPack != null)
			{
				// A strict less-than means the pack wins when both are at the same distance.
				if ( (bestHealingVehicle.transform.position - requestee.transform.position).sqrMagnitude < (bestHealthPack.transform.position - requestee.transform.position).sqrMagnitude)
				{
					return new HealingResult(bestHealingVehicle, null);
				}
				else
				{
					return new HealingResult(null, bestHealthPack);
				}
			}
			// Otherwise use whichever we can
			if (bestHealingVehicle != null)
			{
				return new HealingResult(bestHealingVehicle, null);
			}
			if (bestHealthPack != null)
			{
				return new HealingResult(null, bestHealthPack);
			}
			
			// Otherwise we got neither
			return new HealingResult(null, null);
		}
		
		// Get the best victim health-based
		public static GDVehicleObject                    	GetBestNearbyVehicleHealthBasedPotential(GDVehicleObject requestee, bool enemyTeam = true)
		{
			return HealingVehiclePotential.CalculateBestNearbyVehicleHealthBased(requestee, enemyTeam);
		}
		
		// Get best waypoint
		public static Engine.AIWaypointComponent			GetWaypointPotential(GDVehicleObject requestee, Engine.AIWaypointComponent[] waypoints)
		{
			return WaypointPotential.CalculateWaypoint(requestee, waypoints);
		}

		// Get best victim from nearby entrants
		public static GDVehicleObject						GetBestNearbyEnemyTimeBasedPotential(GDVehicleObject requestee)
		{
			return NearbyEnemyPotential.CalculateBestNearbyEnemyTimerBased(requestee);
		}

		// Get objective carrier from nearby entrants
		public static GDVehicleObject						GetBestNearbyEnemyObjectiveBasedPotential(GDVehicleObject requestee)
		{
			return NearbyEnemyPotential.CalculateBestNearbyEnemyObjectiveBased(requestee);
		}
	}
}

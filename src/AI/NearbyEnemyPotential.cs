using GameDesign;
using UnityEngine;


namespace AI
{
	class NearbyEnemyPotential
	{
		public NearbyEnemyPotential()
		{
		}
		
		/// <summary>
		/// Among hostile, non-destroyed nearby vehicles, considers only those whose aggro timer has
		/// run past its SeekAfter threshold. Vehicles with no timer are never chosen.
		/// </summary>
		public static GDVehicleObject		CalculateBestNearbyEnemyTimerBased(GDVehicleObject requestee)
		{
			VehicleAILogicBattle logic = requestee.VehicleAI.AILogic as VehicleAILogicBattle;
			GDVehicleObject bestExistingTarget = null;
			
			AIManager manager = AIManager.Instance();
			
			int countNearbyPlayers = logic.NearbyPlayers.Count;
			for (int loop = 0 ; loop < countNearbyPlayers ; ++loop)
			{
				// Make sure we want to look at this entry
				VehicleWithDistance entry = logic.NearbyPlayers[loop];
					
				if (manager.ShouldVehicleBeAvoided(entry.vehicle))
					continue;
				else if (manager.ShouldVehicleBeIgnored(entry.vehicle))
					continue;
					
				// The && binds tighter than ||, so this reads: (no team and target alive) or (on a
				// team, target on another team and alive).
				if (logic.Vehicle.Team == null && entry.vehicle.IsDestroyed == false || (logic.Vehicle.Team != null && entry.vehicle.Team != logic.Vehicle.Team && entry.vehicle.IsDestroyed == false))
			    {
				    // Let's (try to) find the aggrotimer we have for this vehicle
				    VehicleAILogicBattle.AggroTimer aggroTimer = new VehicleAILogicBattle.AggroTimer();
				    bool aggroTimerFound = false;
				    int countAggroTimers = logic.AggroTimers.Count;
				    for (int i = 0 ; i < countAggroTimers ; ++i)
				    {
				    	VehicleAILogicBattle.AggroTimer testAggroTimer = logic.AggroTimers[i];
				    	// Timers are matched by unique id, and the first match wins.
				    	if (testAggroTimer.VehicleUniqueId == entry.vehicle.UniqueID)
				    	{
				    		aggroTimer = testAggroTimer;
				    		aggroTimerFound = true;
				    		break;
				    	}
				    }
				    
			    	// Found the timer, so if we're aggro for long enough (proper aggro state), hunt the enemy
			    	if (aggroTimerFound == true && aggroTimer.AggroCompleteTimer > aggroTimer.SeekAfter)
			    	{
						// This replaces the best target when the new entry is closer, so the
						// nearest qualifying enemy is returned.
						if (bestExistingTarget == null || (bestExistingTarget != null &&
						                             (bestExistingTarget.transform.position - requestee.transform.position).sqrMagnitude 
						                        > (entry.vehicle.transform.position - requestee.transform.position).sqrMagnitude))
						{
				        	bestExistingTarget = entry.vehicle;
				        }
			        }
		       }
	       }
	       return bestExistingTarget;
		}

		/// <summary>
		/// Returns the first hostile, non-destroyed nearby vehicle that carries the objective, in
		/// NearbyPlayers order, or null.
		/// </summary>
		public static GDVehicleObject		 CalculateBestNearbyEnemyObjectiveBased(GDVehicleObject requestee)
		{
			VehicleAILogicBattle		logic = requestee.VehicleAI.AILogic as VehicleAILogicBattle;
			AIManager					manager = AIManager.Instance();
			
			int countNearbyPlayers = logic.NearbyPlayers.Count;
			for (int loop = 0 ; loop < countNearbyPlayers ; ++loop)
			{
				// Make sure we want to look at this entry
				VehicleWithDistance entry = logic.NearbyPlayers[loop];
					
				if (manager.ShouldVehicleBeAvoided(entry.vehicle))
					continue;
				else if (manager.ShouldVehicleBeIgnored(entry.vehicle))
					continue;
					
				if (logic.Vehicle.Team == null && entry.vehicle.IsDestroyed == false || (logic.Vehicle.Team != null && entry.vehicle.Team != logic.Vehicle.Team && entry.vehicle.IsDestroyed == false))
			    {
			    	if (manager.IsVehicleCarryingObjective(entry.vehicle) == true)
			    	{
						return entry.vehicle;
			        }
		         }
	       }
	       return null;
		}
	}
}

using GameDesign;
using UnityEngine;
using System.Collections.Generic;


namespace AI
{
	// Determine if any of our team vehicles can heal us
	class HealingVehiclePotential
	{
		public HealingVehiclePotential()
		{
		}
		
		/// <summary>
		/// Returns the closest non-objective-carrying ambulance on the requestee's team, or null. A
		/// requestee with no team always gets null.
		/// </summary>
		public static GDVehicleObject		CalculateBestHealer(GDVehicleObject requestee)
		{
			GDVehicleObject 				bestHealingVehicle = null;
			
			if (requestee.Team != null)
			{
				AIManager manager = AIManager.Instance();
				List<GDVehicleObject> teamMembers = manager.GetTeamMembers(requestee.Team.ID, true);
				int countTeamMembers = teamMembers.Count;
				
				// Go through all the team members
				for (int teammate = 0 ; teammate < countTeamMembers ; ++teammate)
				{
					// If we're on a team and this team member is an Ambulance, if it's closer than the current result
					// return this result instead
					GDVehicleObject teamMember = teamMembers[teammate];
					Vector3 diff = teamMember.transform.position - requestee.transform.position;
					
				 	// Only an ambulance can heal; the requestee itself is excluded even if it is
				 	// an ambulance, and a teammate carrying the objective is left to its task.
				 	if (teamMember.VehicleAsset.name == AIDefines.s_vehicleAmbulance &&  teamMember.UniqueID != requestee.UniqueID && manager.IsVehicleCarryingObjective(teamMember) == false)
					{
						// Squared distances are compared so no square root is needed; on a tie the
						// earlier team member stays.
						if (bestHealingVehicle == null || diff.sqrMagnitude < (bestHealingVehicle.transform.position - requestee.transform.position).sqrMagnitude)
						{
							bestHealingVehicle = teamMember;
						}
					}
				}
			}
			
			return bestHealingVehicle;
		}
		
		/// <summary>
		/// Picks the nearby vehicle with the lowest current HP, among enemies when enemyTeam is
		/// true and among teammates otherwise. Returns null when nothing qualifies.
		/// </summary>
		public static GDVehicleObject		CalculateBestNearbyVehicleHealthBased(GDVehicleObject requestee, bool enemyTeam = true)
		{
			// Assumes the requestee runs battle logic; any other logic makes this cast null and
			// the next access throws.
			VehicleAILogicBattle logic = requestee.VehicleAI.AILogic as VehicleAILogicBattle;
			GDVehicleObject bestVictim = null;
			
			List<GDVehicleObject> vehiclesToBeAvoided = AIManager.Instance().VehiclesToBeAvoided;
			int countVehiclesToBeAvoided = vehiclesToBeAvoided.Count;
				
			int count = logic.NearbyPlayers.Count;
			for (int loop = 0 ; loop < count ; ++loop)
			{
				// Make sure we want to look at this entry
				VehicleWithDistance entry = logic.NearbyPlayers[loop];
				
				if (entry.vehicle == null || !entry.vehicle.IsValid || entry.vehicle.IsDestroyed)
					continue;
								    
				// A vehicle is skipped if it is in the manager's avoid list or the manager says to
				// ignore it; the ignore check only runs when the avoid list did not already match.
				bool ignore = false;
				for (int i = 0 ; i < countVehiclesToBeAvoided ; ++i)
				{
					if (entry.vehicle == vehiclesToBeAvoided[i])
						ignore = true;
				}
				if (ignore == false)
					ignore = AIManager.Instance().ShouldVehicleBeIgnored(entry.vehicle);
					
				if (ignore == true)
					continue;
					
				if (enemyTeam == true)
				{
					// If the team we're looking for is in the enemy team, check that the nearby player is an enemy
			        if (logic.Vehicle.Team == null || (logic.Vehicle.Team != null && entry.vehicle.Team != logic.Vehicle.Team))
			        {
						// If we have no best victim yet, or this one has less health, make them our victim
						if (bestVictim == null || entry.vehicle.VehicleHealth.CurrentHP < bestVictim.VehicleHealth.CurrentHP)
						{
				        	bestVictim = entry.vehicle;
				        }
			        }
		        }
		        else
		        {
					// If we're looking for our team mates check that our team matches
		         	if (logic.Vehicle.Team != null && entry.vehicle.Team == logic.Vehicle.Team)
			        {
						if (bestVictim == null || entry.vehicle.VehicleHealth.CurrentHP < bestVictim.VehicleHealth.CurrentHP)
						{
				        	bestVictim = entry.vehicle;
				        }
			        }
		        }
	       	}
	       	return bestVictim;
		}			
	}
}

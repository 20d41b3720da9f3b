using GameDesign;
using UnityEngine;
using System.Collections.Generic;


namespace AI
{
	// Determines the closest available health pack
	class HealthPackPotential
	{
		public HealthPackPotential()
		{
		}
		
		/// <summary>
		/// Returns the nearest pickup that is currently available, or null if none are.
		/// </summary>
		public static GDContraptionStateMachineObject CalculateBestHealthPack(GDVehicleObject requestee)
		{
			GDContraptionStateMachineObject bestHealthPack = null;
			
			// Go through all available potentials, determine which health pack is closest to us that can be collected by us
			List<GDContraptionStateMachineObject> healthPickups = AIManager.Instance().HealthPickups;
			
			int countHealthPickups = healthPickups.Count;
			for (int hp = 0 ; hp < countHealthPickups ; ++hp)
			{
				GDContraptionStateMachineObject testHealthPack = healthPickups[hp];
				
				// The pickup must both use the available state hash as its state machine's state
				// name hash and currently be in that state; a pickup that is respawning or using
				// another state machine is skipped.
				if (testHealthPack.GetStateMachineStateNameHash() == AIDefines.s_pickupAvailableStateHashed && testHealthPack.CurrentStateHash == AIDefines.s_pickupAvailableStateHashed)
				{
					Vector3 diff = testHealthPack.transform.position - requestee.transform.position; // Change in position

					// Squared distances avoid the square root; on a tie the earlier pickup in the
					// list is kept.
					if (bestHealthPack == null || diff.sqrMagnitude < (bestHealthPack.transform.position - requestee.transform.position).sqrMagnitude)
					{
						bestHealthPack = testHealthPack;
					}
				}
			}

			return bestHealthPack;
		}
	}
}

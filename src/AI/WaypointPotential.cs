using GameDesign;
using Engine;
using UnityEngine;
using System;


namespace AI
{
	// Determines the best waypoint to follow
	class WaypointPotential
	{
		public WaypointPotential()
		{
		}
		
		/// <summary>
		/// Weighted random choice that never repeats the last used waypoint. Returns null without
		/// battle logic, with a null or empty array, or when nothing is selectable.
		/// </summary>
		public static AIWaypointComponent	CalculateWaypoint(GDVehicleObject requestee, AIWaypointComponent[] waypoints)
		{
			VehicleAILogicBattle logic = requestee.VehicleAI.AILogic as VehicleAILogicBattle;
			if (logic == null) 
			{
				return null;
			}
			
			// Start Waypoint aspect
			AIWaypointComponent bestWaypoint = null;

			if (waypoints != null)
			{
				// Waypoints found
				if (waypoints.Length > 0)
				{
					// Waypoints in array
					float totalRange = 0.0f;
					int countWaypoints = waypoints.Length;
					for (int loop = 0 ; loop < countWaypoints ; ++loop)
					{
						AIWaypointComponent waypoint = waypoints[loop];
						
						if (logic.LastUsedWaypoint != null && logic.LastUsedWaypoint == waypoint)
						{
							continue;
						}
						// Example: weights 1, 3, 2 with the second as last used gives totalRange
						// 3.
						totalRange += waypoint.WaypointWeight;
					}

					// Choose a random number between min and max
					float chosenNumber = UnityEngine.Random.Range(0.0f, totalRange);
										
					// Walk the weights until the chosen number falls inside one of them
					for (int way = 0 ; way < countWaypoints ; ++way)
					{
						AIWaypointComponent waypoint = waypoints[way];
						
						if (logic.LastUsedWaypoint != null && logic.LastUsedWaypoint == waypoint)
						{
							continue;
						}
						
						// Example: weights 1 and 2 with chosenNumber 1.5; the first fails and
						// leaves 0.5, which falls inside the second.
						if (chosenNumber < waypoint.WaypointWeight)
						{
							// Well, this is the result now
							bestWaypoint = waypoint;
							break;
						}
						else
						{
							chosenNumber -= waypoint.WaypointWeight;
						}
					}
				}
			}
			
			// End waypoint aspect

			return bestWaypoint;
		}
		
		/// <summary>
		/// Ties in distance go to the higher weight, then to the lower index. Returns 0 for a null
		/// or empty array.
		/// </summary>
		private static int ClosestWaypointIndex(Vector3 position, AIWaypointComponent[] waypoints)
		{
			AIWaypointComponent closestWaypoint = null;
			int closestWaypointIndex = 0;

			if (waypoints != null)
			{
				if (waypoints.Length > 0)
				{
					closestWaypoint = waypoints[0];
					float closestSqrMagnitude = (position - waypoints[0].transform.position).sqrMagnitude;

					// Find the closest waypoint
					for (int closestWaypointSearch = 1 ; closestWaypointSearch < waypoints.Length ; ++closestWaypointSearch)
					{
						float sqrMagnitude = (position - waypoints[closestWaypointSearch].transform.position).sqrMagnitude;
						// If the distance is less than the current closest, or the distance is equal and the waypoint has a higher weight
						if ( (sqrMagnitude < closestSqrMagnitude) || ((sqrMagnitude == closestSqrMagnitude) && (waypoints[closestWaypointSearch].WaypointWeight > closestWaypoint.WaypointWeight)))
						{
							closestWaypointIndex = closestWaypointSearch;
							closestWaypoint = waypoints[closestWaypointSearch];
							closestSqrMagnitude = sqrMagnitude;
						}
					}
				}
			}
			return closestWaypointIndex;
		}
		
		public static AIWaypointComponent	FindClosestWaypoint(Vector3 position, AIWaypointComponent[] waypoints)
		{
			int closestIndex = WaypointPotential.ClosestWaypointIndex(position, waypoints);			
			// Throws for a null or empty array, because index 0 is returned for those.
			return waypoints[closestIndex];
		}
		
		/// <summary>
		/// Returns a copy one shorter than the input, without the waypoint closest to position and
		/// with the order kept.
		/// </summary>
		public static AIWaypointComponent[] GetWaypointsAndRemoveClosest(Vector3 position, AIWaypointComponent[] waypoints)
		{
			// Sized before the null check below, so a null array throws here and an empty array
			// throws on the negative length.
			AIWaypointComponent[] trimmedArray = new AIWaypointComponent[waypoints.Length - 1];
			
			// Find the waypoint to leave out
			int closestIndex = WaypointPotential.ClosestWaypointIndex(position, waypoints);

			if (waypoints != null)
			{
				if (waypoints.Length > 0)
				{
					int skips = 0;
				
					int countClosestWaypointSearch = waypoints.Length;
					for (int closestWaypointSearch = 0 ; closestWaypointSearch < countClosestWaypointSearch - 1 ; ++closestWaypointSearch)
					{
						if (closestWaypointSearch == closestIndex)
						{
							// Once the closest index is passed, every later source index is
							// shifted by one. Example: length 4 with closest 1 copies sources 0,
							// 2, 3.
							skips++;
						}
							
						trimmedArray[closestWaypointSearch] = waypoints[closestWaypointSearch + skips];
					}
				}
			}
			return trimmedArray;	
		}
	}
}

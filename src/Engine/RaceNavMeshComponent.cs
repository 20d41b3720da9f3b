/*
 * Trigger handler that passes only colliders whose GameObject has a GDVehicleObject with a
 * VehicleAI and an NPC persona. For those, it checks whether the AI logic is a VehicleAILogicRace
 * and returns early if it is not.
 */
using Engine;
using GameDesign;
using UnityEngine;
using System.Xml.Serialization;

namespace Engine
{
	public class RaceNavMeshComponent : MonoBehaviour
	{
		public RaceNavMeshComponent()
		{
		}

		public void Awake()
		{
		}

		public void OnTriggerEnter(Collider other)
		{
			GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
			if (vehicle && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC)
			{
				VehicleAILogicRace vehicleAILogicRace = vehicle.VehicleAI.AILogic as VehicleAILogicRace;
				if (vehicleAILogicRace == null)
				{
					return;
				}
			}
		}
	}
}

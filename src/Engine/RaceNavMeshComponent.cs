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

		/// <summary>
		/// Only NPC vehicles with race AI get past these checks, but nothing is done with them
		/// after.
		/// </summary>
		public void OnTriggerEnter(Collider other)
		{
			GDVehicleObject component = other.gameObject.GetComponent<GDVehicleObject>();
			if (component && component.VehicleAI && component.Entrant.Persona.IsNPC)
			{
				VehicleAILogicRace vehicleAILogicRace = component.VehicleAI.AILogic as VehicleAILogicRace;
				if (vehicleAILogicRace == null)
				{
					return;
				}
			}
		}
	}
}

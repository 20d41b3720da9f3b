/*
 * Pauses and resumes navigation for NPC vehicles driven by battle AI while they are inside this
 * trigger volume. On entry the vehicle's battle AI logic stops updating locomotion and is flagged
 * as on a platform. On exit the flag is cleared first and locomotion is switched back on. Vehicles
 * without AI, player-driven vehicles and AI logic of any other type are left unchanged.
 */
namespace Engine
{
    using GameDesign;
    using UnityEngine;

    public class AICatapultControllerComponent : MonoBehaviour
    {
        #region Public Methods

        public void OnTriggerEnter( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            // VehicleAI is tested with Unity's object truth check, but Entrant and Persona are
            // dereferenced directly, so any vehicle with AI must have both.
            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    vehicleAILogic.UpdateLocomotion = false;

                    vehicleAILogic.OnPlatform = true;
                }
            }
        }

        public void OnTriggerExit( Collider other )
        {
            GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
            if ( vehicle != null && vehicle.VehicleAI && vehicle.Entrant.Persona.IsNPC )
            {
                VehicleAILogicBattle vehicleAILogic = ( vehicle.VehicleAI.AILogic as VehicleAILogicBattle );
                if ( vehicleAILogic != null )
                {
                    vehicleAILogic.OnPlatform = false;

                    vehicleAILogic.UpdateLocomotion = true;
                }
            }
        }

        #endregion Public Methods
    }
}

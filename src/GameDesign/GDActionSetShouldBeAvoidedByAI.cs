/*
 * Adds the context's own vehicle to the AI manager's avoided vehicles, or removes it when
 * m_shouldBeAvoided is false.
 */
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionSetShouldBeAvoidedByAI : GDAction
    {
        [Tooltip("Whether the vehicle should be added or removed from the list of Vehicles to avoid")]
        [SerializeField]
        bool m_shouldBeAvoided = true;

        public GDActionSetShouldBeAvoidedByAI()
        {
        
        }

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            if (m_shouldBeAvoided)
            {
                // Self is cast with as, so an object that is not a vehicle reaches the AI manager
                // as null.
                AI.AIManager.Instance().SetupVehicleToBeAvoided(context.Self as GDVehicleObject);
            }
            else
            {
                AI.AIManager.Instance().RemoveVehicleFromAvoidedVehicles(context.Self as GDVehicleObject);
            }
        }
    }
}

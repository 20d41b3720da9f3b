/*
 * Adds the context's own vehicle to the AI manager's ignored vehicles, or removes it when
 * m_shouldBeIgnored is false.
 */
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public class GDActionSetShouldBeIgnoredByAI : GDAction
    {
        [Tooltip("Whether the vehicle should be added or removed from the list of Vehicles to ignore")]
        [SerializeField]
        bool m_shouldBeIgnored = true;

        public GDActionSetShouldBeIgnoredByAI()
        {
        
        }

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            if (m_shouldBeIgnored)
            {
                // Self is cast with as, so an object that is not a vehicle reaches the AI manager
                // as null.
                AI.AIManager.Instance().SetupVehicleToBeIgnored(context.Self as GDVehicleObject);
            }
            else
            {
                AI.AIManager.Instance().RemoveVehicleFromIgnoredVehicles(context.Self as GDVehicleObject);
            }
        }
    }
}

/*
 * Calls StopVehicle every frame and switches to the idle state as soon as StopVehicle returns
 * true; Setup does nothing.
 */
using UnityEngine;

namespace GameDesign {
    //-------------------------------------------------------------------------
    public class AILocomotionStateStop : AIState {

        //-------------------------------------------------------------------------
        public AILocomotionStateStop( VehicleAILogicBattle ai ) : base( ai ) {
        }

        //-------------------------------------------------------------------------
        public void Setup() {

        }

        //-------------------------------------------------------------------------
        public override void Update() {
            // While this returns false, the state stays active and calls it again on the next
            // Update.
            if( m_ai.StopVehicle() ) {
               
                m_ai.LocStateIdle.Setup();
                m_ai.ChangeLocomotionState( m_ai.LocStateIdle );
            }
        }
    }
}

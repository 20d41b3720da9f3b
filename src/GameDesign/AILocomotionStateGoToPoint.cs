using UnityEngine;


namespace GameDesign
{
	/// <summary>
	/// AI class for go to a specific location
	/// </summary>
    public class AILocomotionStateGoToPoint : AILocomotionStateNavigating
    {                
		/*********************************************************************/
		// Constants
		/*********************************************************************/
		#region Constants
		
		// Multiplies the cooldown when it is bumping the pad
		private const float c_cooldownMultiplier = 0.5f;
		#endregion
		
		
		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/
        public AILocomotionStateGoToPoint(VehicleAILogicBattle ai)
            : base(ai)           
        {            
            
        }

		/// <summary>
		/// Setup
		/// </summary>
		/// <param name="targetLocation"></param>
		/// <param name="newWaypointRadius"></param>
		/// <param name="sitAtDestinationTime"></param>
		/// <param name="revertToPreviousAIState"></param>
		/// <param name="previousState"></param>
        public void Setup(Vector3 targetLocation, float newWaypointRadius = 15.0f, float sitAtDestinationTime = 0.0f, bool revertToPreviousAIState = false, AIState previousState = null)
        {
            // Navigation setup runs before the target is set, and the radius is applied last, so
            // the settings from this call are the ones that take effect.
            NavigationSetup(sitAtDestinationTime, revertToPreviousAIState, previousState);
            
            SetTarget( null, targetLocation ); 
            
            WaypointRadius = newWaypointRadius;
        }

        public override void Enter()
        {
            base.Enter();                     
        } 

        public override void Update()
        {          
            base.Update();
        }		
    }
} // namespace GameDesign

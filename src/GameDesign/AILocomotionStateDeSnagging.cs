using System.Collections.Generic;

namespace GameDesign
{
	/// <summary>
	/// This class aims to solve the issue where an AI vehicle gets stuck by another AI.
	/// It takes the AI back to a previous at the expense of doing a reverse.
	/// </summary>
    public class AILocomotionStateDeSnagging : AIState
    {
		/*********************************************************************/
		// Constants
		/*********************************************************************/
		#region Constants
		
		private const float c_distanceInNumberOfVehicles = 2.5f;
		
		#endregion
		
		
		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/
        public AILocomotionStateDeSnagging(VehicleAILogicBattle ai)
            : base(ai)
        {            
        }
		
		/// <summary>
		/// Sets up the class. Reset the timer and set the previous AI state in order to go back to it.
		/// </summary>
		/// <param name="previousState"></param>
		/// <param name="reverseTime"></param>
		public void Setup(AIState previousState, float reverseTime = 0.5f)
		{
			// The timer counts down in seconds; at or below 0 the previous state is restored.
			m_reversingTimer = reverseTime;
			m_previousAIState = previousState;
		}
		
        public override void Update()
        {       
			// Calculate target reverse position
			UnityEngine.Vector3 reverseTargetLocation = m_ai.Vehicle.CachedPosition 
											+ (-m_ai.Vehicle.CachedForward * m_ai.Vehicle.VehicleModel.CollisionMesh.bounds.size.magnitude * c_distanceInNumberOfVehicles);			
			
			// Check to see if its not going to reverse off a cliff
			UnityEngine.NavMeshHit reverseClosestPointOnNavmesh;
			// Searches within 5 units across all areas (-1). A miss means there is no ground
			// behind, so the vehicle stops instead of reversing.
			UnityEngine.NavMesh.SamplePosition(reverseTargetLocation, out reverseClosestPointOnNavmesh, 5.0f, -1);
			
			// Theres navmesh, so reverse
			if(reverseClosestPointOnNavmesh.hit)
			{
				m_ai.Steering = 0.0f;
				if(m_reversingTimer > 0.0f)
				{
					m_reversingTimer -= UnityEngine.Time.deltaTime;
					
					m_ai.Throttle = 0.0f;
					// The vehicle reverses through full brake with no throttle, and steering is
					// held straight.
					m_ai.Brake = 1.0f;
				}
				else
				{
					m_ai.Throttle = 0.0f;
					m_ai.Brake = 0.0f;
					
					// Controls are zeroed before handing back so the previous state starts without
					// leftover braking.
					m_ai.ReplaceLocomotionState(m_previousAIState);
				}
			}
			else // Don't reverse, just stop for the reverse time, then revert back to last state
			{
				m_ai.StopVehicle();
				
				if(m_reversingTimer > 0.0f)
				{
					m_reversingTimer -= UnityEngine.Time.deltaTime;
				}
				else
				{
					m_ai.ReplaceLocomotionState(m_previousAIState);
				}
			}
        }

        public override void GetDebugStateInfo(ref List<string> debugStrings)
        {
            base.GetDebugStateInfo(ref debugStrings);
            debugStrings.Add("Reversing timer: " + m_reversingTimer);
        }
		
		/*********************************************************************/
		// Private Member Vairables 
		/*********************************************************************/
		float m_reversingTimer;
    }
} // namespace GameDesign

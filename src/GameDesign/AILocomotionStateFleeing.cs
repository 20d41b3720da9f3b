using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// AI locomotion state for fleeing
    /// </summary>
    public class AILocomotionStateFleeing : AILocomotionStateNavigating
    {		
		/*********************************************************************/
		// Constants
		/*********************************************************************/
		#region Constants
		
		private const float c_fleeRange = 100.0f;
		#endregion
		
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ai"></param>
        public AILocomotionStateFleeing(VehicleAILogicBattle ai)
            : base(ai)
        {            
        }

        /// <summary>
        /// Setup
        /// </summary>
        /// <param name="previousState"></param>
        /// <param name="canStateBeOverwritten"></param>
        public void Setup(AIState previousState, bool canStateBeOverwritten = true)
        {            
			// With no explicit source, the flee target follows the current or last aggressor.
			InternalSetup(previousState, null, canStateBeOverwritten);
        }
		
		/// <summary>
		/// Setup
		/// </summary>
		/// <param name="previousState"></param>
		/// <param name="fleeingFrom"></param>
		/// <param name="canStateBeOverwritten"></param>
        public void Setup(AIState previousState, GDObject fleeingFrom, bool canStateBeOverwritten = true )
        {            
			InternalSetup(previousState, fleeingFrom, canStateBeOverwritten );
        }
				
		/// <summary>
		/// Gets what the ai is fleeing from
		/// </summary>
		public GDObject FleeingFrom
		{
			get { return m_fleeingFrom; }
		}

        /// <summary>
        /// Update fleeing adjusting the heading to the current aggressor
        /// </summary>
        public override void Update()
        {
            CalculateTargetLocation();
            base.Update();
		}
		
		
		/*********************************************************************/
		// Private Methods 
		/*********************************************************************/
		/// <summary>
		/// Internal setup of variables
		/// </summary>
		/// <param name="previousState"></param>
		/// <param name="fleeingFrom"></param>
		/// <param name="canStateBeOverwritten"></param>
		private void InternalSetup(AIState previousState, GDObject fleeingFrom, bool canStateBeOverwritten)
		{
			m_previousAIState = previousState;            
			m_fleeingFrom = fleeingFrom;			
			m_canStateBeOverwritten = canStateBeOverwritten;
		}

		/// <summary>
		/// Calculates where the AI is going to flee to
		/// </summary>
		private void CalculateTargetLocation()
		{			
			// Prefers the current aggressor and falls back to the last one.
			GDObject aggressor = m_ai.Vehicle.Context.CurrentAggressor != null ? m_ai.Vehicle.Context.CurrentAggressor : m_ai.Vehicle.Context.LastAggressor;			
			
			// An explicit flee source takes priority. Otherwise the aggressor must be a live
			// vehicle and this vehicle must be alive.
			if((m_fleeingFrom || (aggressor != null && (!aggressor.IsDestroyed && !m_ai.Vehicle.IsDestroyed && aggressor is GDVehicleObject)))) 
			{
				Vector3 position = m_ai.Vehicle.GetRigidBody().position;
				
				Vector3 aggressorPosition = m_fleeingFrom != null ? m_fleeingFrom.transform.position : aggressor.GetRigidBody().position;				
				Vector3 fleeDirection = aggressorPosition - position;
				// Example: an aggressor 10 units east puts the flee point 100 units west, whatever
				// the distance to the aggressor.
				Vector3 fleeLocation = position - fleeDirection.normalized * c_fleeRange;
				
				DebugDrawFleeLocation(fleeLocation);
				
				// The waypoint closest to the aggressor is excluded, so the vehicle does not flee
				// toward it.
				Engine.AIWaypointComponent waypoint = AI.WaypointPotential.FindClosestWaypoint(fleeLocation, 
                                                                                           AI.WaypointPotential.GetWaypointsAndRemoveClosest(aggressorPosition, m_aiManager.WaypointsSorted));
				if(waypoint != null) 
				{                                                         	
					SetTarget( null, waypoint.transform.position ); 
				}
				else
				{
					// If no waypoint is found, it falls back to the general waypoint choice.
					SetTarget( null, AI.WaypointPotential.CalculateWaypoint( m_ai.Vehicle, m_aiManager.WaypointsSorted ).transform.position ); 
				}
			}
			else
			{
				SetTarget( null, AI.WaypointPotential.CalculateWaypoint( m_ai.Vehicle, m_aiManager.WaypointsSorted ).transform.position );
			}
		}
		
		/// <summary>
		/// Debug draww the flee location
		/// </summary>
		/// <param name="position"></param>
		public void DebugDrawFleeLocation(Vector3 position)
		{
		}

        private GDObject m_fleeingFrom;		
    }
} // namespace GameDesign

using UnityEngine;

using AI;

namespace GameDesign
{
	/// <summary>
	/// AI class for AI running around a territory
	/// </summary>
    public class AILocomotionStateCapturingTerritory : AILocomotionStateNavigating
    {
		/*********************************************************************/
		// Constants
		/*********************************************************************/
		#region Constants
		
		private const float c_idleTime = 2.0f;
		
		// Chance of idling instead of moving to a new point
		private const float c_idleChance = 0.1f;
		
		// Distance to search for navmesh around the target point
		private const float c_navmeshQueryDistance = 60.0f;
		#endregion
		
		
		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/		
        public AILocomotionStateCapturingTerritory(VehicleAILogicBattle ai)
            : base(ai)
            
        {            
        }
		
		/// <summary>
		/// The next position within the territory to move to
		/// </summary>
		public Vector3 LocalTargetPosition
        {
            get { return m_localTargetLocation; }
            set { m_localTargetLocation = value;    }
        }
		
		/// <summary>
		/// Setup the class, reset variables
		/// </summary>
		public void Setup()		
		{
			m_localTargetLocation = Vector3.zero;
		}
		
		/// <summary>
		/// When the vehicle becomes active
		/// </summary>
		public override void Enter()
		{
			base.Enter();
			
			UpdateDestination(true);	
		}
		
		/// <summary>
		/// Update the vehicle
		/// </summary>
		public override void Update()
		{			
			GDContraptionTerritory activeTerritory = m_aiManager.ActiveTerritory;
			
			if (activeTerritory != null)
			{
				// The local target is converted to world space every frame, then snapped to the
				// nearest navmesh within 60 units.
				SetTarget(null, activeTerritory.transform.TransformPoint(m_localTargetLocation));
				NavMeshHit hit = GeneralPurposeNavMeshHit;
				
				AI.AIManager.SearchForNavmeshFromLocation(TargetLocation, out hit, c_navmeshQueryDistance);

				if (hit.hit)
				{
					// The snapped point is stored back in local space, so later frames start from
					// a reachable position.
					m_localTargetLocation = activeTerritory.transform.InverseTransformPoint(hit.position);
				}
			}
			
			base.Update();
		}
		
		/// <summary>
		/// Vehicle has reached its local target
		/// </summary>
		public override void OnNavigationComplete()
		{
			if(OffMeshLinksToIgnore.Count > 0)
			{
				OffMeshLinksToIgnore.Clear();
			}
			// Clears the off-mesh links that were ignored on the previous leg before choosing the
			// next point.
			UpdateDestination();
        }
		
		/// <summary>
		/// Update the next target
		/// </summary>
		/// <param name="forceGetPointInTerritory">If true, a new target will be requested alway, else a random chance is picked</param>
		public void UpdateDestination(bool forceGetPointInTerritory = false)
		{
			// Each completed leg has a 10% chance of a 2-second idle instead of a new point. Enter
			// always forces a new point.
			if(forceGetPointInTerritory || Random.value > c_idleChance)
			{
				// The point is requested through the blackboard rather than picked here.
				m_aiManager.Blackboard.PostRequest( m_ai.Vehicle, AI.Blackboard.ERequestType.PointInTerritory );
			}
			else
			{
				m_ai.LocStateIdle.Setup(c_idleTime);
				m_ai.ChangeLocomotionState(m_ai.LocStateIdle);
			}
		}
				
				
		/*********************************************************************/
		// Private Member Vairables 
		/*********************************************************************/
		private Vector3 m_localTargetLocation;	
    }
} // namespace GameDesign

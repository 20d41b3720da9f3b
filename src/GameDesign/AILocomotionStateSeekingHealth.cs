using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    //-------------------------------------------------------------------------
    ///For critical health, use first aid kit or healing pads
    public class AILocomotionStateSeekingHealth : AILocomotionStateNavigating
    {
        //-------------------------------------------------------------------------
        private const float c_maxDistanceToPickupSquared = 40000f;
        /// <summary>
        /// The target HP is a random 50 to 90 percent of max, so bots don't all leave pickups at
        /// the same health.
        /// </summary>
        private const float c_minTargetHealthPercentage = 50f;
        private const float c_maxTargetHealthPercentage = 90f;

        private GDContraptionStateMachineObject m_targetPickup = null;
        private float m_HPToAchieve;

        private NavMeshHit m_generalNavMeshHit = new NavMeshHit();
        /// <summary>
        /// Both lists are pre-sized and reused on every search to avoid allocation.
        /// </summary>
        private List<GDContraptionStateMachineObject> m_nearbyHealthPickups = new List<GDContraptionStateMachineObject>(32); // Set this to whatever our max might ever be, so we territory doesn't need to get re-allocated in the future.
        private List<GDContraptionStateMachineObject> m_avaliableHealthPickups = new List<GDContraptionStateMachineObject>(32); // Set this to whatever our max might ever be, so we territory doesn't need to get re-allocated in the future.
        private NavMeshPath m_tempNavMeshPath = new NavMeshPath();

        //-------------------------------------------------------------------------
        public AILocomotionStateSeekingHealth( VehicleAILogicBattle ai )
            : base( ai )
        {
        }

        //-------------------------------------------------------------------------
        public void Setup( AIState previousState)
        {
            m_targetPickup = null;

            // Reverting to another health seek would loop, so idle is used as the state to return
            // to.
            if (previousState is AILocomotionStateSeekingHealth)
            {
                UnityEngine.Debug.Log ("Was performing LocStateSeekingHealth::Setup while previous state was LocStateSeekingHealth. Making previous state Idle.");

                m_ai.LocStateIdle.Setup();

                previousState = m_ai.LocStateIdle;
            }

			// Half of the default radius, so repeated Setup calls don't shrink it further.
			WaypointRadius = DefaultWaypointRadius / 2.0f; // bring this into line with the waypoint radius of the target object
            RevertToPreviousAIState = true;
            PreviousAIState = previousState;
            // Locks the state so others can't overwrite it until health is reached.
            CanStateBeOverwritten = false;
            GetBestHealingOption();

            // With 200 max HP and a roll of 75, the target is 2 × 75 = 150.
            m_HPToAchieve = (m_ai.Vehicle.VehicleHealth.MaxHP / 100f) * Random.Range( c_minTargetHealthPercentage, c_maxTargetHealthPercentage );
        }

        //-------------------------------------------------------------------------
        public override void Update()
        {
            if( m_ai.Vehicle.IsDestroyed )
            {
                // need to get out of here - our vehicle has been destroyed during navigation
                m_ai.LocStateIdle.Setup();
                if( m_ai.ChangeLocomotionState( m_ai.LocStateIdle ) )
                {
                    return;
                }
            }
            else if( m_ai.Vehicle.VehicleHealth.CurrentHP > m_HPToAchieve )
            {
                // Good enough HP after pickup
                if( PreviousAIState is AILocomotionStateDeSnagging )
                {
                    // don't get un-stuck in front of the pick up
                    m_ai.LocStateIdle.Setup();
                    if( m_ai.ChangeLocomotionState( m_ai.LocStateIdle ) )
                        {
                            return;
                        }
                }

                if( m_ai.ChangeLocomotionState( PreviousAIState ) )
                {
                    return;
                }
            }
            else if( m_targetPickup == null )
            {
                GetBestHealingOption();
            }
            else if( m_targetPickup != null && m_targetPickup.GetStateMachineStateNameHash() != AI.AIDefines.s_pickupAvailableStateHashed )
            {
                GetBestHealingOption();
            }
            else
            {
                SetTarget( m_targetPickup, m_targetPickup.transform.position );

                base.Update();
            }
        }
		
		

        //-------------------------------------------------------------------------
        public void GetBestHealingOption()
        {
            List<GDContraptionStateMachineObject> hpPickups = m_aiManager.HealthPickups;


            m_targetPickup = null;
            m_nearbyHealthPickups.Clear();
            m_avaliableHealthPickups.Clear();


            // Get the available ones, and those of them within c_maxDistanceToPickupSquared of us...
            Vector3 ourPosition = m_ai.Vehicle.CachedPosition;
            for( int i = 0; i < hpPickups.Count; ++i )
            {
                // Only available pickups within 200 units (40000 squared) are path-tested. All
                // available ones are kept for the fallback.
                if( (hpPickups[i].CachedPosition - ourPosition).sqrMagnitude < c_maxDistanceToPickupSquared && hpPickups[i].GetStateMachineStateNameHash() == AI.AIDefines.s_pickupAvailableStateHashed)
                {
                    m_nearbyHealthPickups.Add( hpPickups[i] );
                }
                
                if( hpPickups[i].GetStateMachineStateNameHash() == AI.AIDefines.s_pickupAvailableStateHashed)
                {
                    m_avaliableHealthPickups.Add( hpPickups[i] );
                }
            }

			// Determine pickup target based on travel distance (between actual navmesh points).
			float	shortestTotalPathDist = float.MaxValue;
			int nearbyHealthPickupCount = m_nearbyHealthPickups.Count;
			for( int i = 0; i < nearbyHealthPickupCount; ++i )
			{
				GDContraptionStateMachineObject potentialPickupHealthTarget = m_nearbyHealthPickups[i];


				m_tempNavMeshPath.ClearCorners();
				bool calulatePass = m_aiManager.CalculatePath( ourPosition, potentialPickupHealthTarget.CachedPosition, NavMesh.AllAreas, ref m_tempNavMeshPath, m_navMeshPathDetails );

				// cases like underwater vehicle thats not been navmeshed. therefore allow them to sample to navmeshed version of the exact point.
				if( calulatePass == false )
				{
					AI.AIManager.SearchForNavmeshFromLocation( ourPosition, out m_generalNavMeshHit );
					bool ourPositionInNavmeshSuccess = m_generalNavMeshHit.hit;
					Vector3 ourPositionNavMesh = m_generalNavMeshHit.position;

					AI.AIManager.SearchForNavmeshFromLocation( potentialPickupHealthTarget.CachedPosition, out m_generalNavMeshHit );
					bool potenitalPositionInNavmeshSuccess = m_generalNavMeshHit.hit;
					Vector3 potenitalPositionNavMesh = m_generalNavMeshHit.position;

					if( ourPositionInNavmeshSuccess && potenitalPositionInNavmeshSuccess)
					{
						m_aiManager.CalculatePath( ourPositionNavMesh, potenitalPositionNavMesh, NavMesh.AllAreas, ref m_tempNavMeshPath, m_navMeshPathDetails );
					}

				}

				if( m_tempNavMeshPath.status == NavMeshPathStatus.PathComplete )
				{
					Vector3	previousLocation = ourPosition;
					float	travelDist = 0;
					int totalCornerCount = m_tempNavMeshPath.corners.Length;
					for( int j = 0; j < totalCornerCount; ++j )
					{
						Vector3	deltaDist = m_tempNavMeshPath.corners[j] - previousLocation;
						// This adds squared segment lengths, not lengths. The comparison below
						// uses the same measure.
						travelDist += deltaDist.sqrMagnitude;
						previousLocation = m_tempNavMeshPath.corners[j];
					}


					if( travelDist < shortestTotalPathDist )
					{
						shortestTotalPathDist = travelDist;
						m_targetPickup = potentialPickupHealthTarget;
					}
				}
			}

			// Pick the nearest if we didnt find a good option above..
			if( m_targetPickup == null || m_targetPickup.GetStateMachineStateNameHash() != AI.AIDefines.s_pickupAvailableStateHashed )
			{
				GDContraptionStateMachineObject closestAmmoPickup = null;
				float closestDistSqr = float.MaxValue;
				int availableHealthPickupCount = m_avaliableHealthPickups.Count;
				for( int i = 0; i < availableHealthPickupCount; ++i )
				{
					GDContraptionStateMachineObject healthPickup = m_avaliableHealthPickups[i];

					float distSqr = (healthPickup.CachedPosition - ourPosition).sqrMagnitude;
					if( distSqr < closestDistSqr )
					{
						closestDistSqr = distSqr;
						closestAmmoPickup = healthPickup;
					}
				}

				m_targetPickup = closestAmmoPickup;
			}
		}

		//-------------------------------------------------------------------------
		public override void GetDebugStateInfo(ref List<string> debugStrings)
		{
			base.GetDebugStateInfo( ref debugStrings );
			debugStrings.Add( "HP Target: " + m_HPToAchieve );
		}
		
		
		//-------------------------------------------------------------------------
		public static bool AreHealthPacksAvailable()
		{
			// check if there any health packs avaliable in the battle field (not on cooldown)
			bool healthPacksAvaliable = false;
			List<GDContraptionStateMachineObject> hpPickups = AI.AIManager.Instance().HealthPickups;
			int hpPickupCount = hpPickups.Count;
			for(int i = 0; i < hpPickupCount; ++i)
			{
				// This checks object status, not the pickup-available state hash used by the
				// search.
				if(hpPickups[i].Status == GDObjectStatus.Active)
				{
					healthPacksAvaliable = true;
					break;
				}
			}
			
			return healthPacksAvaliable;
		}
    }
}

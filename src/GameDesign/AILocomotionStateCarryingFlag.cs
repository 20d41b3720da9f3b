using UnityEngine;

using Gameplay;
using AI;

namespace GameDesign
{
	/// <summary>
	/// AI locomotion class for AI carrying flag in CTF
	/// </summary>
    public class AILocomotionStateCarryingFlag : AILocomotionStateRoamArea
    {                        
		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/
        public AILocomotionStateCarryingFlag(VehicleAILogicBattle ai)
            : base(ai)
        {                        
        }
		
		/// <summary>
		/// Setup the locomotion class
		/// </summary>
		/// <param name="destinationNotAvaliableRadius">Range where the vehicle can stop but wont need to be more precise</param>
		/// <param name="sitAtDestinationTime">How long to stay stopped until new locomotion state is chosen</param>
        public void Setup(float destinationNotAvaliableRadius, float sitAtDestinationTime = 0.0f)
        {           
			Setup(GetDestinationTransform(m_ai), destinationNotAvaliableRadius,sitAtDestinationTime);
			
			// Any flag not owned by this team becomes the enemy flag. If there are several, the
			// last one wins.
			for(int flagIndex = 0; flagIndex < m_aiManager.FlagsInformation.Count; flagIndex++)
			{
				if(m_aiManager.FlagsInformation[flagIndex].TeamId == m_ai.Vehicle.Team.ID)
				{
					m_allyFlagInfo = m_aiManager.FlagsInformation[flagIndex];
				}
				else
				{
					m_enemyFlagInfo = m_aiManager.FlagsInformation[flagIndex];
				}
			}
			
			// Reset to free team chase
			this.SetTarget( null, null ); 
			
			// This dereferences the ally flag, so Setup fails if no flag matches the team.
			m_previousFlagState = m_allyFlagInfo.Flag.CurrentState;			
        }
		
		/// <summary>
		/// When the vehicle navigates
		/// </summary>
		public override void OnNavigate()
		{
			base.OnNavigate();
		}														

		/// <summary>
		/// Update the vehicle
		/// </summary>
		public override void Update()
		{					
			// Update AI when flag moves state, because the flag can be carried etc
			if(m_allyFlagInfo.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase)
			{
				SetTarget(null, m_allyFlagInfo.SpawnLocation);			
			
				if(m_dynamicPath.Corners.Count == 2)
				{
					WaypointRadius = m_allyFlagInfo.Flag.Bounds.size.magnitude;
				}
			}
			else if(m_allyFlagInfo != null 
				    && m_allyFlagInfo.Flag.CurrentState != m_previousFlagState)
			{
				m_previousFlagState = m_allyFlagInfo.Flag.CurrentState;

				// After every change of flag state, a new roaming point is picked around the flag
				// root.
				GotoPointInRadius(m_allyFlagInfo.RootObject.transform, AreaRadius.Value);
			}			
		
			// Have no reason to hold the flag
			if(m_enemyFlagInfo.Flag.Courrier == null)
			{
				m_ai.LocStateIdle.Setup();
				if(m_ai.ChangeLocomotionState(m_ai.LocStateIdle))
				{
					return;
				}
			}
			
			base.Update();
		}
		
		/// <summary>
		/// Gets the transform to roam around in
		/// </summary>
		/// <param name="ai"></param>
		/// <returns></returns>
		public static Transform GetDestinationTransform(VehicleAILogicBattle ai)
		{
			FlagInformation allyFlag = null;
			AIManager aiManager = AIManager.Instance();
			
			for(int flagIndex = 0; flagIndex < aiManager.FlagsInformation.Count; flagIndex++)
			{
				if(aiManager.FlagsInformation[flagIndex].TeamId == ai.Vehicle.Team.ID)
				{
					allyFlag = aiManager.FlagsInformation[flagIndex];
					break;
				}
			}
			
			// Throws if no flag belongs to the vehicle's team.
			return allyFlag.RootObject.transform;
		}
		
						
		/*********************************************************************/
		// Private Member Vairables 
		/*********************************************************************/
		FlagInformation m_allyFlagInfo;
		FlagInformation m_enemyFlagInfo;
		GDContraptionObjectiveObject.EState m_previousFlagState;		
    }
} // namespace GameDesign

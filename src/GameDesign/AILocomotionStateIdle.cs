using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	/// <summary>
	/// AI locomotion for idling for a period of time
	/// </summary>
    public class AILocomotionStateIdle : AIState
    {        
        /// <summary>
        /// Stops the vehicle for a set time, then either returns to the given state or starts
        /// territory capture or wandering.
        /// </summary>
        public AILocomotionStateIdle(VehicleAILogicBattle ai)
            : base(ai)
        {            
			m_aiManager = AI.AIManager.Instance();
        }
		
		/// <summary>
		/// Sets up the idle state
		/// </summary>
		/// <param name="idleTime">Amount of time to stay idle</param>
		/// <param name="revertToOldState">If true - goes back to the previous AI state when finished idling</param>
		/// <param name="oldState">Old State to revert to</param>
		public void Setup(float idleTime = 0.0f, bool revertToOldState = false, AIState oldState = null)
		{
			// With the default time of 0, the state ends on its first update.
			m_idleTime = idleTime;
			m_revertToOldState = revertToOldState;
			m_oldState = oldState;
			
			// Every idle asks the blackboard to move the vehicle off a pressure pad.
			m_aiManager.Blackboard.PostRequest(m_ai.Vehicle, AI.Blackboard.ERequestType.OffPressurePad);
		}
		
		public override void Update()
        {            
			m_ai.StopVehicle();                            

            m_idleTime -= Time.deltaTime;
            if (m_idleTime <= 0.0f) 
            {
                if (m_revertToOldState)
                {
                    // If no old state was given, this hands over null.
                    m_ai.ReplaceLocomotionState(m_oldState);
                }
                else
                {
					if(m_aiManager.GameMode == Gameplay.EGameMode.Territory)
					{
						m_ai.LocStateCaptureTerritory.Setup();
						// If the change is refused, the state stays idle and tries again on the
						// next update.
						if(m_ai.ChangeLocomotionState(m_ai.LocStateCaptureTerritory))
						{
							return;
						}
					}
					else
					{
						m_ai.LocStateWandering.Setup();
						if(m_ai.ChangeLocomotionState(m_ai.LocStateWandering))
						{
							return;
						}
					}
                }
            }			
        }

        /// <summary>
        /// End idle
        /// </summary>
        public void EndIdle()
        {
            m_idleTime = 0.0f;
        }

        public override void GetDebugStateInfo(ref List<string> debugStrings)
        {
            base.GetDebugStateInfo(ref debugStrings);
            debugStrings.Add("Idle time: " + m_idleTime);
        }
             
        private float m_idleTime;
        private bool m_revertToOldState;
		private AIState m_oldState;
		private AI.AIManager m_aiManager;
    }
} // namespace GameDesign

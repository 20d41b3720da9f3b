/*
 * Lets the vehicle wander on navigation driven by blackboard requests. Enter posts a waypoint
 * request. Update counts a timer down and, once it drops below zero, posts a bomb-status or
 * flag-status request in those two game modes before running the base navigation.
 */
using System;
using UnityEngine;
namespace GameDesign
{
    //-------------------------------------------------------------------------
    public class AILocomotionStateWandering : AILocomotionStateNavigating
    {
        private const float c_cooldownMultiplier = 0.5f;
        /// <summary>
        /// The delay in seconds between objective status requests, used for both the bomb and the
        /// flag modes.
        /// </summary>
        private const float c_checkBombStatusInterval = 1.5f;

        private float m_checkObjectiveStatusTimer;

        //-------------------------------------------------------------------------
        public AILocomotionStateWandering(VehicleAILogicBattle ai) : base(ai)
        {
        }

        //-------------------------------------------------------------------------
        public void Setup(float checkObjectInitialWaitTime = 0f)
        {
            // A wait of 0 delays the first request by one frame: the first Update only subtracts
            // the frame time, and the next one finds the timer below zero.
            m_checkObjectiveStatusTimer = checkObjectInitialWaitTime;
        }

        //-------------------------------------------------------------------------
        public override void Enter()
        {
            base.Enter();
            m_aiManager.Blackboard.PostRequest(m_ai.Vehicle, AI.Blackboard.ERequestType.Waypoint);
        }

        //-------------------------------------------------------------------------
        public override void Update()
        {
            // Generate and post a decision request.
            if (m_checkObjectiveStatusTimer < 0f)
            {
                if (m_aiManager.GameMode == Gameplay.EGameMode.BombDelivery)
                {
                    m_aiManager.Blackboard.PostRequest(m_ai.Vehicle, AI.Blackboard.ERequestType.StatusOfBomb, TimeSpan.FromSeconds(20d));
                }
                else if (m_aiManager.GameMode == Gameplay.EGameMode.CaptureTheFlag)
                {
                    m_aiManager.Blackboard.PostRequest(m_ai.Vehicle, AI.Blackboard.ERequestType.StatusOfFlags, TimeSpan.FromSeconds(20d));
                }
                // The timer is reset in every game mode, even when no request was posted.
                m_checkObjectiveStatusTimer = c_checkBombStatusInterval;
            }
            else
            {
                m_checkObjectiveStatusTimer -= Time.deltaTime;
            }
            base.Update();
        }
    }
}

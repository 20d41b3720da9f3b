/*
 * The base for AI locomotion states owned by a VehicleAILogicBattle. It holds the current target
 * object and location, a link to a previous state, and flags that subclasses set in their Setup
 * methods. Subclasses override Enter, Update and Exit.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GameDesign
{
    public abstract class AIState
    {
        protected VehicleAILogicBattle m_ai;
        protected Vector3 m_targetLocation;
        protected GDObject m_targetObject;
        protected bool m_revertToPreviousAIState = false;
        protected AIState m_previousAIState;
        protected bool m_canStateBeOverwritten = true;

        public AIState(VehicleAILogicBattle ai)
        {
            m_ai = ai;
        }

        public GDObject TargetObject
        {
            get { return m_targetObject; }
        }

        public Vector3 TargetLocation
        {
            get { return m_targetLocation; }
        }

        public bool CanStateBeOverwritten
        {
            get { return m_canStateBeOverwritten; }
            set { m_canStateBeOverwritten = value; }
        }

        public AIState PreviousAIState
        {
            get { return m_previousAIState; }
            set { m_previousAIState = value; }
        }

        public bool RevertToPreviousAIState
        {
            get { return m_revertToPreviousAIState; }
            set { m_revertToPreviousAIState = value; }
        }

        public void SetTarget(GDObject targetObj, Vector3? position = null)
        {
            m_targetObject = targetObj;

            // Without a position, only the target object changes, so SetTarget(veh) keeps the
            // previous location.
            if (position != null)
            {
                m_targetLocation = position.GetValueOrDefault();
            }
        }

        public void ReturnToPreviousState()
        {
            // A null previous state makes this call do nothing.
            if (m_previousAIState != null)
            {
                m_ai.ReplaceLocomotionState(m_previousAIState);
            }
        }

        public virtual void Enter()
        {

        }

        public virtual void Update()
        {
        }

        public virtual void Exit()
        {
            // Leaving a state clears the target object and moves the target location to where the
            // vehicle stands now, so the old destination does not carry over.
            SetTarget(null, m_ai.Vehicle.CachedPosition);
        }

        public virtual void GetDebugStateInfo(ref List<string> debugStrings)
        {
            debugStrings.Add("This: " + m_ai.Vehicle.name);
            // Reads the target of the vehicle's active locomotion state, not this state's target,
            // and only when that active state is a seeking state.
            if (m_ai.LocomotionState is AILocomotionStateSeeking)
            {
                debugStrings.Add("Target: " + (m_ai.LocomotionState as AILocomotionStateSeeking).TargetObject.name);
            }
        }
    }
}

namespace Engine
{
	// interface for states
    public class StateMachineState
    {
        protected StateMachine m_parentStateMachine;
		
		//  Called after all states have been created, in parent->child hierarchical order, to allow set-up when all parents are available
        public virtual void Initialise()
        {

        }
        
        public virtual void OnEnter(int previousState)
        {

        }
        
        /// <summary>
        /// Whatever this returns is clamped to 0..timeStep by the parent machine.
        /// </summary>
        public virtual float Update(float timeStep)
        {
            // this OnUpdate method should return the time spent in this state
            // (a value between 0 and timeStep).
            return 0f;
        }
        
        public virtual void OnExit(int nextState)
        {

        }

        /// <summary>
        /// Called by the owning machine when the state is added.
        /// </summary>
        public void SetParent(StateMachine parentStateMachine)
        {
            m_parentStateMachine = parentStateMachine;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	//  Allows creation of classes for all states of a given type or anonymous/lambda states for simpler states
    public class StateMachine : StateMachineState
    {
		//
		//  STRUCTS
		//
		
		struct TransitionEntry
		{
			/// <summary>
			/// Condition decides whether this transition can fire and with what priority.
			/// </summary>
			public TransitionCondition Condition { get; set; }
			public int ToState { get; set; }
		}
		
		//
		//  Delegates
		//
		
        public delegate void OnStateChangedDelegate(int previousState, int newState);
        public delegate void OnEnterStateDelegate(int previousState);
		/// <summary>
		/// Returns true when the transition may fire; a higher priority wins over other valid
		/// transitions.
		/// </summary>
		public delegate bool TransitionCondition(StateMachine caller, out int priority);
		
		public static class Transition
		{
			public static bool Always(StateMachine caller, out int priority)
			{
				priority = 0;
				return true;
			}
			
			public static bool Never(StateMachine caller, out int priority)
			{
				priority = 0;
				return false;
			}
		}
		
		//
		//	VARIABLES
		//
		
		//  number of child states
		int m_nbStates = 0;
		// states
		StateMachineState[] m_states;
		// current state
        int m_activeState;
		// array of arrays
        List<TransitionEntry>[] m_transitions;

        /// <summary>
        /// Delegates start null and are only allocated once something subscribes.
        /// </summary>
        OnStateChangedDelegate m_onStateChangedDelegate = null;
        OnEnterStateDelegate[] m_onEnterStateDelegates = null;
		// state timer
        float m_stateTimer;

        //
        //  PROPERTIES
        //

        public float StateTime
        {
            get { return m_stateTimer; }
        }		
		
		//
		//	CONSTRUCTOR
		//
		
        public StateMachine(int nbStates)
        {
            m_nbStates = nbStates;
            m_states = new StateMachineState[m_nbStates];
            // the state machine is inactive on construction
            m_activeState = nbStates;
            m_transitions = new List<TransitionEntry>[m_nbStates];
        }
		
        /// <summary>
        /// One state per enum member; enum values must run from 0 upward to be valid state indices.
        /// </summary>
        public static StateMachine CreateStateMachineFromEnum<EnumType>() where EnumType : struct, IComparable, IFormattable, IConvertible
        {
			//  Return a State Machine with as many stated as there are elements in the Enum Type
            return new StateMachine(EnumUtils.Count<EnumType>());
        }		
		
		//
		//	PUBLIC
		//
		
        public void AddOnStateChangedDelegate(OnStateChangedDelegate del)
        {
            m_onStateChangedDelegate += del;
        }

        public void RemoveOnStateChangedDelegate(OnStateChangedDelegate del)
        {
            m_onStateChangedDelegate -= del;
        }

        public void AddOnEnterStateDelegate(OnEnterStateDelegate del, int state)
        {
            if (m_onEnterStateDelegates == null)
            {
                // The per-state array is only created on the first subscription.
                m_onEnterStateDelegates = new OnEnterStateDelegate[m_nbStates];
            }
            m_onEnterStateDelegates[state] += del;
        }

		public void AddOnEnterStateDelegate<EnumType>(OnEnterStateDelegate del, EnumType stateEnum) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
            this.AddOnEnterStateDelegate(del, Convert.ToInt32(stateEnum));
        }		
		
        public void RemoveOnEnterStateDelegate(OnEnterStateDelegate del, int state)
        {
            // Throws if no enter delegate was ever added, since the array would still be null.
            m_onEnterStateDelegates[state] -= del;
        }
		
		public void RemoveOnEnterStateDelegate<EnumType>(OnEnterStateDelegate del, EnumType stateEnum) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
            this.RemoveOnEnterStateDelegate(del, Convert.ToInt32(stateEnum));
        }
		
		//  Creates and adds a State of a provided type
        public StateMachineState CreateAndAddState<T>(int stateID) where T : StateMachineState, new()
        {
            StateMachineState newState = new T();

            m_states[stateID] = newState;
            // States keep a link to their parent so they can reach it after construction.
            newState.SetParent(this);

            return newState;
        }
		
		//  Creates and adds a State of a provided type
        public StateMachineState CreateAndAddState<T, EnumType>(EnumType stateIDEnum) where T : StateMachineState, new() where EnumType : struct, IComparable, IFormattable, IConvertible
        {
			int stateID = Convert.ToInt32(stateIDEnum);
            StateMachineState newState = new T();

            m_states[stateID] = newState;
            newState.SetParent(this);

            return newState;
        }
		
		//  Adds a previously created State to this State Machine
        public void AddState(StateMachineState state, int stateID)
        {
            m_states[stateID] = state;
            state.SetParent(this);
        }
		
		//  Adds a previously created State to this State Machine
        public void AddState<EnumType>(StateMachineState state, EnumType stateIDEnum) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
			int stateID = Convert.ToInt32(stateIDEnum);
            m_states[stateID] = state;
            state.SetParent(this);
        }		
		
        public void AddTransition(TransitionCondition condition, int fromState, int toState)
        {
            if (m_transitions[fromState] == null)
            {
                m_transitions[fromState] = new List<TransitionEntry>();
            }
			
			//  Build a TransitionEntry struct and add tht to the list fro the fromState
			TransitionEntry newEntry = new TransitionEntry();
			newEntry.Condition    = condition;
			newEntry.ToState      = toState;
            m_transitions[fromState].Add(newEntry);
        }

        public void AddTransition<EnumType>(TransitionCondition condition, EnumType fromStateEnum, EnumType toStateEnum) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
            int fromState = Convert.ToInt32(fromStateEnum);
            int toState = Convert.ToInt32(toStateEnum);

            if (m_transitions[fromState] == null)
            {
                m_transitions[fromState] = new List<TransitionEntry>();
            }

			//  Build a TransitionEntry struct and add tht to the list fro the fromState
			TransitionEntry newEntry = new TransitionEntry();
			newEntry.Condition    = condition;
			newEntry.ToState      = toState;
            m_transitions[fromState].Add(newEntry);
        }
	
		//  Return the State at the provided ID
        public StateMachineState GetState(int stateID)
        {
            return m_states[stateID];
        }

        public StateMachineState GetState<EnumType>(EnumType stateIDEnum) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
            return m_states[Convert.ToInt32(stateIDEnum)];
        }
		
		//  Returns true if there is a currently active State. Provides the ID of the current State as an out parameter
        public bool GetActiveState(out int activeState)
        {
            activeState = m_activeState;

            // Any index below the state count means a state is active.
            return m_activeState < m_nbStates;
        }		

        public bool GetActiveState<EnumType>(out EnumType stateID) where EnumType : struct, IComparable, IFormattable, IConvertible
        {
            if (m_activeState < m_nbStates)
            {
                stateID = (EnumType)Enum.ToObject(typeof(EnumType), m_activeState);
                return true;
            }

            stateID = default(EnumType);
            return false;
        }

        /// <summary>
        /// Always enters state 0; -1 as previous state means there was none.
        /// </summary>
        public void Activate()
        {
            // the new state is the first state
            m_activeState =0;
                        
            if (m_states[0] !=null )
                m_states[0].OnEnter(-1);

            if (m_onEnterStateDelegates !=null  && m_onEnterStateDelegates[0] !=null )
                m_onEnterStateDelegates[0](-1);         
        }
		
        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Deactivate()
        {
            // call OnExit on the current State
            if (m_activeState !=m_nbStates && m_states[m_activeState] != null)
                m_states[m_activeState].OnExit(m_nbStates);
            
            // the StateMachine is inactive
            m_activeState = m_nbStates;
        }
		
		//  Called during init in parent-> child hierarchical order. Lets each state initialise itself
        public override void Initialise()
        {
            for (int i = 0; i < m_nbStates; ++i)
            {
                if (m_states[i] !=null)
                    m_states[i].Initialise();
            }
        }
		
        public override void OnEnter(int previousState)
        {
            Activate();
        }
		
		//
		//	Main Update function: updates only the children of the active state. Every time a transition happens, evaluate again
		//
        public override float Update(float timeStep)
        {
            if (m_activeState < m_nbStates)
            {
                // unusedTime is the part of the frame not yet consumed by a state, and is passed
                // on after each transition.
                float unusedTime = timeStep;

                m_stateTimer += unusedTime;
                
                bool transition;
                do
                {
					//  Update the active state
                    StateMachineState activeState = m_states[m_activeState];
                    if (activeState != null)
                    {
                        // Clamping keeps a state's reported time within 0..timeStep.
                        unusedTime = Mathf.Clamp(activeState.Update(unusedTime), 0, timeStep);
                    }
					
					// find if there are transitions from that state to another one
                    int nextState = CheckTransitionsFromCurrentState();
					
					//  Did we get a valid transition out of this state?
                    transition = (nextState != m_activeState);
                    if (transition)
                    {
                        // if yes, call OnExit on the current state
                        if (activeState != null)
                            activeState.OnExit(nextState);

                        // store current state locally
                        int currentState = m_activeState;
                        // set the new state as the new state
                        m_activeState = nextState;
                        
                        // redefinition of local state 
                        activeState = m_states[m_activeState];

                        OnEnterHelper(currentState, m_activeState);
                    }
                    
                    // After a transition OnEnterHelper has reset the timer, so this adds the
                    // leftover time to the new state.
                    m_stateTimer += unusedTime;
                }
                while(transition);
                
                // Returned to a parent machine as this machine's leftover time.
                return unusedTime;
            }
            
            return 0;
        }
		
        public override void OnExit(int nextState)
        {
            Deactivate();
        }
		
        bool CanTransition()
        {
            // A child machine can only be left once it reaches its last state.
            return (m_activeState == m_nbStates - 1);
        }

		//
		//	Check if there is a transition out of the current state.
		//	If yes, the new state is returned. If no state should be entered, return the current state
		//
		//	Algorithm is simple: go through transitions for that state, evaluate each condition and keep the valid one with the highest priority
		//
        public int CheckTransitionsFromCurrentState()
        {
            int nextState = m_nbStates;
            // nextState doubles as a not-found marker until the first valid condition is seen.
            int priority = 0;
            
            StateMachine subStateMachine = m_states[m_activeState] as StateMachine;
            if (subStateMachine != null)
            {
                if (!subStateMachine.CanTransition())
                    return m_activeState;
            }

			//  Find all valid Transitions for this state
            List<TransitionEntry> possibleTransitions = m_transitions[m_activeState];
            if (possibleTransitions != null)
            {
                for (int i = 0; i < possibleTransitions.Count; ++i)
                {
                    TransitionEntry transition = possibleTransitions[i];

					//  Evaluate Condition of transition
                    int conditionPriority;
                    if (transition.Condition(this, out conditionPriority))
                    {
                        // The first valid transition is always taken; later ones replace it only
                        // with a strictly higher priority, so ties keep the earliest added.
                        if (nextState == m_nbStates || conditionPriority > priority)
                        {
                            nextState = transition.ToState;
                            priority  = conditionPriority;
                        }
                    }
                }
            }

            return (nextState!=m_nbStates) ? nextState : m_activeState;
        }
		
        public void OnEnterHelper(int previousSate, int nextState)
        {
            // Time in state is counted from zero on entry.
            m_stateTimer = 0f;

            // OnEnter runs before the change and per-state delegates, so listeners see the state
            // already entered.
            if (m_states[nextState] != null)
                m_states[nextState].OnEnter(previousSate);

            if (m_onStateChangedDelegate != null)
                m_onStateChangedDelegate(previousSate, nextState);

            if (m_onEnterStateDelegates != null && m_onEnterStateDelegates[nextState] != null)
                m_onEnterStateDelegates[nextState](previousSate);
        }
    }
}

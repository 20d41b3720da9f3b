/*
 * Runs designer-authored state machines at runtime. Serialized GDStateMachineState and
 * GDStateMachineTransition objects rebuild name hashes after deserialization, so lookups compare
 * ints. GDStateMachineInstance builds one state wrapper per authored state, and each wrapper owns
 * transition wrappers that hold timer deadlines. A caller activates the instance, ticks it, and
 * calls Update to evaluate the current state's transitions. A transition runs leave actions, then
 * enter actions that re-arm the new state's timers, then the state-changed event.
 */
using Engine;
using UnityEngine;

// A state machine contains states
namespace GameDesign
{
    #region InstanceData

    // ------------------------------ STATEMACHINE ------------------------------
    // Runtime container for a state machine config
    public class GDStateMachineInstance
    {
        /// <summary>
        /// Receives the name hash of the state just entered.
        /// </summary>
        public delegate void OnStateChangedDelegate(int newStateHash, ref GDContext context);

        /// <summary>
        /// Raised only by TransitionTo, after the new state's enter actions have run. Activate does
        /// not raise it.
        /// </summary>
        public event OnStateChangedDelegate OnStateChanged
        {
            add { m_onStateChanged += value; }
            remove { m_onStateChanged -= value; }
        }

        GDStateMachine m_stateMachine = null;
        /// <summary>
        /// Parallel to the machine's States array: index i wraps States[i], and index 0 is the
        /// state Activate enters.
        /// </summary>
        GDStateMachineStateInstance[] m_stateInstances = null;
        /// <summary>
        /// Null until Activate runs. OnTick, OnPhysicsTick, Update and TransitionTo read it without
        /// a check, so Activate must run first. The collision and trigger methods skip a null
        /// state.
        /// </summary>
        GDStateMachineStateInstance m_currentState = null;

        OnStateChangedDelegate m_onStateChanged = null;

        /// <summary>
        /// Gives 0 before Activate.
        /// </summary>
        public int CurrentStateNameHash
        {
            get { return (m_currentState != null) ? m_currentState.State.NameHash : 0; }
        }

        public string CurrentStateName
        {
            get { return (m_currentState == null) ? "Invalid State" : m_currentState.State.Name; }
        }

        /// <summary>
        /// Checks every state, not just the current one. It is true when at least one state has
        /// tick actions and false for a machine with no states.
        /// </summary>
        public bool HasTickActions
        {
            get
            {
                int numStates = m_stateInstances.Length;
                for (int i = 0; i < numStates; ++i)
                {
                    if (m_stateInstances[i].HasTickActions)
                        return true;
                }

                return false;
            }
        }

        public bool HasPhysicsTickActions
        {
            get
            {
                int numStates = m_stateInstances.Length;
                for (int i = 0; i < numStates; ++i)
                {
                    if (m_stateInstances[i].HasPhysicsTickActions)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds the runtime wrappers for every state in authored order. Each state wrapper
        /// creates its own transition wrappers.
        /// </summary>
        public GDStateMachineInstance(GDStateMachine machine)
        {
            m_stateMachine = machine;
            int stateCount = m_stateMachine.States.Length;
            m_stateInstances = new GDStateMachineStateInstance[stateCount];
            for (int i = 0; i < stateCount; ++i)
            {
                m_stateInstances[i] = new GDStateMachineStateInstance(m_stateMachine.States[i]);
            }

            m_currentState = null; // We start in an invalid state until we are activated
        }

        /// <summary>
        /// Can be called again to restart from the first state. It does not run the leave actions
        /// of the current state.
        /// </summary>
        public void Activate(ref GDContext context)
        {
            m_currentState = m_stateInstances[0]; // First state will default if no conditions are fulfilled
            m_currentState.OnEnterState(ref context);
        }

        public void OnTick(ref GDContext context)
        {
            m_currentState.OnTick(ref context);
        }

        public void OnPhysicsTick(ref GDContext context)
        {
            m_currentState.OnPhysicsTick(ref context);
        }

        /// <summary>
        /// With allowTransitions false the state is kept. Otherwise the current state picks at most
        /// one transition per call.
        /// </summary>
        public void Update(ref GDContext context, bool allowTransitions)
        {
            int nextState = 0;
            if (allowTransitions && m_currentState.ShouldTransition(ref context, out nextState))
            {
                TransitionTo(nextState, ref context);
            }
        }

        // Force a transition 
        public void TransitionTo(int nextState, ref GDContext context)
        {
            // Re-entering the current state does nothing: enter actions do not rerun and timers
            // are not re-armed.
            if (nextState == m_currentState.State.NameHash)
                return;

            // The target is looked up before leaving. If no state has the requested hash, the
            // transition is ignored and the current state is kept.
            GDStateMachineStateInstance target = null;

            int count = m_stateInstances.Length;
            for (int i = 0; i < count; ++i)
            {
                if (m_stateInstances[i].State.NameHash == nextState)
                {
                    target = m_stateInstances[i];
                    break;
                }
            }

            if (target == null)
                return;

            // Leave actions run after the lookup, against the state being left. The order is
            // leave, then enter, then the event.
            m_currentState.OnLeaveState(ref context);
            m_currentState = target;

            m_currentState.OnEnterState(ref context);

            if (m_onStateChanged != null)
            {
                m_onStateChanged(m_currentState.State.NameHash, ref context);
            }
        }

        /// <summary>
        /// Unlike the tick methods, event forwarding is skipped before activation.
        /// </summary>
        public void OnCollision(ref GDContext context)
        {
            if (m_currentState != null)
            {
                m_currentState.OnCollision(ref context);
            }
        }

        public void OnEnterTrigger(ref GDContext context)
        {
            if (m_currentState != null)
            {
                m_currentState.OnEnterTrigger(ref context);
            }
        }

        public void OnExitTrigger(ref GDContext context)
        {
            if (m_currentState != null)
            {
                m_currentState.OnExitTrigger(ref context);
            }
        }
    }

    // ------------------------------ STATE ------------------------------
    [System.Serializable]
    public class GDStateMachineState : ISerializationCallbackReceiver
    {
        // Since we always have to convert string to hash at runtime, store hash here to compare instead
        int m_nameHash = 0;

        // Designer data
        [SerializeField]
        string m_name = string.Empty;

        /// <summary>
        /// Order matters here, because ShouldTransition takes the first valid non-random transition
        /// in this order.
        /// </summary>
        [SerializeField]
        GDStateMachineTransitionArray m_transitions = new GDStateMachineTransitionArray(1);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onEnterState = new GDActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onTick = new GDActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDPhysicalActionArray m_onPhysicsTick = new GDPhysicalActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onLeaveState = new GDActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onCollision = new GDActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onEnterTrigger = new GDActionArray(0);

        [SerializeField]
        [ExtendedArrayColour(10214875)]
        GDActionArray m_onExitTrigger = new GDActionArray(0);

        // Runtime computation
        public string Name
        {
            get { return m_name; }
            // Setting the name refreshes the hash at the same time, so NameHash matches the new
            // name.
            set { m_name = value; m_nameHash = HashUtils.HashString(m_name); }
        }

        public GDStateMachineTransitionArray Transitions
        {
            get { return m_transitions; }
            set { m_transitions = value; }
        }
        
        public GDActionArray OnEnterState
        {
            get { return m_onEnterState; }
        }

        public GDActionArray OnTick
        {
            get { return m_onTick; }
        }

        public GDPhysicalActionArray OnPhysicsTick
        {
            get { return m_onPhysicsTick; }
        }

        public GDActionArray OnLeaveState
        {
            get { return m_onLeaveState; }
        }

        public GDActionArray OnCollision
        {
            get { return m_onCollision; }
        }

        public GDActionArray OnEnterTrigger
        {
            get { return m_onEnterTrigger; }
        }

        public GDActionArray OnExitTrigger
        {
            get { return m_onExitTrigger; }
        }

        public int NameHash
        {
            get { return m_nameHash; }
        }

        /// <summary>
        /// Deserialization fills m_name without going through the Name setter, so the hash is
        /// rebuilt here. Without this step every state would report hash 0.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_nameHash = HashUtils.HashString(m_name);
        }
        public void OnBeforeSerialize()
        {
        }
    }

    // ------------------------------ STATE ------------------------------
    // Runtime container for a specific state
    public class GDStateMachineStateInstance
    {
        GDStateMachineState m_state;
        GDStateMachineTransitionInstance[] m_transitionInstances = null;

        public GDStateMachineState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// Counts authored actions only. The machine uses it to tell whether any state has tick
        /// work.
        /// </summary>
        public bool HasTickActions
        {
            get { return m_state.OnTick.Length > 0; }
        }

        public bool HasPhysicsTickActions
        {
            get { return m_state.OnPhysicsTick.Length > 0; }
        }

        /// <summary>
        /// Creates one transition wrapper per authored transition, in the same order, so each
        /// transition keeps its own deadline.
        /// </summary>
        public GDStateMachineStateInstance(GDStateMachineState state)
        {
            m_state = state;
            int transitionCount = m_state.Transitions.Length;
            m_transitionInstances = new GDStateMachineTransitionInstance[transitionCount];
            for (int i = 0; i < transitionCount; ++i)
            {
                m_transitionInstances[i] = new GDStateMachineTransitionInstance(m_state.Transitions[i]);
            }
        }

        /// <summary>
        /// Every transition of the state is re-armed on each entry, so timers restart rather than
        /// continue from an earlier visit.
        /// </summary>
        public void OnEnterState(ref GDContext context)
        {
            m_state.OnEnterState.Execute(ref context);

            int numTransitions = m_transitionInstances.Length;
            for (int i = 0; i < numTransitions; ++i)
            {
                m_transitionInstances[i].OnActivate();
            }
        }

        public void OnTick(ref GDContext context)
        {
            m_state.OnTick.Execute(ref context);
        }

        public void OnPhysicsTick(ref GDContext context)
        {
            m_state.OnPhysicsTick.Execute(ref context);
        }

        public void OnLeaveState(ref GDContext context)
        {
            m_state.OnLeaveState.Execute(ref context);
        }

        public void OnCollision(ref GDContext context)
        {
            m_state.OnCollision.Execute(ref context);
        }

        public void OnEnterTrigger(ref GDContext context)
        {
            m_state.OnEnterTrigger.Execute(ref context);
        }

        public void OnExitTrigger(ref GDContext context)
        {
            m_state.OnExitTrigger.Execute(ref context);
        }

        /// <summary>
        /// Works in two passes. The first returns the first transition, in authored order, that is
        /// valid now (immediate, expired timer or fulfilled condition) while summing the weights of
        /// Random transitions, which IsValid never accepts. If none fired and the total is
        /// positive, a draw from 0 to the total picks a Random transition by running weight.
        /// Example: weights 1 and 3 give the first for a draw below 1 and the second above it.
        /// </summary>
        public bool ShouldTransition(ref GDContext context, out int nextStateHash)
        {
            nextStateHash = 0;
            int transitionCount = m_transitionInstances.Length;

            float randomWeight = 0;
            GDStateMachineTransitionInstance transitionInstance = null;
            // First test for immediate transitions
            for (int i = 0; i < transitionCount; ++i)
            {
                transitionInstance = m_transitionInstances[i];
                if (transitionInstance.IsValid(ref context))
                {
                    nextStateHash = transitionInstance.Transition.ToStateHash;
                    return true;
                }
                else if (transitionInstance.Transition.Type == GDStateMachineTransition.EType.Random)
                {
                    randomWeight += transitionInstance.Transition.RandomWeight;
                }
            }

            // If we didn't find any immediate transitions, test random
            if (randomWeight > 0.0f)
            {
                float decision = UnityEngine.Random.Range(0.0f, randomWeight);
                // The sum restarts so the second pass can compare the draw against running totals
                // in the same order.
                randomWeight = 0;

                for (int i = 0; i < transitionCount; ++i)
                {
                    transitionInstance = m_transitionInstances[i];
                    if (transitionInstance.Transition.Type == GDStateMachineTransition.EType.Random)
                    {
                        randomWeight += transitionInstance.Transition.RandomWeight;

                        if (decision < randomWeight)
                        {
                            nextStateHash = transitionInstance.Transition.ToStateHash;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    // ------------------------------ TRANSITION ------------------------------
    [System.Serializable]
    public class GDStateMachineTransition : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Immediate fires whenever checked. Timer fires a fixed time after entry, and RandomTimer
        /// after a duration taken on each entry. Condition fires when its conditions are fulfilled.
        /// Random is chosen by weight only when nothing else fires.
        /// </summary>
        public enum EType
        {
            Immediate,
            Timer,
            Condition,
            RandomTimer,
            Random
        }

        [SerializeField]
        EType m_type = 0;
        
        /// <summary>
        /// Not serialized. It is rebuilt from m_destinationState after deserialization and whenever
        /// ToState is set.
        /// </summary>
        int m_toStateHash = 0;

        // External transition data - often used for timed, weighted or conditional transitions
        [SerializeField]
        float m_timerDuration = 5.0f;
        /// <summary>
        /// Read through RandomDuration, which OnActivate uses once per entry to set the deadline.
        /// </summary>
        [SerializeField]
        GDRandomFloat m_randomDuration = new GDRandomFloat(2.0f, 5.0f);
        /// <summary>
        /// Only Random transitions use this weight. A state whose random weights sum to 0 never
        /// takes a random transition.
        /// </summary>
        [SerializeField]
        float m_randomWeight = 1.0f;

        [SerializeField]
        [ExtendedArrayColour(16775372)]
        GDConditionArray m_condition = new GDConditionArray(0);

        [SerializeField]
        string m_destinationState = string.Empty;

        public EType Type
        {
            get { return m_type; }
        }

        public float TimerDuration
        {
            get { return m_timerDuration; }
        }

        public float RandomDuration
        {
            get { return m_randomDuration.GetValue();}
        }

        public float RandomWeight
        {
            get { return m_randomWeight; }
        }

        public GDConditionArray Condition
        {
            get { return m_condition; }
        }

        public string ToState
        {
            get
            {
                return m_destinationState;
            }
            set
            {
                m_destinationState = value;
                m_toStateHash = HashUtils.HashString(m_destinationState);
            }
        }

        public int ToStateHash
        {
            get { return m_toStateHash; }
        }
        
        /// <summary>
        /// Keeps ToStateHash in step with the serialized destination name. A destination that names
        /// no state makes TransitionTo ignore the transition.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_toStateHash = HashUtils.HashString(m_destinationState);
        }
        public void OnBeforeSerialize()
        {
        }
    }

    // ------------------------------ TRANSITION ------------------------------
    // Runtime container for a specific transition
    public class GDStateMachineTransitionInstance
    {
        GDStateMachineTransition m_transition = null;
        /// <summary>
        /// Game time at which a Timer or RandomTimer transition becomes valid. It stays 0 until the
        /// owning state is first entered.
        /// </summary>
        double m_deadline = 0;

        public GDStateMachineTransitionInstance(GDStateMachineTransition transition)
        {
            m_transition = transition;
        }

        public GDStateMachineTransition Transition
        {
            get { return m_transition; }
        }

        /// <summary>
        /// Called on each entry to the owning state, and only the timed types need setup. Example:
        /// entering at time 12.0 with a 5.0 duration makes the transition valid from 17.0.
        /// </summary>
        public void OnActivate()
        {
            switch (m_transition.Type)
            {
                case GDStateMachineTransition.EType.Immediate:
                    break;
                case GDStateMachineTransition.EType.Timer:
                    m_deadline = GameTime.Time + m_transition.TimerDuration;
                    break;
                case GDStateMachineTransition.EType.Condition:
                    break;
                case GDStateMachineTransition.EType.RandomTimer:
                    m_deadline = GameTime.Time + m_transition.RandomDuration;
                    break;
                case GDStateMachineTransition.EType.Random:
                    break;
            }
        }

        /// <summary>
        /// Random and any unlisted type return false here. ShouldTransition handles Random on its
        /// own, by weight.
        /// </summary>
        public bool IsValid(ref GDContext context)
        {
            switch (m_transition.Type)
            {
                case GDStateMachineTransition.EType.Immediate:
                    return true;
                case GDStateMachineTransition.EType.Timer:
                case GDStateMachineTransition.EType.RandomTimer:
                    // Both timer types share this deadline test, so a deadline already passed at
                    // check time fires at once.
                    return GameTime.Time >= m_deadline;
                case GDStateMachineTransition.EType.Condition:
                    return m_transition.Condition.AreFulfilled(ref context);
                default:
                    return false;
            }
        }
    }

    #endregion
}

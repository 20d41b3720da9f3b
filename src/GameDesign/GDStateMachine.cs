using System;
using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Designer data for a state machine: its states, each with its actions and its transitions
    /// to the others. The first state is the one it starts in. GDStateMachineInstance runs it.
    /// </summary>
    [Serializable]
    public class GDStateMachine
    {
        [Serializable]
        public class GDStateMachineStateArray : ExtendedArray<GDStateMachineState>
        {
            public GDStateMachineStateArray(int size) : base(size)
            {

            }
        }

        [SerializeField]
        private GDStateMachineStateArray m_states = new GDStateMachineStateArray(0);

        public GDStateMachineStateArray States
        {
            get { return m_states; }
        }
    }
}

using System;

namespace GameDesign
{
    /// <summary>
    /// The transitions out of one state machine state, tested in array order.
    /// </summary>
    [Serializable]
    public class GDStateMachineTransitionArray : Engine.ExtendedArray<GDStateMachineTransition>
    {
        public GDStateMachineTransitionArray(int size) : base(size)
        {

        }
    }
}

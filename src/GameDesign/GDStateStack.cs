using UnityEngine;

using Engine;

namespace GameDesign
{
    /// <summary>
    /// State made of separate stacks, each holding a timer and the instigator that added it.
    /// </summary>
    public class GDStateStack : GDState
    {
        /// <summary>
        /// With a shared timer, only the newest stack counts down and all stacks go together when
        /// it runs out.
        /// </summary>
        [SerializeField] protected bool m_sharedTimer;					// When this is off, each stack will have its own timer.
        [SerializeField] protected bool m_oneStackPerSource;			// When this is on, each instigator will have its own stack.
        [SerializeField] protected float m_duration = 5.0f;			    // Duration until removal. (0 == infinite).
        /// <summary>
        /// A value of -1 means there is no stack limit; otherwise new stacks are refused once the
        /// count is reached.
        /// </summary>
        [SerializeField] protected int   m_maxStacks = -1;

        // ========= Properties =========
        public float Duration { get { return m_duration; } }
        public bool  SharedTimer { get { return m_sharedTimer; } }
        public bool  OneStackPerSource { get { return m_oneStackPerSource; } }

        public int MaxStacks { get { return m_maxStacks; } }

        // ========= GDState =========
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateStackInstance(this, owner);
        }
    }
}

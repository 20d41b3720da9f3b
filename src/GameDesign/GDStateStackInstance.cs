/*
 * Counts stacks of a state on one owner. Each activation or refresh adds a stack for the context's
 * aggressor, or resets that aggressor's stack when the asset allows one stack per source. Timers
 * run per stack or, with a shared timer, only on the last stack. The state removes itself as
 * expired once no stacks remain, and every change rebuilds the base AggressorList with one entry
 * per stack.
 */
using System.Collections.Generic;
using UnityEngine;

using Engine;


namespace GameDesign
{
    public class GDStateStackInstance : GDStateInstance
    {
        // ========= Helper Classes =========
        public class Stack
        {
            /// <summary>
            /// Seconds left before this stack expires; set to the asset's Duration whenever it is
            /// added or reset.
            /// </summary>
            public float m_timer;
            public GDObject m_instigator;
        }

        private List<Stack> m_stacks = new List<Stack>();

        public GDStateStackInstance(GDState state, GDObject owner)
            : base(state, owner)
        {
        }

        public int StackCount
        {
            get { return m_stacks.Count; }
        }

        // ========= GDStateInstance =========
        protected override void OnActivate(ref GDContext context)
        {
            base.OnActivate(ref context);

            AddStack(context.CurrentAggressor);
        }

        protected override void OnRefresh(ref GDContext context)
        {
            base.OnRefresh(ref context);

            AddStack(context.CurrentAggressor);
        }

        protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
        {
            base.OnDeactivate(removeMode, ref context);

            m_stacks.Clear();
            UpdateAggressorList();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            int numStacks = StackCount;
            float dt = Time.deltaTime;

            GDStateStack stateAsset = m_state as GDStateStack;

            // A Duration of 0 or less means stacks never time out here.
            if (stateAsset.Duration > 0.0f)
            {
                if (stateAsset.SharedTimer)
                {
                    // Only the last stack in the list is counted down, and its expiry clears every
                    // stack; resetting an older stack under OneStackPerSource leaves this
                    // countdown unchanged.
                    m_stacks[numStacks - 1].m_timer -= dt;

                    if (m_stacks[numStacks - 1].m_timer <= 0.0f)
                    {
                        m_stacks.Clear();
                        UpdateAggressorList();
                    }
                }
                else
                {
                    for (int i = 0; i < StackCount; ++i)
                    {
                        m_stacks[i].m_timer -= dt;

                        if (m_stacks[i].m_timer <= 0.0f)
                        {
                            m_stacks.RemoveAt(i);
                            // Steps back so the stack that moved into slot i is not skipped.
                            --i;

                            UpdateAggressorList();
                        }
                    }
                }
            }

            if (StackCount <= 0) // All stacks have expired
            {
                GDContext context = m_owner.Context;
                // The expiry is sent with the last aggressor in its context.
                context.CurrentAggressor = LastAggressor;
                m_owner.DeactivateState(m_state, GDRemoveStateMode.Expired, GDConstants.DefaultRemoteAffectMode, ref context);
            }
        }

        public void AddStack(GDObject instigator)
        {
            GDStateStack stateAsset = m_state as GDStateStack;

            int numStacks = StackCount;

            // Check for existing stack from the given instigator
            if (stateAsset.OneStackPerSource == true)
            {
                for (int i = 0; i < numStacks; ++i)
                {
                    Stack stack = m_stacks[i];

                    // A matching instigator, null included, only resets that stack's timer; the
                    // count does not grow.
                    if (stack.m_instigator == instigator)
                    {
                        stack.m_timer = stateAsset.Duration;

                        return;
                    }
                }
            }

            // Create a new one otherwise.
            if (stateAsset.MaxStacks == -1 || stateAsset.MaxStacks > StackCount)
            {
                // MaxStacks -1 means no cap. At the cap the call does nothing and no timer is
                // refreshed: with MaxStacks 3 and three stacks, a fourth call is ignored.
                Stack stack = new Stack();
                stack.m_timer = stateAsset.Duration;
                stack.m_instigator = instigator;

                m_stacks.Add(stack);
                UpdateAggressorList();
            }
        }

        public void UpdateAggressorList()
        {
            // Overwrites the base's aggressor list in stack order, so an instigator with several
            // stacks appears several times.
            List<GDObject> aggressorList = AggressorList;
            aggressorList.Clear();

            for (int i = 0, count = StackCount; i < count; ++i)
            {
                Stack stack = m_stacks[i];
                aggressorList.Add(stack.m_instigator);
            }
        }
    }
}

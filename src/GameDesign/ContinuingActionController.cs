/*
 * Keeps a bounded list of running continuing-action instances. Run creates an instance from an
 * action and starts it with the shared context. Update advances each instance and drops any that
 * report they have stopped, and Clear empties the list. Initialise must be called before any of
 * these, since the list is null until then.
 */
using System;
using System.Collections.Generic;

namespace GameDesign
{
    public class ContinuingActionController
    {
        private static readonly int s_actionsCountLimit = 16;

        private List<GDContinuingActionInstance> m_runningActions;

        public ContinuingActionController()
        {

        }

        public List<GDContinuingActionInstance> RunningActions
        { 
            get
            {
                return m_runningActions;
            } 
        }

        public void Initialise()
        {
            m_runningActions = new List<GDContinuingActionInstance>(s_actionsCountLimit);
        }

        public void Update()
        {
            int count = m_runningActions.Count;
            // Walks backwards so that RemoveAt(i) only shifts entries already visited; a forward
            // walk would skip the element after each removal.
            for (int i = count - 1; i >= 0; --i)
            {
                m_runningActions[i].Update();

                // IsRunning is checked after Update, so an action that finishes during this tick
                // is removed in the same tick.
                if (!m_runningActions[i].IsRunning)
                {
                    // and remove it from the running list
                    m_runningActions.RemoveAt(i);
                }
            }
        }

        public void Run(GDContinuingAction action, ref GDContext context)
        {
            // At the 16-instance cap the action is silently not started, and no instance is
            // created.
            if (m_runningActions.Count < s_actionsCountLimit)
            {
                // create a runnable instance
                var instance = action.CreateInstance();

                // run it
                instance.Start(action, ref context);

                // add it to our running list
                m_runningActions.Add(instance);
            }
        }

        public void Clear()
        {
            m_runningActions.Clear();
        }
    }
}

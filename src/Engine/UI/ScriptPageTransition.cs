/*
 * A page transition whose end is decided by outside code. Starting an open or close clears
 * FinishedTransition, and both finished checks return only that flag, ignoring the base checks.
 * Some other code must set FinishedTransition to true, or the transition never completes.
 */
using UnityEngine;

namespace Engine.UI
{
    public class ScriptPageTransition : BasePageTransition
    {
        protected bool m_ownerFinished;

        public bool FinishedTransition
        {
            get { return m_ownerFinished; }
            set { m_ownerFinished = value; }
        }

        public ScriptPageTransition(PageTransitionDescription description)
            : base(description)
        {
        }

        public override void StartOpenTransition(UiPage fromPage)
        {
            base.StartOpenTransition(fromPage);

            m_ownerFinished = false;
        }

        public override void StartCloseTransition(UiPage toPage)
        {
            // Cleared before the base call here but after it on open. So a true value set during
            // the base close call survives, while one set during the base open call is
            // overwritten.
            m_ownerFinished = false;

            base.StartCloseTransition(toPage);
        }

        protected override bool AllOpenTransitionsFinished()
        {
            return FinishedTransition;
        }

        protected override bool AllCloseTransitionsFinished()
        {
            return FinishedTransition;
        }
    }
}

/*
 * A page transition with no animation of its own. On open it finishes the page at once, unless a
 * full-screen fade-off is configured to run with the open. On close it deactivates the page at
 * once if the page reports it is ready, unless a full-screen fade-on is configured to run with the
 * close.
 */
namespace Engine.UI
{
    public class StandardPageTransition : BasePageTransition
    {
        public StandardPageTransition(PageTransitionDescription description)
            : base(description)
        {
        }

        public override void StartOpenTransition(UiPage fromPage)
        {
            base.StartOpenTransition(fromPage);

            if (!m_transitionDescription.FullScreenFadeOffWithOpen)
            {
                m_ownerPage.FinishOpening();
            }
        }

        public override void StartCloseTransition(UiPage toPage)
        {
            base.StartCloseTransition(toPage);

            if (!m_transitionDescription.FullScreenFadeOnWithClose)
            {
                // When the page is not ready, nothing here deactivates it, and the close is left
                // pending.
                if (m_ownerPage.IsReadyToTransitionOff())
                {
                    m_ownerPage.Deactivate();
                }
            }
        }
    }
}

using UnityEngine;

namespace Engine.UI
{
	/// <summary>
	/// A page opened and closed by the OverlaySystem beside the menu page; several can be open
	/// together. It plays one transition both ways, built from its description.
	/// </summary>
	public abstract class OverlayPage : UiPage
	{
		[HideInInspector] public PageTransitionDescription m_transitionDescription;

		protected OverlayPage()
		{
		}

		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		public override EType GetTypeId() { return EType.Overlay; }

		/// <summary>
		/// Without a description the page has no transition, so it opens and closes at once.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (m_transitionDescription != null)
			{
				m_currentPageTransition = m_transitionDescription.GetTransitionInstance();
				if (m_currentPageTransition != null)
				{
					m_currentPageTransition.RegisterDelegates(this);
				}
			}
		}
	}
}

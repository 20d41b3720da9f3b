/*
 * Drives the open and close transitions of one UI page, keyed off the owner page's state.
 * RegisterDelegates must run first. It stores the owner page and hooks its events, so the open and
 * close audio overrides are initialised when opening starts and shut down when closing finishes.
 * The two Start methods reset the shared timer, play the matching audio and set the page state.
 * Update is then called every frame: it advances the timer, fires a full-screen fade once when the
 * timer crosses the configured offset, and finishes opening or deactivates the page once the fade
 * checks and the page both report ready.
 */
using UnityEngine;

namespace Engine.UI
{
	public abstract class BasePageTransition
	{
		public BasePageTransition( PageTransitionDescription description )
		{
			m_transitionDescription = description;
		}

		/// <summary>
		/// Must be called before StartOpenTransition, StartCloseTransition or Update, since all of
		/// them dereference m_ownerPage.
		/// </summary>
		public void RegisterDelegates( UiPage parentPage )
		{
			m_ownerPage = parentPage;
			parentPage.OnPageOpenStarted += OnParentPageOpenStarted;
			parentPage.OnPageCloseFinished += OnParentPageCloseFinished;
		}

		protected virtual void OnParentPageOpenStarted()
		{
			m_transitionDescription.OpenAudioOverride.Initialise( m_ownerPage.gameObject );
			m_transitionDescription.CloseAudioOverride.Initialise( m_ownerPage.gameObject );
		}

		protected virtual void OnParentPageCloseFinished()
		{
			m_transitionDescription.CloseAudioOverride.Shutdown();
			m_transitionDescription.OpenAudioOverride.Shutdown();
		}

		public virtual void StartOpenTransition( UiPage fromPage )
		{
			m_otherPage = fromPage;
			m_transitionTimer = 0.0f;
			m_transitionDescription.OpenAudioOverride.Play();
			m_ownerPage.State = UiPage.EState.eState_TransitionOn;
			if( m_transitionDescription.AnimatorController != null &&
				m_ownerPage.PageAnimator != null )
			{
				// The animator's object is activated first, because enabling the component alone
				// has no effect while its object is inactive.
				if( m_ownerPage.PageAnimator.gameObject.activeSelf == false )
				{
					m_ownerPage.PageAnimator.gameObject.SetActive( true );
				}
				m_ownerPage.PageAnimator.enabled = true;
			}
		}

		public virtual void StartCloseTransition( UiPage toPage )
		{
			m_otherPage = toPage;
			m_transitionTimer = 0.0f;
			m_transitionDescription.CloseAudioOverride.Play();
			m_ownerPage.State = UiPage.EState.eState_TransitionOff;
		}

		public virtual void Update( float deltaTime )
		{
			switch( m_ownerPage.State )
			{
				case UiPage.EState.eState_TransitionOn:
				{
					// The previous timer value lets the fade fire only on the frame the timer
					// crosses the offset. For example, with an offset of 0.5, frames at 0.45 and
					// then 0.52 trigger it once; every later frame has a previous value above 0.5.
					float prevTransitionTimer = m_transitionTimer;
					m_transitionTimer += deltaTime;
					if (m_transitionDescription.FullScreenFadeOffWithOpen &&
						prevTransitionTimer <= m_transitionDescription.FullScreenFadeOffWithOpenStartOffset &&
						m_transitionTimer > m_transitionDescription.FullScreenFadeOffWithOpenStartOffset)
					{
						EngineUiModule.Instance().TriggerUIFadeOff();
					}
					if( AllOpenTransitionsFinished() == true &&
						m_ownerPage.IsReadyToTransitionOn() )
					{
						m_ownerPage.FinishOpening();
					}
				}
				break;
			case UiPage.EState.eState_TransitionOff:
				{
					float prevTransitionTimer = m_transitionTimer;
					m_transitionTimer += deltaTime;
					if (m_transitionDescription.FullScreenFadeOnWithClose &&
						prevTransitionTimer <= m_transitionDescription.FullScreenFadeOnWithCloseStartOffset &&
						m_transitionTimer > m_transitionDescription.FullScreenFadeOnWithCloseStartOffset)
					{
						EngineUiModule.Instance().TriggerUIFadeOn();
					}
					if( AllCloseTransitionsFinished() == true &&
						m_ownerPage.IsReadyToTransitionOff() )
					{
						m_ownerPage.Deactivate();
					}
				}
				break;
                default:
                    break;
			}
		}
		
		/// <summary>
		/// Returns true when no fade is configured. Subclasses can override this and AND in their
		/// own conditions, which delays FinishOpening until all of them hold.
		/// </summary>
		protected virtual bool AllOpenTransitionsFinished()
		{
			bool finished = true;
			if( m_transitionDescription.FullScreenFadeOffWithOpen == true )
			{
				finished &= EngineUiModule.Instance().IsUIFadeFullyOff();
			}

			return ( finished );
		}
		
		/// <summary>
		/// Mirrors the open check: with FullScreenFadeOnWithClose set, Deactivate waits until the
		/// full-screen fade is fully on.
		/// </summary>
		protected virtual bool AllCloseTransitionsFinished()
		{
			bool finished = true;
			if( m_transitionDescription.FullScreenFadeOnWithClose == true )
			{
				finished &= EngineUiModule.Instance().IsUIFadeFullyOn();
			}

			return ( finished );
		}

		protected PageTransitionDescription m_transitionDescription;
		protected UiPage m_ownerPage;
		protected UiPage m_otherPage;
		protected float m_transitionTimer;
	}
}

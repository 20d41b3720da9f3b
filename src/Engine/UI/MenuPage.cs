/*
 * Adds the menu-specific layer over UiPage: choosing which transition animation a page plays when
 * it opens or closes, and playing a back sound. Awake builds transition instances from serialized
 * descriptions and registers this page with each one. The four Open/Close Forward/Backward methods
 * set the direction flag and pick m_currentPageTransition from a matching per-page override, the
 * separate forward or backward transition, or the bidirectional one, then hand over to the base
 * Open or Close. The readiness checks hold transitions back while a UI fade is running. Back audio
 * is set up when the page starts opening and shut down when it finishes closing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine.UI
{
	public abstract class MenuPage : UiPage
	{
		/// <summary>
		/// Pairs another page's id with a transition to use instead of the defaults when that page
		/// is the source or destination of this page's open or close.
		/// </summary>
		[System.Serializable]
		public class TransitionOverride
		{
			/// <summary>
			/// eForward entries are used only for forward opens and closes, eBackward entries only
			/// for backward ones, and eBidirectional entries for both.
			/// </summary>
			public enum EDirectionality
			{
				eBidirectional,
				eForward,
				eBackward
			}

			/// <summary>
			/// Compared against the other page's GetPageId() in GetTransitionOverride.
			/// </summary>
			public int m_targetPageHashId;
			public EDirectionality m_directionality;

			public PageTransitionDescription m_transitionDescription;

			public BasePageTransition m_transition;
		}

		// Flags
		[ShowInUiEditor] public bool m_showPlayerInfo = false;
		[ShowInUiEditor] public bool m_showVoipInfo = false;
		/// <summary>
		/// When false, both directions use m_bidirectionalTransition and the forward and backward
		/// descriptions are ignored by the open and close methods.
		/// </summary>
		[HideInInspector] public bool m_hasSeparateForwardAndBackward = false;

		// Page Transitions
		[HideInInspector] public PageTransitionDescription m_bidirectionalTransitionDescription;
		[HideInInspector] public PageTransitionDescription m_forwardTransitionDescription;
		[HideInInspector] public PageTransitionDescription m_backwardTransitionDescription;

		/// <summary>
		/// Runtime instances built in Awake from the matching descriptions; each stays null if its
		/// description is null or yields no instance.
		/// </summary>
		protected BasePageTransition m_bidirectionalTransition = null;
		protected BasePageTransition m_forwardTransition = null;
		protected BasePageTransition m_backwardTransition = null;

		/// <summary>
		/// Set by each open and close method before the transition is chosen, and left in place for
		/// the rest of that transition.
		/// </summary>
		protected bool m_isTransitionForward = false;

		// Audio
		[SerializeField] protected UiSoundOverride m_backAudioOverride = new UiSoundOverride(UiAudio.ESoundEvent.MenuBack);

		// Internal
		[ShowInUiEditor]
		public bool m_waitForFade = true;

		/// <summary>
		/// Searched in list order by GetTransitionOverride, so the first matching entry wins.
		/// </summary>
		[HideInInspector]
		public List<TransitionOverride> m_overrideTransitions = new List<TransitionOverride>();



		protected MenuPage()
		{
		}



		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		public override EType GetTypeId() { return EType.Menu; }



		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		protected override void Awake()
		{
			base.Awake();

			// Each transition receives RegisterDelegates(this) after it is created, so the
			// transition is tied to this page before any open or close can select it.
			if(m_bidirectionalTransitionDescription != null)
			{
				m_bidirectionalTransition = m_bidirectionalTransitionDescription.GetTransitionInstance();
				if(m_bidirectionalTransition != null)
				{
					m_bidirectionalTransition.RegisterDelegates(this);
				}
			}

			if(m_forwardTransitionDescription != null)
			{
				m_forwardTransition = m_forwardTransitionDescription.GetTransitionInstance();
				if(m_forwardTransition != null)
				{
					m_forwardTransition.RegisterDelegates(this);
				}
			}

			if(m_backwardTransitionDescription != null)
			{
				m_backwardTransition = m_backwardTransitionDescription.GetTransitionInstance();
				if(m_backwardTransition != null)
				{
					m_backwardTransition.RegisterDelegates(this);
				}
			}

			// Unlike the three defaults, every override entry is expected to yield a transition
			// instance.
			if(m_overrideTransitions != null && m_overrideTransitions.Count > 0)
			{
				int count = m_overrideTransitions.Count;
				for(int i = 0; i < count; ++i)
				{
					m_overrideTransitions[i].m_transition = m_overrideTransitions[i].m_transitionDescription.GetTransitionInstance();
					m_overrideTransitions[i].m_transition.RegisterDelegates(this);
				}
			}

			// Adds audio handlers to the page open and close events, so the back sound is
			// initialised once per opening and shut down once per full close.
			OnPageOpenStarted += new Delegate( this.InitialiseAudio );
			OnPageCloseFinished += new Delegate( this.ShutdownAudio );
		}



		////////////////////////////////////////
		// MenuPage interface:
		////////////////////////////////////////
		public virtual void OpenForward(UiPage previousPage)
		{
			// Only open forwards if we're currently off.
			if(m_state != EState.eState_On && m_state != EState.eState_TransitionOn)
			{
				// Opens are ignored while the page is already On or turning on, so a repeated call
				// cannot restart its transition.
				m_isTransitionForward = true;


				// If a transition override exists for the previous page, we use that for the forwards animation.
				BasePageTransition transitionOverride = previousPage != null ? GetTransitionOverride( previousPage.GetPageId(), m_isTransitionForward ) : null;
				if ( transitionOverride != null )
				{
					m_currentPageTransition = transitionOverride;
				}
				else
				{
					// If no override matches, the default is used; with separate transitions off,
					// this is the bidirectional one, which may itself be null.
					m_currentPageTransition = m_hasSeparateForwardAndBackward ? m_forwardTransition : m_bidirectionalTransition;
				}

				// Initial Selection must be setup before Open is called since there could be immediate (and unintended) touch input
				// that may get sent to the UI before the first update.
				ResetInputSelection();

				// The transition has to be chosen before Open runs, because Open plays whatever
				// m_currentPageTransition holds.
				Open(previousPage);
			}
		}



		public virtual void OpenBackward(UiPage previousPage)
		{
			// Only open backwards if we're currently off.
			if(m_state != EState.eState_On && m_state != EState.eState_TransitionOn)
			{
				// A backward open does not reset input selection here, while a backward close does
				// so before Close.
				m_isTransitionForward = false;


				// If a transition override exists for the previous page, we use that for the backwards animation.
				BasePageTransition transitionOverride = previousPage != null ? GetTransitionOverride( previousPage.GetPageId(), m_isTransitionForward ) : null;
				if ( transitionOverride != null )
				{
					m_currentPageTransition = transitionOverride;
				}
				else
				{
					m_currentPageTransition = m_hasSeparateForwardAndBackward ? m_backwardTransition : m_bidirectionalTransition;
				}

				// Here previousPage is the page being left, so overrides keyed on that page decide
				// how this page returns.
				Open(previousPage);
			}
		}



		public virtual void CloseForward(UiPage destinationPage, bool force=false)
		{
			// Only close forwards if we're currently open.
			if(m_state != EState.eState_Off)
			{
				// A close already turning off is ignored unless forced, and a forced close can
				// interrupt it.
				if(m_state != EState.eState_TransitionOff || force)
				{
					m_isTransitionForward = true;

					// A forced close keeps whatever transition is already set, because the
					// transition choice is skipped.
					if ( !force )
					{
						BasePageTransition transitionOverride = destinationPage != null ? GetTransitionOverride( destinationPage.GetPageId(), m_isTransitionForward ) : null;
						if ( transitionOverride != null )
						{
							m_currentPageTransition = transitionOverride;
						}
						else
						{
							m_currentPageTransition = m_hasSeparateForwardAndBackward ? m_forwardTransition : m_bidirectionalTransition;
						}
					}

					Close(destinationPage, force);
				}
			}
		}



		public virtual void CloseBackward(UiPage destinationPage, bool force=false)
		{
			// Only close backwards if we're currently open.
			if(m_state != EState.eState_Off)
			{
				if(m_state != EState.eState_TransitionOff || force)
				{
					m_isTransitionForward = false;

					if ( !force )
					{
						BasePageTransition transitionOverride = destinationPage != null ? GetTransitionOverride( destinationPage.GetPageId(), m_isTransitionForward ) : null;
						if ( transitionOverride != null )
						{
							m_currentPageTransition = transitionOverride;
						}
						else
						{
							m_currentPageTransition = m_hasSeparateForwardAndBackward ? m_backwardTransition : m_bidirectionalTransition;
						}
					}

					// The back sound plays for every backward close that gets this far, forced or
					// not, and only after Awake's open handler has initialised it.
					m_backAudioOverride.Play();

					ResetInputSelection();
					Close(destinationPage, force);
				}
			}
		}



		private BasePageTransition GetTransitionOverride( int targetPageId, bool isForward )
		{
			BasePageTransition transitionOverride = null;
			// Holds the one directionality to exclude. For example, a forward request excludes
			// eBackward, so an entry for the page marked eBidirectional or eForward matches, and a
			// backward request accepts eBidirectional or eBackward.
			TransitionOverride.EDirectionality directionalityCheck = isForward ? TransitionOverride.EDirectionality.eBackward : TransitionOverride.EDirectionality.eForward;
			int count = m_overrideTransitions.Count;
			for( int index = 0; index < count; ++index )
			{
				TransitionOverride transition = m_overrideTransitions[index];

				// exit if found
				if ( targetPageId == transition.m_targetPageHashId && transition.m_directionality != directionalityCheck )
				{
					transitionOverride = transition.m_transition;
					break;
				}
			}

			return transitionOverride;
		}



		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		public override bool IsReadyToTransitionOn()
		{
			// With fade waiting on and a fade in progress, the page may turn on only once the fade
			// is fully off; with no fade running it can turn on at once.
			if(m_waitForFade == true && EngineUiModule.Instance().IsUIFadeFading())
			{
				return EngineUiModule.Instance().IsUIFadeFullyOff();
			}
			return true;
		}



		/// <summary>
		/// The same rule mirrored for closing: during a fade, wait until the fade is fully on.
		/// </summary>
		public override bool IsReadyToTransitionOff()
		{
			if(m_waitForFade == true && EngineUiModule.Instance().IsUIFadeFading())
			{
				return EngineUiModule.Instance().IsUIFadeFullyOn();
			}
			return true;
		}



		protected void InitialiseAudio()
		{
			m_backAudioOverride.Initialise(gameObject);
		}



		protected void ShutdownAudio()
		{
			m_backAudioOverride.Shutdown();
		}



		/// <summary>
		/// Clears the remembered selection so the base page starts from its default selection.
		/// </summary>
		private void ResetInputSelection()
		{
			m_currentSelected = null;
		}
	};
}

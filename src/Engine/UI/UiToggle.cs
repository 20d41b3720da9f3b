/*
 * A selectable UI control that steps left and right through a list of options, taken either from
 * inspector strings or from an ObservableList passed to SetDataSource. The position is kept in
 * m_currentIndex, where -1 means no option. Gamepad left/right in _HandleInput goes through
 * DecrementCurrentIndex or IncrementCurrentIndex, which move the index and may wrap. ToggleChanged
 * then runs the page action found in Awake, plays the toggle sound, reports the normalised
 * position to sound parameter listeners and invokes m_toggleChangeListeners. _Update recolours the
 * arrow images each frame to show which directions can still move, and the toggle sound is
 * initialised when the owner page starts opening and shut down when it finishes closing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Engine.Collections;
using Player;

namespace Engine.UI
{
    public class UiToggle : UiButton, ISoundParameterController
	{
		#region Public Variables
		
		[HideInInspector]
		public Image m_leftButton;

		[HideInInspector]
		public Image m_rightButton;

		//we can use either editor values or reference a list
		[HideInInspector]
		public bool m_usesEditorStrings = false;
		
		/// <summary>
		/// Options used when m_usesEditorStrings is true; otherwise Count, CurrentObject and
		/// stepping all read m_referencedList instead.
		/// </summary>
		public List<string> m_stringOptions = new List<string>();

		//if toggling past the last option, whether to wrap around or stop at list limits
		[HideInInspector]
		public bool m_wrapping = false;

		[HideInInspector]
		public int m_toggleChangeActionId;

		[HideInInspector]
		public UiSoundOverride m_toggleChangeAudioOverride = new UiSoundOverride(UiAudio.ESoundEvent.ButtonToggle);

		[HideInInspector]
		public UnityEvent m_toggleChangeListeners = new UnityEvent();

		[ShowInUiEditor]
		public Color m_arrowEnabledColour = Color.white;

		[ShowInUiEditor]
		public Color m_arrowDisabledColour = Color.black;

		[ShowInUiEditor]
		public bool m_arrowsUseColourOverride = false;

		[HideInInspector]
		public bool m_interactableWhenEmpty = true;

		// interactable refers to when ONLY the empty, visible state is selectable, but we dont want it to allow it to actually be interactable
		[ShowInUiEditor]
		public bool m_ignoreInteractabilityChangeWhenEmpty = false;
		#endregion

		#region Protected Variables
		/// <summary>
		/// Looked up by m_toggleChangeActionId in Awake; stays null if there is no owner page or no
		/// matching action, and ToggleChanged then skips it.
		/// </summary>
		protected UiAction m_toggleChangeAction;

		protected ObservableList<object> m_referencedList;

		/// <summary>
		/// Increment and Decrement do nothing while this is negative, so a toggle with no selection
		/// cannot be stepped.
		/// </summary>
		protected int m_currentIndex = -1;
		#endregion

		#region Event
		protected OnParameterValueSet m_soundParameterChanged;
		/// <summary>
		/// Handlers receive the index divided by the last index, so 0 at the first option and 1 at
		/// the last.
		/// </summary>
		public event OnParameterValueSet ValueChanged
		{
			add { m_soundParameterChanged += value; }
			remove { m_soundParameterChanged -= value; }
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gives 0 when a list source is in use but no list has been set.
		/// </summary>
		public int Count
		{
			get
			{
				return m_usesEditorStrings ? m_stringOptions.Count : m_referencedList == null ? 0 : m_referencedList.Count;
			}
		}

		public bool InteractableWhenEmpty
		{
			get { return m_interactableWhenEmpty; }
			set { m_interactableWhenEmpty = value; }
		}
		#endregion

		#region Public Functions

		/// <summary>
		/// Has no effect when editor strings are used. It moves the change subscription from the
		/// old list to the new one and resets the index to 0, or to -1 for an empty list. A null
		/// list leaves the stored index as it was. Listeners are then invoked so bound content can
		/// refresh.
		/// </summary>
		public void SetDataSource( ObservableList<object> list )
		{
			if (!m_usesEditorStrings)
			{
				if ( m_referencedList != null )
				{
					m_referencedList.OnListChanged -= OnListDataChanged;
				}

				m_referencedList = list;

				if ( m_referencedList != null )
				{
					m_referencedList.OnListChanged += OnListDataChanged;

					// reset our current index
					m_currentIndex = ( m_referencedList.Count > 0 ) ? 0 : -1;
				}

				UpdateInteractibility();
				ToggleInitialised();
			}
		}

		private void OnListDataChanged()
		{

		}

		/// <summary>
		/// Out-of-range values, including any value while no list is set, are ignored without
		/// notice. A valid value only notifies listeners. Unlike stepping, it does not run the page
		/// action, play the sound or raise ValueChanged.
		/// </summary>
		public int CurrentIndex
		{
			get { return m_currentIndex; }
			set
			{
				bool valid = true;

				if ( value < 0 )
				{
					valid = false;
				}
				else if ( m_usesEditorStrings )
				{
					if (value >= m_stringOptions.Count)
					{
						valid = false;
					}
				}
				else if ( m_referencedList == null || value >= m_referencedList.Count )
				{
					valid = false;
				}

				if ( valid )
				{
					m_currentIndex = value;
					OnToggleChange();
				}
			}
		}

		/// <summary>
		/// Returns null when the index is -1 or out of range for the active source, for example
		/// after a list shrinks below the stored index.
		/// </summary>
		public object CurrentObject
		{
			get
			{
				if ( m_usesEditorStrings && m_currentIndex >= 0 && m_currentIndex < m_stringOptions.Count )
				{
					return m_stringOptions[ m_currentIndex ];
				}
				else if ( ( !m_usesEditorStrings ) && m_referencedList != null && m_currentIndex >= 0 && m_currentIndex < m_referencedList.Count )
				{
					return m_referencedList[ m_currentIndex ];
				}

				return null;
			}
		}
		#endregion

		#region Unity Functions
		/// <summary>
		/// Interactability is recomputed on every open, so the arrows match the list's size at that
		/// time.
		/// </summary>
		protected override void OnOwnerPageOpenStarted()
		{
			base.OnOwnerPageOpenStarted();
			UpdateInteractibility();

			m_toggleChangeAudioOverride.Initialise( this.gameObject );
		}

		protected override void OnOwnerPageCloseFinished()
		{
			m_toggleChangeAudioOverride.Shutdown();

			base.OnOwnerPageCloseFinished();
		}

		/// <summary>
		/// Editor-string toggles start on the first option, while list toggles stay at -1 until
		/// SetDataSource. The action search takes the first page action whose id matches.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			if ( m_usesEditorStrings && m_stringOptions.Count > 0 )
			{
				m_currentIndex = 0;
			}

			if ( m_ownerPage != null )
			{
				int actionCount = m_ownerPage.PageActions.Count;
				for ( int i = 0; i < actionCount; ++i )
				{
					UiAction action = m_ownerPage.PageActions[ i ];
					if ( action.ActionId == m_toggleChangeActionId )
					{
						m_toggleChangeAction = action;
						break;
					}
				}
			}

			ToggleInitialised();
		}

		public void IncrementCurrentIndex()
		{
			if ( m_currentIndex >= 0 )
			{
				// max is the last valid index; with 3 options it is 2, so from index 2 the toggle
				// either wraps to 0 or stays put.
				int max = ( m_usesEditorStrings ? m_stringOptions.Count : ( m_referencedList == null ? 0 : m_referencedList.Count ) ) - 1;
				
				if ( m_currentIndex < max )
				{
					++m_currentIndex;
					ToggleChanged();
				}
				else if ( m_wrapping )
				{
					m_currentIndex = 0;
					ToggleChanged();
				}
			}
		}

		public void DecrementCurrentIndex()
		{
			if ( m_currentIndex >= 0 )
			{
				if ( m_currentIndex > 0 )
				{
					--m_currentIndex;
					ToggleChanged();
				}
				else if ( m_wrapping )
				{
					// Wrapping back from index 0 lands on the last option, which is 2 when there
					// are 3 options.
					int max = ( m_usesEditorStrings ? m_stringOptions.Count : ( m_referencedList == null ? 0 : m_referencedList.Count ) )-1;
					m_currentIndex = max;
					ToggleChanged();
				}
			}
		}

		private void ToggleInitialised()
		{
			m_toggleChangeListeners.Invoke();
		}

		/// <summary>
		/// Runs in a fixed order: page action, sound, sound parameter, then listeners.
		/// </summary>
		private void ToggleChanged()
		{
			if ( m_toggleChangeAction != null )
			{
				m_toggleChangeAction.PerformAction( m_ownerPage );
			}

			m_toggleChangeAudioOverride.Play();

			if ( m_soundParameterChanged != null )
			{
				int max = (m_usesEditorStrings ? m_stringOptions.Count : ( m_referencedList == null ? 0 : m_referencedList.Count ) )-1;
				// With 5 options max is 4, so index 2 reports 0.5.
				float value = (float)m_currentIndex / (float)max;
				m_soundParameterChanged( value );
			}

			OnToggleChange();
		}

		protected virtual void OnToggleChange()
		{
			m_toggleChangeListeners.Invoke();
		}

		public override void _HandleInput( Persona persona )
		{
			// Only the currently selected toggle reacts. Left is checked first, so it wins when
			// both are pressed, and the base handler runs in every case.
			if ( m_ownerPage.CurrentSelectable == this )
			{
				UiGamePad input = m_ownerPage.GetInput( persona );
				if ( input != null )
				{
					if ( input._GetPressedLeft() )
					{
						DecrementCurrentIndex();
						input.Consume = true;
					}
					else if ( input._GetPressedRight() )
					{
						IncrementCurrentIndex();
						input.Consume = true;
					}
				}
			}

			base._HandleInput( persona );
		}

		public override void _Update()
		{
			base._Update();

			// Without wrapping, the left arrow dims at index 0 or -1 and the right arrow dims at
			// the last index. With 3 options at index 2, left is lit and right is dimmed. With
			// wrapping, both arrows stay lit while interactable.
			if ( m_arrowsUseColourOverride )
			{
				if ( !interactable )
				{
					m_leftButton.color = m_arrowDisabledColour;
					m_rightButton.color = m_arrowDisabledColour;
				}
				else
				{
					if ( !m_wrapping )
					{
						if ( CurrentIndex <= 0 )
						{
							m_leftButton.color = m_arrowDisabledColour;
						}
						else
						{
							m_leftButton.color = m_arrowEnabledColour;
						}

						int max = (m_usesEditorStrings ? m_stringOptions.Count : ( m_referencedList == null ? 0 : m_referencedList.Count ) )-1;
						if ( m_currentIndex >= max )
						{
							m_rightButton.color = m_arrowDisabledColour;
						}
						else
						{
							m_rightButton.color = m_arrowEnabledColour;
						}
					}
					else
					{
						m_leftButton.color = m_arrowEnabledColour;
					    m_rightButton.color = m_arrowEnabledColour;
					}
				}
			}
		}

		/// <summary>
		/// Reports the same normalised position as ToggleChanged, so sound parameters match the
		/// current setting as soon as focus arrives.
		/// </summary>
		public override void OnSelect( bool instant = false )
		{
			base.OnSelect( instant );

			if ( m_soundParameterChanged != null )
			{
				int max = ( m_usesEditorStrings ? m_stringOptions.Count : ( m_referencedList == null ? 0 : m_referencedList.Count ) ) - 1;
				float value = (float)m_currentIndex / (float)max;
				m_soundParameterChanged( value );
			}
		}
		#endregion

		/// <summary>
		/// Acts only when InteractableWhenEmpty is false. The arrows show only with two or more
		/// options, since a single option has nowhere to move, and interactable follows the same
		/// test unless m_ignoreInteractabilityChangeWhenEmpty is set.
		/// </summary>
		private void UpdateInteractibility()
		{
			if (!InteractableWhenEmpty)
			{
				bool shouldBeObservable = Count > 1;
				m_leftButton.enabled = shouldBeObservable;
				m_rightButton.enabled = shouldBeObservable;

				if (!m_ignoreInteractabilityChangeWhenEmpty )
				{
					interactable = shouldBeObservable;
				}
			}
		} // end of UpdateInteractibility()

		/// <summary>
		/// With no target graphic, the arrow images take the tint instead, with zero fade when
		/// instant. If either arrow is missing, neither is tinted.
		/// </summary>
		protected override void TriggerColourTint( Color targetColor, bool instant )
		{
			base.TriggerColourTint( targetColor, instant );

			if ( targetGraphic == null )
			{
				if ( m_leftButton == null || m_rightButton == null )
				{
					return;
				}

				m_leftButton.CrossFadeColor( targetColor, instant ? 0f : colors.fadeDuration, true, true );
				m_rightButton.CrossFadeColor( targetColor, instant ? 0f : colors.fadeDuration, true, true );
			}
		} // END OF TriggerColourTint

		/// <summary>
		/// With no target graphic, both arrows take the swapped sprite; if either arrow is missing,
		/// neither changes.
		/// </summary>
		protected override void TriggerSpriteSwap( Sprite newSprite )
		{
			base.TriggerSpriteSwap( newSprite );

			if ( targetGraphic == null )
			{
				if ( m_leftButton == null || m_rightButton == null )
				{
					return;
				}

				m_leftButton.overrideSprite = newSprite;
				m_rightButton.overrideSprite = newSprite;
			}
		} // END OF TriggerSpriteSwap
	}

	/// <summary>
	/// Serializable array of toggles; the constructor only passes the size on to ExtendedArray.
	/// </summary>
	[System.Serializable]
	public class UiToggleArray : ExtendedArray<UiToggle>
	{
		public UiToggleArray( int size ) : base( size )
		{

		}
	}
}

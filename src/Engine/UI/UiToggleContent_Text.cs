/*
 * A text label that shows the current option of a UiToggle. OnToggleChange reads the toggle's
 * CurrentObject and writes display text from it; it runs once in Awake and again whenever it is
 * called.
 */
using UnityEngine;

namespace Engine.UI
{
	public class UiToggleContent_Text : UiText, IToggleContent
	{
		#region Inspector Variables
		[SerializeField]
		private UiToggle m_toggleSource;
		#endregion

		#region Private Variables
		private string m_emptyString = string.Empty;
		#endregion
	
		public UiToggle ToggleSource
		{
			get { return m_toggleSource;  }
			set { m_toggleSource = value; }
		}

		protected override void Awake() 
		{
			base.Awake();
			OnToggleChange();
		}
	
		//IToggleContent functions
		public virtual void OnToggleChange()
		{
			// With no toggle source set, the existing text is left untouched.
			if ( m_toggleSource != null )
			{
				object toggleSourceObject = m_toggleSource.CurrentObject;

				//handle different ways the toggle content could be being displayed
				if ( toggleSourceObject != null )
				{
					// Data entries show their m_name, strings show as they are, and anything else
					// uses ToString. A null current object, meaning no selection, clears the text.
					if ( toggleSourceObject is UiToggleDataInt )
					{
						text = ( (UiToggleDataInt)toggleSourceObject ).m_name;
					}
					else if (toggleSourceObject is UiToggleDataString)
					{
						text = ( (UiToggleDataString)toggleSourceObject ).m_name;
					}
					else
					{
						text = ( toggleSourceObject is string ) ? ( (string)toggleSourceObject ) : toggleSourceObject.ToString(); 
					}
				}
				else
				{
					text = m_emptyString;
				}

			}
		}

	} // end of UiToggleContent_Text class
} // end of Engine.UI namespace

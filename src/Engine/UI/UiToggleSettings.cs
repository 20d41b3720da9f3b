/*
 * A toggle variant that can show its setting as a row of pip images instead of arrows and text. In
 * pip mode, each _Update hides the arrows and text, shows one unhighlighted pip per option after
 * the first, and lights as many highlighted pips as CurrentIndex. Outside pip mode it restores the
 * arrows and text and hides every pip. Pip mode reads m_referencedList directly, so it needs a
 * list set through SetDataSource.
 */
using UnityEngine;
using Player;

namespace Engine.UI
{
	public class UiToggleSettings : UiToggle
	{
		[ShowInUiEditor]
		public ImageArray m_pipUnhighlighted;

		[ShowInUiEditor]
		public ImageArray m_pipHighlighted;
		
		[ShowInUiEditor]
		public UiToggleContent_Text m_toggleText;

		private bool m_usePips = false;
		public bool UsePips
		{
			get { return m_usePips; }
			set { m_usePips = value; }
		}

		/// <summary>
		/// The pip counts applied last; each frame compares them with the list size and index, so
		/// pip objects are only switched when one of those changes.
		/// </summary>
		private int m_numHighlightedPips = 0;
		private int m_numUnhighlightedPips = 0;
		
		public override void  _Update ()
		{
			base._Update();

			if (UsePips)
			{
				if (m_leftButton.gameObject.activeSelf == true)
					m_leftButton.gameObject.SetActive(false);
				if (m_rightButton.gameObject.activeSelf == true)
					m_rightButton.gameObject.SetActive(false);
				m_toggleText._SetActive(false);
				
				//set the pips
				if (m_numUnhighlightedPips != m_referencedList.Count-1)
				{
					m_numUnhighlightedPips = m_referencedList.Count-1;
					int listSize = m_referencedList.Count-1;
					for (int i = 0; i < listSize; ++i)
					{
						if (!m_pipUnhighlighted[i].gameObject.activeSelf)
						{
							m_pipUnhighlighted[i].gameObject.SetActive(true);
						}
					}
                    listSize = m_pipUnhighlighted.Length;
					for (int i = Mathf.Max(0, m_numUnhighlightedPips); i < listSize; ++i)
					{
						if (m_pipUnhighlighted[i].gameObject.activeSelf)
						{
							m_pipUnhighlighted[i].gameObject.SetActive(false);
						}
					}
				}
				// At index 2, pips 0 and 1 are lit and the rest hidden; at index 0 or -1, none are
				// lit.
				if (m_numHighlightedPips != CurrentIndex)
				{
					m_numHighlightedPips = CurrentIndex;
					for (int i = 0; i < m_numHighlightedPips; ++i)
					{
						if (!m_pipHighlighted[i].gameObject.activeSelf)
						{
							m_pipHighlighted[i].gameObject.SetActive(true);
						}
					}
                    int listSize = m_pipHighlighted.Length;
					for (int i = Mathf.Max(0, m_numHighlightedPips); i < listSize; ++i)
					{
						if (m_pipHighlighted[i].gameObject.activeSelf)
						{
							m_pipHighlighted[i].gameObject.SetActive(false);
						}
					}
				}
			}
			else
			{
				if (m_leftButton.gameObject.activeSelf == false)
					m_leftButton.gameObject.SetActive(true);
				if (m_rightButton.gameObject.activeSelf == false)
					m_rightButton.gameObject.SetActive(true);
				m_toggleText._SetActive(true);
				
				//reset the showing pips
				int listSize = m_pipUnhighlighted.Length;
				for (int i = 0; i < listSize; ++i)
				{
					if (m_pipUnhighlighted[i].gameObject.activeSelf)
					{
						m_pipUnhighlighted[i].gameObject.SetActive(false);
					}
				}
                listSize = m_pipHighlighted.Length;
                for (int i = 0; i < listSize; ++i)
				{
					if (m_pipHighlighted[i].gameObject.activeSelf)
					{
						m_pipHighlighted[i].gameObject.SetActive(false);
					}
				}
			}
		} // end of _Update()

	} // end of UiToggleSettings class

	/// <summary>
	/// Serializable array of settings toggles; the constructor only passes the size on to
	/// ExtendedArray.
	/// </summary>
	[System.Serializable]
	public class UiToggleSettingsArray : ExtendedArray<UiToggleSettings>
	{
		public UiToggleSettingsArray( int size ) : base( size )
		{

		}
	}
}

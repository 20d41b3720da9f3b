/*
 * Passes a colour and ready state to one vehicle highlight in a fixed set, chosen by id. The
 * highlight and line arrays both default to four slots.
 */
using System;
using Engine.UI;
using UnityEngine;

namespace UI
{
	public class UiButtonVehicleLocalHighlightGroup : UiControl 
	{
		[ShowInUiEditor] public LocalHighlightFixedArray m_highlightArray = new LocalHighlightFixedArray(4);
		[ShowInUiEditor] public UiImageFixedArray m_lineArray = new UiImageFixedArray(4);

		public UiButtonVehicleLocalHighlightGroup()
		{

		}

		//------------------------------------------------------------------------
		[Serializable] public class LocalHighlightFixedArray : Engine.FixedArray<UiButtonVehicleLocalHighlight> 
		{ 
			public LocalHighlightFixedArray(int size) : base(size) { } 
		}

		//------------------------------------------------------------------------
		public void SetColour(int id, Color colour, bool ready)
		{
			// Ids at or beyond the array length, and slots left empty in the editor, are ignored
			// and do not throw.
			if(id<m_highlightArray.Length && m_highlightArray[id] != null)
			{
				m_highlightArray[id].SetColour(colour, ready);
			}
		}
	}
}

/*
 * Tints a highlight's fill and block images with a given colour while keeping each image's own
 * alpha. The optional stripes image is shown only when the ready flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Engine.UI;

namespace UI
{
	public class UiButtonVehicleLocalHighlight : UiControl 
	{
		[ShowInUiEditor] public UiImage m_fill;
		[ShowInUiEditor] public UiImage m_block;
		[ShowInUiEditor] public UiImage m_stripes;

		public UiButtonVehicleLocalHighlight()
		{

		}

		//------------------------------------------------------------------------
		public void SetColour(Color colour, bool ready)
		{
			// Only the RGB channels change; for example, colour (1,0,0,1) on a fill with alpha 0.5
			// gives (1,0,0,0.5).
			Color fillColour = new Color(colour.r, colour.g, colour.b, m_fill.color.a);
			m_fill.color = fillColour;

			Color blockColour = new Color(colour.r, colour.g, colour.b, m_block.color.a);
			m_block.color = blockColour;

			// If we have stripes then update
			if(m_stripes != null)
			{
				m_stripes._SetActive(ready);
			}
		}
	}
}

/*
 * Shows the level's points limit as text and activates the image only when a positive limit is
 * shown.
 */
using UnityEngine;

using Engine.UI;
using GameDesign;

namespace UI
{
	public class TargetScoreIndicator : UiControl
	{
		[ShowInUiEditor]
		public UiText m_targetScoreText;
		[ShowInUiEditor]
		public UiImage m_image;

		public void Initialise()
		{
			bool visible = false;
			string strTargetScore = string.Empty;

			if (m_targetScoreText != null)
			{
				int targetScore = LevelLoadingContext.Instance().PointsLimit;

				// A limit of 0 or less leaves the text empty and the image hidden, while 10 shows
				// "10". A missing text control also keeps the image hidden.
				if (targetScore > 0)
				{
					visible = true;
					strTargetScore = targetScore.ToString();
				}
				
				m_targetScoreText.text = strTargetScore;
			}
			if (m_image != null)
			{

				m_image._SetActive(visible);  
			}
      
		}


	}
}

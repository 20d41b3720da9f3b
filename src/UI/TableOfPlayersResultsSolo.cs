/*
 * Adds per-player arrays of time/score texts, position texts and position tabs to the results
 * table, plus four separate local rank shield groups. All are private inspector-serialized fields
 * with read-only accessors.
 */
using Engine;
using Engine.UI;
using Engine.Audio;
using Engine.Collections;
using UnityEngine;

namespace UI
{
	public class TableOfPlayersResultsSolo : TableOfPlayersResults
	{
		/// <summary>
		/// The four shields are individual fields rather than an array, so each one has its own
		/// property.
		/// </summary>
		[SerializeField]
		private UiRankShieldGroup m_localShieldOne;

		[SerializeField]
		private UiRankShieldGroup m_localShieldTwo;

		[SerializeField]
		private UiRankShieldGroup m_localShieldThree;

		[SerializeField]
		private UiRankShieldGroup m_localShieldFour;

		/// <summary>
		/// Read through getters that return the serialized arrays themselves, so callers change the
		/// contained text and image widgets directly.
		/// </summary>
		[SerializeField]
		private UITextArray m_playerTimeScoreTexts = new UITextArray(0);

		[SerializeField]
		private UITextArray m_playerPosTexts = new UITextArray(0);

		[SerializeField]
		private UiImageArray m_playerPosTabs = new UiImageArray(0);

		public UITextArray PlayerTimeScoreTexts
		{
			get
			{
				return m_playerTimeScoreTexts;
			}
		}

		public UITextArray PlayerPosTexts
		{
			get
			{
				return m_playerPosTexts;
			}
		}

		public UiImageArray PlayerPosTabs
		{
			get
			{
				return m_playerPosTabs;
			}
		}


		public UiRankShieldGroup LocalShieldOne
		{
			get
			{
				return m_localShieldOne;
			}
		}

		public UiRankShieldGroup LocalShieldTwo
		{
			get
			{
				return m_localShieldTwo;
			}
		}

		public UiRankShieldGroup LocalShieldThree
		{
			get
			{
				return m_localShieldThree;
			}
		}

		public UiRankShieldGroup LocalShieldFour
		{
			get
			{
				return m_localShieldFour;
			}
		}
	}
}

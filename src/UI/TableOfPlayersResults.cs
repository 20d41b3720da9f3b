/*
 * Extends the player table with serialized per-player level, division and button arrays and one
 * separate first button. Each is exposed through a getter-only property that returns the stored
 * reference.
 */
using UnityEngine;
using Engine.UI;
using Engine.Collections;
using Player;

namespace UI
{
	public class TableOfPlayersResults : TableOfPlayers 
	{
		/// <summary>
		/// Kept apart from m_buttons and exposed on its own through FirstButton.
		/// </summary>
		[SerializeField]
		private UiButton m_firstButton;

		[SerializeField]
		private LevelIndicatorArray m_playerLevels = new LevelIndicatorArray(0);

		[SerializeField]
		private PlayerDivisionArray m_playerDivisions = new PlayerDivisionArray(0);
		
		[SerializeField]
		private UiButtonArray m_buttons = new UiButtonArray(0);

		public LevelIndicatorArray PlayerLevels
		{
			get
			{
				return m_playerLevels;
			}
		}

		public PlayerDivisionArray PlayerDivisions
		{
			get
			{
				return m_playerDivisions;
			}
		}

		public UiButtonArray Buttons
		{
			get
			{
				return m_buttons;
			}
		}

		public UiButton FirstButton
		{
			get
			{
				return m_firstButton;
			}
		}
	}
}

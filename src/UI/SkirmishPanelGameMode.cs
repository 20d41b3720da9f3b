/*
 * Drives the three game-mode buttons of a skirmish setup page: they are visible unless the panel
 * is Off and pressable only while it is On. When the panel turns On, each button's title is filled
 * from the game-mode property asset, and Elimination is further limited by lobby size. A press
 * stores the chosen mode, plus fixed local-lobby settings, in the shared LevelLoadingContext for
 * later panels to read.
 */
using System.Text;
using UnityEngine;
using Engine;
using Engine.UI;
using Gameplay;

namespace UI
{
	public class SkirmishPanelGameMode : SkirmishPanelBase
	{
		[ShowInUiEditor]
		public UiButton m_buttonOption1;
		[ShowInUiEditor]
		public UiButton m_buttonOption2;
		[ShowInUiEditor]
		public UiButton m_buttonOption3;

		/// <summary>
		/// Set in OnPressed so that coming back (forward false) reselects the same button, and so
		/// Completed can tint it with the page's override colours.
		/// </summary>
		private UiSelectable m_lastSelected;
		private StringBuilder m_stringBuilder = new StringBuilder(128);

		/// <summary>
		/// Index order must match the buttons: 0 is m_buttonOption1, 1 is m_buttonOption2 and 2 is
		/// m_buttonOption3. Both SetState and OnPressed rely on this mapping.
		/// </summary>
		public static readonly EGameMode[] c_buttonId = { EGameMode.Elimination, EGameMode.LocalDeathmatch,EGameMode.Race};

		public override void SetState(EState state, bool forward)
		{
			base.SetState(state, forward);

			m_buttonOption1._SetActive(m_state != EState.Off);
			m_buttonOption2._SetActive(m_state != EState.Off);
			m_buttonOption3._SetActive(m_state != EState.Off);

			m_buttonOption1.interactable = m_state == EState.On;
			m_buttonOption2.interactable = m_state == EState.On;
			m_buttonOption3.interactable = m_state == EState.On;

			if (m_state == EState.On)
			{
				m_skirmishPage.SetActions();

				GameModeSpecificProperties properties = GameAssetSystem.GetAsset<GameModeSpecificProperties>();

				// The loop index picks a button and its mode from c_buttonId at the same index.
				for (int loop = 0; loop < 3; ++loop)
				{
					UiButton button = null;
					if (loop == 0)
					{
						button = m_buttonOption1;
					}
					else if (loop == 1)
					{	
						button = m_buttonOption2;
					}
					else
					{
						button = m_buttonOption3;	
					}

					if (button != null)
					{
						GameModeProperties gameModeProperties = properties.GetProperties(c_buttonId[loop]);
						if (c_buttonId[loop] == EGameMode.Elimination)
						{
							Player.GameLobbyGroup lobby = Player.PersonaManager.Instance().GameLobby;
							// Overrides the On setting above, so Elimination needs exactly one
							// lobby member. For example, with two members the button stays visible
							// but cannot be pressed.
							button.interactable = lobby.MemberCount == 1;

							// Resetting Length reuses the builder. The title becomes the
							// translated mode name followed by a size-16 bracketed single-player
							// note.
							m_stringBuilder.Length = 0;
							m_stringBuilder.Append(Localisation.GetTranslation(gameModeProperties.LocalisationTag));
							m_stringBuilder.AppendFormat(" <size={0}>({1})</size>", 16, Localisation.GetTranslation("lng_single_player_only"));

							button.SetTitleText(m_stringBuilder.ToString());
						}
						else
						{
							button.SetTitleText(Localisation.GetTranslation(gameModeProperties.LocalisationTag));
						}
					}

				}
				// Forward entry selects the first button. Backward entry restores m_lastSelected,
				// which is null if nothing was pressed before.
				if (forward)
				{
					m_skirmishPage.SetSelected(m_buttonOption1, false);
				}
				else
				{
					m_skirmishPage.SetSelected(m_lastSelected, false);
				}
			}

			if (m_state == EState.Completed)
			{
				if (m_lastSelected != null)
				{
					m_lastSelected.SetStateOverride(m_skirmishPage.m_buttonOverrideColourImage, m_skirmishPage.m_buttonOverrideColourText);
				}
			}
			else
			{
				m_buttonOption1.UnsetStateOverride();
				m_buttonOption2.UnsetStateOverride();
				m_buttonOption3.UnsetStateOverride();
			}
		}

		public override void PanelUpdate()
		{
		}

		public override void OnPressed()
		{
			m_lastSelected = m_skirmishPage.CurrentSelectable;

			// Elimination is the fallback when the current selectable is none of the three
			// buttons.
			EGameMode gameMode = EGameMode.Elimination;

			if (m_skirmishPage.CurrentSelectable == m_buttonOption1)
			{
				gameMode = c_buttonId[0];
			}
			if (m_skirmishPage.CurrentSelectable == m_buttonOption2)
			{
				gameMode = c_buttonId[1];
			}
			if (m_skirmishPage.CurrentSelectable == m_buttonOption3)
			{
				gameMode = c_buttonId[2];
			}

			LevelLoadingContext.Instance().LobbyType = ELobbyType.Local;
			LevelLoadingContext.Instance().GameMode = gameMode;
			LevelLoadingContext.Instance().TeamsEnabled = false;
			LevelLoadingContext.Instance().CarSelection = ECarSelection.Free;
		}
	}
}

/*
 * Serves as the multiplayer main menu. Open sets the lobby type to Debug and labels the solo
 * button. The battle and race buttons set the level type on the network select page before moving
 * to it. The tutorial button makes sure the game lobby is active and open, then launches either
 * the race or the battle tutorial depending on the current tutorial stage.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using Multiplayer;
using Gameplay;
using Player;

namespace UI
{
	public class MP_MainMenu : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_MainMenu");
		public override int GetPageId()
		{
			return c_pageId;
		}

		[ShowInUiEditor]
		public UiText	m_soloTitle;


		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);

			LevelLoadingContext.Instance().LobbyType = ELobbyType.Debug;

			if (m_soloTitle != null)
			{
				// set text of button
				m_soloTitle.text = "Solo Game";
			}
		}

		[UiActionable] public void OnNetworkBattlePressed()
		{
			// The level type is stored on the target page instance before Forward. If the page is
			// missing or of another type, nothing happens.
			UiPage page = MenuSystem.Instance().GetPageById(MP_NetworkSelect.c_pageId);
			if (page != null)
			{
				MP_NetworkSelect networkSelect = page as MP_NetworkSelect;
				if (networkSelect != null)
				{
					networkSelect.LevelType = ELevelType.Arena;
					MenuSystem.Instance().Forward(MP_NetworkSelect.c_pageId);
				}
			}
		}

		[UiActionable] public void OnNetworkRacePressed()
		{
			UiPage page = MenuSystem.Instance().GetPageById(MP_NetworkSelect.c_pageId);
			if (page != null)
			{
				MP_NetworkSelect networkSelect = page as MP_NetworkSelect;
				if (networkSelect != null)
				{
					networkSelect.LevelType = ELevelType.Track;
					MenuSystem.Instance().Forward(MP_NetworkSelect.c_pageId);
				}
			}
		}
		[UiActionable] public void OnTutorialGamePressed()
		{
			GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
			// The lobby is activated before it is opened; either step is skipped if already done.
			if (lobby.IsActive == false)
			{
				lobby.ActivateLobby(null);
			}

			if (lobby.IsOpen == false)
			{
				lobby.OpenLobby();
			}
			

			// The race tutorial runs until the tutorial stage reaches HaveFun; from then on the
			// battle tutorial is launched.
			if (Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() != 	Tutorials.TutorialModule.ETutorialStage.HaveFun)
			{
				LevelLoadingContext.Instance().LaunchTutorialRaceContext();
			}
			else
			{
				// This call always passes false.
				bool hasFinishedSecondTutorial = false;
				LevelLoadingContext.Instance().LaunchTutorialBattleContext(hasFinishedSecondTutorial);
			}
		}
	}
}

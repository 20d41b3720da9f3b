/*
 * Lets the player host or join a network game of the level type set by MP_MainMenu. Hosting
 * activates and opens the game lobby, starts a game server, and forwards to the arena lobby, the
 * track lobby or the solo settings page by level type. Joining copies the level type onto the
 * matchmaking page and forwards there.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using Gameplay;
using UnityEngine.UI;
using Multiplayer;
using Player;

namespace UI
{
	public class MP_NetworkSelect : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_NetworkSelect");
		public override int GetPageId()
		{
			return c_pageId;
		}

		[ShowInUiEditor]
		public InputField m_inputField;

		protected ELevelType m_levelType;
		public ELevelType LevelType {get { return m_levelType; } set { m_levelType = value; }}

		[UiActionable]
		public void HostGame()
		{
			GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
			if (lobby.IsActive == false)
			{
                lobby.ActivateLobby(null);
			}

			if (lobby.IsOpen == false)
			{
				lobby.OpenLobby();
			}

			// m_levelType is the backing field of LevelType, so the server and the page chosen
			// below use the same type.
			MMNetworkManager.StartMMGameServer(m_levelType, true);

			switch(LevelType)
			{
				case ELevelType.Arena:
					MenuSystem.Instance().Forward(MP_LobbyArena.c_pageId);
					break;

				case ELevelType.Track:
					MenuSystem.Instance().Forward(MP_LobbyTrack.c_pageId);
					break;

				default:
					MenuSystem.Instance().Forward(MP_SoloGameSettings.c_pageId);
					break;
			}
		}

		[UiActionable]
		public void JoinGame()
		{
			UiPage page = MenuSystem.Instance().GetPageById(MP_Matchmaking.c_pageId);
			if (page != null)
			{
				MP_Matchmaking matchMaking = page as MP_Matchmaking;
				if (matchMaking != null)
				{
					matchMaking.LevelType = this.LevelType;
					MenuSystem.Instance().Forward(MP_Matchmaking.c_pageId);
				}
			}
		}
	}
}

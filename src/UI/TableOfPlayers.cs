/*
 * Holds inspector-serialized arrays of player info widgets and avatars for a player table. The
 * getter-only properties return the stored arrays themselves, so callers fill the widgets.
 */
using UnityEngine;
using Engine.UI;
using Player;

namespace UI
{
	public class TableOfPlayers : UiControl
	{
		[SerializeField]
		private PlayerInfoWidgetArray m_playerInfos = new PlayerInfoWidgetArray(0);

		[SerializeField]
		private PlayerAvatarWithPrestigeArray m_playerAvatars = new PlayerAvatarWithPrestigeArray(0);

		public PlayerInfoWidgetArray PlayerInfos
		{
			get
			{
				return m_playerInfos;
			}
		}


		public PlayerAvatarWithPrestigeArray PlayerAvatars
		{
			get
			{
				return m_playerAvatars;
			}
		}

	}
}

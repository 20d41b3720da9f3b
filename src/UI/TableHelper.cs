/*
 * Holds a lead persona, a game mode and a debug flag for a table UI control, exposed as plain
 * read/write properties with no logic of their own.
 */
using Player;
using UnityEngine;

using Engine;
using Engine.UI;
using Gameplay;

namespace UI
{
	public class TableHelper : UiControl
	{
		private Player.Persona m_leadPersona;
		private EGameMode m_gameModeID;

		private bool m_inDebugMode;

		public EGameMode GameModeID
		{
			get { return m_gameModeID; }
			set { m_gameModeID = value; }
		}

		public Persona LeadPersona
		{
			get { return m_leadPersona; }
			set { m_leadPersona = value; }
		}

		public bool InDebugMode
		{
			get { return m_inDebugMode; }
			set { m_inDebugMode = value; }
		}
	}
}

/*
 * Checks the loaded level's game mode, lobby type and archetype, each only if its test flag is on.
 */
using Gameplay;
using UnityEngine;

namespace GameDesign
{
	public class GDConditionRaceMode : GDCondition
	{
		[SerializeField] private EGameMode m_gameMode;
		[SerializeField] private bool m_testLobbyType;
		[SerializeField] private ELobbyType m_lobbyType = ELobbyType.Local;
		[SerializeField] private bool m_testArchetype;
		[SerializeField] private EGameArchetype m_gameArcheType = EGameArchetype.Battle;

		/// <summary>
		/// Each enabled test must match. With all three tests off, the condition always passes.
		/// </summary>
		[SerializeField]
		private bool m_testGameMode = true;

		public GDConditionRaceMode()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			LevelLoadingContext levelCtx = LevelLoadingContext.Instance();

			if (m_testGameMode && levelCtx.GameMode != m_gameMode) return false;
		    if (m_testLobbyType && levelCtx.LobbyType != m_lobbyType) return false;
		    if (m_testArchetype && levelCtx.GameArchetype != m_gameArcheType) return false;


			return true;
		}
	}
}

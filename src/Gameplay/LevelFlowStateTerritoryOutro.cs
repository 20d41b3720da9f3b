/*
 * Host-controlled outro for territory matches that restores team points from the state-change data
 * before the common outro runs. The static serializer is what the finishing state calls on the
 * host, so what it writes must match what DeserializeTeamEntries reads on entry.
 */
using UnityEngine;
using Engine;
using Progression;

namespace Gameplay
{
	// Territory specialisation of the common outro state
	public class LevelFlowStateTerritoryOutro : LevelFlowStateCommonOutro
	{
		public LevelFlowStateTerritoryOutro(LevelFlow levelFlow) : base(levelFlow)
		{
			m_territoryFlow = levelFlow as LevelFlowTerritory;
		}

		public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowTerritory territoryFlow)
		{
			territoryFlow.SerializeTeamEntries(writer);
		}

		public override bool IsTransitionControlledByHost()
		{
			return true;
		}

		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			// This runs before the base call, so team points and ranks are already updated when
			// the common outro's entry logic runs.
			m_territoryFlow.DeserializeTeamEntries(activationParameters);

			base.OnEnter(activationParameters);
		}

		private LevelFlowTerritory m_territoryFlow;
	}
}

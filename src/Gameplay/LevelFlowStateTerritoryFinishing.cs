/*
 * Host-driven finishing step for territory matches: once every vehicle has finished, the host
 * writes the team points into the state-change data and requests the outro.
 */
using UnityEngine;

namespace Gameplay
{
	public class LevelFlowStateTerritoryFinishing : LevelFlowStateCommonFinishing
	{
		public LevelFlowStateTerritoryFinishing(LevelFlow levelFlow) : base(levelFlow)
		{
			m_territoryFlow = levelFlow as LevelFlowTerritory;
		}

		public override bool IsTransitionControlledByHost()
		{
			return true;
		}

		public override void OnUpdate()
		{
			if (IsHost && HaveAllVehiclesFinished())
			{
				NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
				// Team points go into this data so that each peer entering the outro receives the
				// host's final scores.
				LevelFlowStateTerritoryOutro.SerializeActivationParameters(writer, m_territoryFlow);
				m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
			}
		}

		private LevelFlowTerritory m_territoryFlow;
	}
}

using UnityEngine;
using GameDesign;

namespace Gameplay
{
    /// <summary>
    /// Between rounds: the vehicles come back at the spawn group nearest ahead of the round's
    /// winner; after the round restart time the host starts the countdown.
    /// </summary>
    public class LevelFlowStateEliminationRespawning : LevelFlowState
    {
        protected LevelFlowElimination m_eliminationFlow;
        protected VehicleSpawnGroup m_selectedSpawnGroup;

        public LevelFlowStateEliminationRespawning(LevelFlowElimination levelFlow) : base(levelFlow)
        {
            m_eliminationFlow = levelFlow;
        }

        public VehicleSpawnGroup SelectedSpawnGroup
        {
            get { return m_selectedSpawnGroup; }
        }

        public override bool IsTransitionControlledByHost()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            // The spawn group is chosen from the winner's position before OnRoundRestart runs.
            m_selectedSpawnGroup = SelectSpawnGroup(m_eliminationFlow.GetLocalWinningEntrant());
            m_eliminationFlow.OnRoundRestart();
        }

        protected VehicleSpawnGroup SelectSpawnGroup(GDEntrantObject leadingEntrant)
        {
            SpawnSystemLogicElimination spawnLogic = SpawnPointSystem.Instance().GetCurrentLogic() as SpawnSystemLogicElimination;
            if (spawnLogic == null)
            {
                // Null when the current spawn logic is not the elimination one.
                return null;
            }

            // With no winner, or no winner's vehicle, the group nearest the world origin is
            // chosen.
            Vector3 position = Vector3.zero;
            if (leadingEntrant != null && leadingEntrant.Vehicle != null)
            {
                position = leadingEntrant.Vehicle.transform.position;
            }
            return spawnLogic.GetNearestSpawnGroup(position);
        }

        public override void OnUpdate()
        {
            // Only the host starts the countdown, after the round restart time has passed in this
            // state.
            if (IsHost && m_levelFlow.CurrentStateTime >= m_eliminationFlow.EliminationProperties.RoundRestartDuration)
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.EliminationCountdown);
            }
        }
    }
}

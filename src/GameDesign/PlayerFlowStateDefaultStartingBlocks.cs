/*
 * Holds a player in the starting blocks with vehicle physics disabled, and reapplies that when the
 * vehicle becomes valid late. The player is released to Playing once the level flow reaches play,
 * except during the elimination countdown and respawn phases.
 */
using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateDefaultStartingBlocks : PlayerFlowState
    {
        public PlayerFlowStateDefaultStartingBlocks(PlayerFlow playerFlow) :base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                // Physics stays off for the whole stay. The matching disable in OnLeave passes the
                // same flow component.
                m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
            }
        }

        public override void OnVehicleBecomesValid()
        {
            // Check if controller's pawn was spawned. 
            if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
            }
        }

        public override void OnLeave()
        {
            if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                m_entrant.Vehicle.Modifications.DisableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
            }
        }
        
        public override void OnUpdate()
        {
            // Leave the state when the countdown has officially ended
            ELevelFlowState currentState = LevelFlow.Instance().CurrentState;
            // EliminationCountdown and EliminationRespawning are excluded explicitly, so a player
            // still in the starting blocks stays here during those level states even if they
            // compare at or above Playing.
            if (currentState >= ELevelFlowState.Playing && currentState != ELevelFlowState.EliminationCountdown && currentState != ELevelFlowState.EliminationRespawning)
                m_playerFlow.RequestStateChange(EPlayerFlowState.Playing, null);
        }
    }
}

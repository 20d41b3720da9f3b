/*
 * Takes player control away during the elimination countdown. On the owning machine with a valid
 * vehicle, it returns the player to Playing as soon as the level flow is back in Playing.
 */
using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateEliminationCountdown : PlayerFlowState
    {
        public PlayerFlowStateEliminationCountdown(PlayerFlow playerFlow):base(playerFlow)
        {
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                // Only control is removed on entry; other modifications keep whatever state the
                // previous phase left.
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }
        }

        public override void OnUpdate()
        {
            if (IsLocallyControlled && m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                // Wait for the countdown to finish
                ELevelFlowState levelState = LevelFlow.Instance().CurrentState;
                if (levelState == ELevelFlowState.Playing)
                {
                    m_playerFlow.RequestStateChange(EPlayerFlowState.Playing, null);
                }
            }
        }
    }
}

/*
 * Ends elimination play for a player. After the default finished setup, it hands the vehicle to AI
 * control with weapons off, and turns vehicle physics back on. It then enables player control
 * together with the DisableAbilities modification. Transitions out of this state are left to the
 * owner.
 */
using AI;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateEliminationFinished : PlayerFlowStateDefaultFinished
    {
        public PlayerFlowStateEliminationFinished(PlayerFlow playerFlow):base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                GDVehicleAIComponent vehicleAIComponent = m_entrant.Vehicle.VehicleAI;
                vehicleAIComponent.SetAIControlled(true);
                AIManager.Instance().SetWeaponsEnabled(m_entrant.Vehicle, false);

                m_entrant.Vehicle.Modifications.DisableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
                m_entrant.Vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                m_entrant.Vehicle.Modifications.EnableModification(GDModification.DisableAbilities, m_playerFlow.PlayerFlowComponent);
            }
        }
    };
}

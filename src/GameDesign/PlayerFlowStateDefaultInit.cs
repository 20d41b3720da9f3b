/*
 * Init state used by PlayerFlowDefault and the mode flows: it takes control away from a valid
 * vehicle on entry and on each update requests StartingBlocks, which Update applies in the same
 * frame. Since leaving Init is not owner-controlled, each instance makes this change itself and
 * nothing goes over the network.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateDefaultInit : PlayerFlowState
    {
        public PlayerFlowStateDefaultInit(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }
        }

        public override void OnUpdate()
        {
            m_playerFlow.RequestStateChange(EPlayerFlowState.StartingBlocks);
        }
    }
}

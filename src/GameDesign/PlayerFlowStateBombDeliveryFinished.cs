/*
 * Finished state for bomb delivery that keeps the default behaviour but makes leaving Finished
 * owner-controlled, so only the owner may request it and peers are told.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateBombDeliveryFinished : PlayerFlowStateDefaultFinished
    {
        public PlayerFlowStateBombDeliveryFinished(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }
    }
}

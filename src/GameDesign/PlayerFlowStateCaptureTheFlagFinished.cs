/*
 * Finished state for capture the flag that keeps the default behaviour but makes leaving Finished
 * owner-controlled and sent to peers.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateCaptureTheFlagFinished : PlayerFlowStateDefaultFinished
    {
        public PlayerFlowStateCaptureTheFlagFinished(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }
    }
}

/*
 * Arena flow for capture the flag, pairing the default Init and StartingBlocks states with
 * capture-the-flag Playing and Finished states, registered once from Initialise.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowCaptureTheFlag : PlayerFlowArena
    {
        public PlayerFlowCaptureTheFlag(GDPlayerFlowComponent component)
            : base(component)
        {
        }

        protected override void RegisterPlayerFlowStates()
        {
            RegisterState(EPlayerFlowState.Init, new PlayerFlowStateDefaultInit(this));
            RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks(this));
            RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateCaptureTheFlagPlaying(this));
            RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateCaptureTheFlagFinished(this));
        }
    }
}

/*
 * Arena flow for bounty mode, pairing the default Init and StartingBlocks states with bounty
 * Playing and Finished states; Initialise calls the registration once to fill the state table.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowBounty : PlayerFlowArena
    {
        public PlayerFlowBounty(GDPlayerFlowComponent component)
            : base(component)
        {
        }

        protected override void RegisterPlayerFlowStates()
        {
            RegisterState(EPlayerFlowState.Init, new PlayerFlowStateDefaultInit(this));
            RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks(this));
            RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateBountyPlaying(this));
            RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateBountyFinished(this));
        }
    }
}

/*
 * Arena flow that uses the default state for every phase: Init, StartingBlocks, Playing and
 * Finished; the mode flows swap out only Playing and Finished.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowDefault : PlayerFlowArena
    {
        public PlayerFlowDefault(GDPlayerFlowComponent component)
            : base(component)
        {
        }

        protected override void RegisterPlayerFlowStates()
        {
            RegisterState(EPlayerFlowState.Init, new PlayerFlowStateDefaultInit(this));
            RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks(this));
            RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateDefaultPlaying(this));
            RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateDefaultFinished(this));
        }
    }
}

/*
 * Fixed game limits held as enum values, and car selection rules with Free = 0.
 */
using Gameplay.Mutator;

namespace Gameplay
{
    public enum EConstants
    {
        MaxLocalPlayers = 4,
        MaxEliminationGroupSize = 4,
        MinGroupSizeBeforePrompt = 2,
    }

    public enum ECarSelection
    {
        Free = 0,
        Random,
        Same
    }
}

/*
 * Stages of a player's flow, from Init through play, the elimination phases and finish, with
 * Invalid last.
 */
namespace GameDesign
{
    public enum EPlayerFlowState
    {
        Init,
        StartingBlocks,
        Playing,

        Eliminated,
        EliminationRespawning,
        EliminationDance,
        EliminationCountdown,

        Finished,
        Invalid
    }
}

/*
 * Level types and level-flow states. ELevelFlowState is stored in a byte, so it holds at most 256
 * values, and Invalid comes last at 10.
 */
namespace Gameplay
{
    public enum ELevelType
    {
        Debug = 0,
        Track,
        Arena,
        LocalArena
    }

    public enum ELevelFlowState : byte
    {
        Init = 0,
        VehicleSelection,
        Intro,
        Playing,
        EliminationRespawning,
        EliminationCountdown,
        EliminationDance,
        EliminationDraw,
        Finishing,
        Outro,
        Invalid
    }
}

/*
 * Reports the start-sequence lights state during the level-flow countdown.
 */
using Engine;

namespace Gameplay.CountdownService
{
    public interface ILevelFlowStateCountdownService
    {
        EStartSequenceLights GetCountdownState();
    }
}

using Engine;
using UnityEngine;

/// <summary>
/// A state that transitions on a time
/// </summary>
public class LevelFlowStateDeadline : StateMachineState
{
    public LevelFlowStateDeadline(float deadline)
    {
        Deadline = deadline;
    }

    public float Deadline { get; set; }

    public bool OnDeadlineReached(StateMachine sender, out int priority)
    {
        // Priority is always 0 for this condition.
        priority = 0;
        return Time.time >= Deadline;
    }
}

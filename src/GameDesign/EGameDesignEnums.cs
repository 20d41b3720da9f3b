/*
 * Progression by checkpoints or by waypoints, and the states of an interpolation period.
 */
namespace GameDesign
{
    public enum EProgressionMode
    {
        eCheckpoint,
        eWaypoint
    }

    public enum EFInterpolationPeriodState
    {
        eCurrent,
        eNext,
        eRemembered,
        eJustActivated,
        eJustRemembered
    }
}

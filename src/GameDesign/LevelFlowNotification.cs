/*
 * Notifications about a level's flow: countdown, time remaining, entrants finishing or eliminated,
 * and overtime.
 */
namespace GameDesign
{
    public enum LevelFlowNotification
    {
        Countdown,
        TimeRemaining,
        EntrantFinished,
        EntrantEliminated,
        Overtime,
    }
}

/*
 * Counter update modes 0 to 2, selected per objective through
 * AchievementObjective.m_counterIncrementType.
 */
namespace Engine.Achievements
{
    public enum AchievementCounterIncrementType : int
    {
        increment = 0,
        max = 1,
        bitfieldCount = 2,
    }
}

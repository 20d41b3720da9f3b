/*
 * Achievement target made of a counter mode, an objective value and a notification step; a default
 * value uses increment mode with both numbers 0.
 */
namespace Engine.Achievements
{
    [System.Serializable]
    public struct AchievementObjective
    {
        public AchievementCounterIncrementType m_counterIncrementType;
        public uint m_objective;
        public uint m_notificationIncrement;
    }
}

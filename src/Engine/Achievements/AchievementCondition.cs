/*
 * Pairs an AchievementMonitor with a uint parameter; a default value watches Bespoke with
 * parameter 0.
 */
namespace Engine.Achievements
{
    [System.Serializable]
    public struct AchievementCondition
    {
        public AchievementMonitor m_monitor;
        public uint m_parameter;
    }
}

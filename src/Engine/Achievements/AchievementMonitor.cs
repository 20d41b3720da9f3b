/*
 * Events an achievement condition can watch, numbered 0 to 18 without gaps; AchievementCondition
 * stores one of them in m_monitor next to a uint parameter.
 */
namespace Engine.Achievements
{
    public enum AchievementMonitor : int
    {
        /// <summary>
        /// Bespoke is 0, so a zero-initialized AchievementCondition watches Bespoke.
        /// </summary>
        Bespoke = 0,
        LevelUp = 1,
        PrestigeUp = 2,
        DivisionUp = 3,
        MatchCompletedInAGroup = 4,
        MatchCompletedSpecial = 5,
        MatchCompletedRanked = 6,
        MatchCompletedOnline = 7,
        MatchCompletedOnlineWithVehicle = 8,
        Equip = 9,
        CollectNonSpecial = 10,
        CollectAllNonSpecialOnOneVehicle = 11,
        UseUltimate = 12,
        TutorialCompleted = 13,
        MathCompletedTerritoryWithNoOpponentPoints = 14,
        RaceWonWithoutBeingDestroyed = 15,
        EliminationWonPerfectly = 16,
        PerfectBomb = 17,
        Platinum = 18,
    }
}

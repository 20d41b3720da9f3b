/*
 * Decides when a timed race ends. The plain time check compares the current flow state's elapsed
 * time with the limit, and adds the game mode's overtime duration once overtime is active. The
 * elimination variant adds the playing state's cumulative time and never reports an end while
 * overtime is active. Either check treats a limit of zero or less as no limit.
 */
using UnityEngine;

namespace Gameplay
{
    public abstract class LevelEndCondition
    {
        public abstract bool CheckRaceEndCondition();
    }

    public class LevelEndConditionEliminationTime : LevelEndConditionTime
    {
        LevelFlowStateEliminationPlaying m_playingState = null;

        public LevelEndConditionEliminationTime(int timeLimit, LevelFlowStateEliminationPlaying playingState) : base(timeLimit)
        {
            m_playingState = playingState;
        }

        public override bool CheckRaceEndCondition()
        {
            bool raceEnd = true;
            LevelFlow levelFlow = LevelFlow.Instance();
            // Worked example: a 120 limit, 90 cumulative seconds and 30 seconds in the current
            // state give 120 > 120, which is false, so the race ends.
            if (m_timeLimit <= 0 || levelFlow.OvertimeActive || m_timeLimit > m_playingState.CumulativeStateTime + levelFlow.CurrentStateTime)
            {
                raceEnd = false;
            }
            return raceEnd;
        }
    }

    public class LevelEndConditionTime : LevelEndCondition
    {
        protected int m_timeLimit;
        protected float m_overtimeDuration;

        public LevelEndConditionTime(int timeLimit)
        {
            m_timeLimit = timeLimit;
            m_overtimeDuration = GameModeSpecificProperties.GetCurrentGameModeProperties().OvertimeDuration;
        }

        public override bool CheckRaceEndCondition()
        {
            double elapsedTime = LevelFlowSystem.Instance().GetCurrentStateTime();
            float targetTime = (LevelFlow.Instance().OvertimeActive ? m_timeLimit + m_overtimeDuration : m_timeLimit);
            return (m_timeLimit > 0 && elapsedTime >= targetTime);
        }

        public double ComputeTimeRemaining()
        {
            double currentStateTime = LevelFlowSystem.Instance().GetCurrentStateTime();
            double remainingTime = m_timeLimit - currentStateTime;

            return remainingTime;
        }
    }
}

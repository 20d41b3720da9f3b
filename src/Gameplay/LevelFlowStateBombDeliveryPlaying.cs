/*
 * Drives the playing phase of bomb delivery, reading the point and time limits from the loading
 * context at construction. On each update the host checks whether the match has ended and, if so,
 * requests the finishing state. The end rule combines the highest team score, whether one team
 * holds that score alone, the time limit and overtime. Every machine also raises a time-remaining
 * notification whenever the remaining seconds cross into a new block of ten.
 */
using GameDesign;
using Engine;

namespace Gameplay
{
    public class LevelFlowStateBombDeliveryPlaying : LevelFlowState
    {
        protected LevelFlowBombDelivery m_bombDeliveryFlow;
        protected LevelEndConditionTime m_timeEndCondition;

        private GameModeBombDeliveryProperties m_properties;

        protected int m_pointsLimit;
        protected int m_lastRemainingTime;


        public LevelFlowStateBombDeliveryPlaying(LevelFlow levelFlow) : base(levelFlow) 
        {
            m_bombDeliveryFlow = levelFlow as LevelFlowBombDelivery;
            m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeBombDeliveryProperties;
            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            m_timeEndCondition = new LevelEndConditionTime(loadingContext.TimeLimit);
            m_pointsLimit = loadingContext.PointsLimit;
            m_lastRemainingTime = loadingContext.TimeLimit;
        }
        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);
        }

        public override void OnLeave()
        {
            base.OnLeave();
            // Timer-stopped actions run on leaving only if overtime was active.
            if (m_levelFlow.OvertimeActive && m_properties != null)
            {
                if (m_properties.TimerStoppedActions != null)
                {
                    GDContext context = new GDContext();
                    m_properties.TimerStoppedActions.Execute(ref context);
                }
            }
        }

        public override void OnUpdate()
        {
            if (IsHost && IsBattleFinished())
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Finishing, null);
            }

            int timeRemaining = (int)m_timeEndCondition.ComputeTimeRemaining();
            // Integer division groups the time into blocks of ten. Going from 60 to 59 changes the
            // block from 6 to 5 and notifies with 60, while going from 59 to 58 stays in block 5
            // and does nothing.
            if ((m_lastRemainingTime / 10) != (timeRemaining / 10))
            {
                m_lastRemainingTime = timeRemaining;
                GDEventSystem.Instance().RegisterLevelFlowNotification((int)LevelFlowNotification.TimeRemaining, m_lastRemainingTime + 1, null);
            }
        }

        private bool IsBattleFinished()
        {
            bool isFinished = false;

            int highestScore = 0;
            bool isUnique = IsHighScoreUnique(out highestScore);
            bool isElapsed = IsTimeExpired();
            // Reaching the point limit ends the match at once. Otherwise, in overtime the match
            // ends as soon as one team leads alone or time is reported elapsed; in normal time,
            // elapsed time ends it only with a sole leader and otherwise switches on overtime.
            if (highestScore >= m_pointsLimit)
            {
                isFinished = true;
            }
            else if (m_levelFlow.OvertimeActive)
            {
                isFinished = isUnique || isElapsed;
            }
            else
            {
                if (isElapsed)
                {
                    if (isUnique)
                    {
                        isFinished = true;
                    }
                    else
                    {
                        m_levelFlow.ActivateOvertime();
                    }
                }
            }

            return isFinished;
        }

        private bool IsTimeExpired()
        {
            bool isTimeElapsed = false;

            if (m_timeEndCondition != null)
            {
                isTimeElapsed = m_timeEndCondition.CheckRaceEndCondition();
            }

            return isTimeElapsed;
        }

        private bool IsHighScoreUnique(out int highestScore)
        {
            // Starting from 0 means that when no team has points, the result is not unique. A
            // later team that matches the current top clears uniqueness, so points 2, 3, 3 give a
            // highest score of 3 and not unique.
            highestScore = 0;
            bool isUnique = false;

            for (int i = 0, total = m_bombDeliveryFlow.TeamEntries.Length; i < total; ++i)
            {
                LevelFlowBombDelivery.TeamEntry current = m_bombDeliveryFlow.TeamEntries[i];
                int scoreLoop = current.Points;
                if (scoreLoop == highestScore)
                {
                    isUnique = false;
                }
                else if (scoreLoop > highestScore)
                {
                    highestScore = scoreLoop;
                    isUnique = true;
                }
            }

            return isUnique;
        }
    }
}

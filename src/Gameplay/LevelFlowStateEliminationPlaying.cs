using GameDesign;

namespace Gameplay
{
    /// <summary>
    /// One round of elimination. The host ends the round when at most one entrant is left: at once
    /// when nobody is left, otherwise after the elimination buffer, so that entrants going out
    /// together can still make the round a draw. Past the time limit the round plays on in
    /// overtime.
    /// </summary>
    public class LevelFlowStateEliminationPlaying : LevelFlowState
    {
        private LevelFlowElimination m_eliminationFlow;
        private LevelEndConditionEliminationTime m_timeCondition;
        private bool m_roundStartedInOvertime;
        private double m_cumulativeStateTime;
        private float m_lastEntrantTimer;

        public LevelFlowStateEliminationPlaying(LevelFlowElimination levelFlow) : base(levelFlow)
        {
            m_eliminationFlow = levelFlow;
        }

        public bool RoundStartedInOvertime
        {
            get { return m_roundStartedInOvertime; }
        }

        /// <summary>
        /// Time spent playing in the rounds before the current one.
        /// </summary>
        public double CumulativeStateTime
        {
            get { return m_cumulativeStateTime; }
        }

        public override bool IsTransitionControlledByHost()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            if (m_timeCondition == null)
            {
                m_timeCondition = new LevelEndConditionEliminationTime(m_eliminationFlow.EliminationProperties.TimeLimit, this);
            }

            m_roundStartedInOvertime = m_levelFlow.OvertimeActive;
            m_lastEntrantTimer = 0.0f;
            m_eliminationFlow.OnRoundStart();
        }

        public override void OnUpdate()
        {
            if (!IsHost)
            {
                return;
            }

            if (!m_levelFlow.OvertimeActive && m_timeCondition.CheckRaceEndCondition())
            {
                m_levelFlow.ActivateOvertime();
            }

            GDEntrantObject remainingEntrant = null;
            int remainingCount = 0;
            EntrantSystem entrantSystem = EntrantSystem.Instance();
            for (int i = 0, count = entrantSystem.GetEntrantCount(); i < count; ++i)
            {
                GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                if (entrant.PlayerFlow.CurrentState != EPlayerFlowState.Eliminated)
                {
                    remainingEntrant = entrant;
                    ++remainingCount;
                }
            }

            if (remainingCount > 1)
            {
                return;
            }

            m_lastEntrantTimer += UnityEngine.Time.deltaTime;
            if (remainingCount == 0 || m_lastEntrantTimer >= m_eliminationFlow.EliminationProperties.EliminationBuffer)
            {
                m_eliminationFlow.OnRoundEnded(remainingCount == 1 ? remainingEntrant : null);
            }
        }

        public override void OnLeave()
        {
            m_cumulativeStateTime += m_levelFlow.CurrentStateTime;
        }
    }
}

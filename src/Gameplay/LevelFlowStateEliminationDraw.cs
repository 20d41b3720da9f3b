namespace Gameplay
{
    /// <summary>
    /// A round that ended in a draw: the host's draw data (the entrants drawn out) is carried to
    /// every peer, the vehicles respawn as between rounds, and the round is replayed under the same
    /// number.
    /// </summary>
    public class LevelFlowStateEliminationDraw : LevelFlowStateEliminationRespawning
    {
        public LevelFlowStateEliminationDraw(LevelFlowElimination levelFlow) : base(levelFlow)
        {
        }

        /// <summary>
        /// Write side of the activation data. OnEnter reads it back in the same order.
        /// </summary>
        public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowElimination eliminationFlow)
        {
            eliminationFlow.SerializeEntrantRankings(writer);
            eliminationFlow.SerializeDrawData(writer);
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            if (activationParameters != null)
            {
                m_eliminationFlow.DeserializeEntrantRankings(activationParameters);
                m_eliminationFlow.DeserializeDrawData(activationParameters);
            }
            base.OnEnter(activationParameters);
        }

        public override void OnUpdate()
        {
            float duration = UnityEngine.Mathf.Max(m_eliminationFlow.EliminationProperties.MinDrawDuration, m_eliminationFlow.EliminationProperties.RoundRestartDuration);
            if (IsHost && m_levelFlow.CurrentStateTime >= duration)
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.EliminationCountdown);
            }
        }

        public override void OnLeave()
        {
            m_eliminationFlow.OnRoundLeave(true);
        }
    }
}

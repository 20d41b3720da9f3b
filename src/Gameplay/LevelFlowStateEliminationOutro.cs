namespace Gameplay
{
    /// <summary>
    /// The results of an elimination match, shown with the host's final rankings.
    /// </summary>
    public class LevelFlowStateEliminationOutro : LevelFlowStateCommonOutro
    {
        private LevelFlowElimination m_eliminationFlow;

        public LevelFlowStateEliminationOutro(LevelFlowElimination levelFlow) : base(levelFlow)
        {
            m_eliminationFlow = levelFlow;
        }

        /// <summary>
        /// Write side of the Outro activation data. OnEnter reads it back in the same order.
        /// </summary>
        public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowElimination eliminationFlow)
        {
            eliminationFlow.SerializeEntrantRankings(writer);
        }

        public override bool IsTransitionControlledByHost()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            if (activationParameters != null)
            {
                m_eliminationFlow.DeserializeEntrantRankings(activationParameters);
            }
            base.OnEnter(activationParameters);
        }
    }
}

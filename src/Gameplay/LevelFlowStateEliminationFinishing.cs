namespace Gameplay
{
    /// <summary>
    /// The end of an elimination match. When every vehicle has finished, the host goes to the
    /// outro with the final rankings.
    /// </summary>
    public class LevelFlowStateEliminationFinishing : LevelFlowStateCommonFinishing
    {
        private LevelFlowElimination m_eliminationFlow;

        public LevelFlowStateEliminationFinishing(LevelFlowElimination levelFlow) : base(levelFlow)
        {
            m_eliminationFlow = levelFlow;
        }

        public override bool IsTransitionControlledByHost()
        {
            return true;
        }

        public override void OnUpdate()
        {
            if (IsHost && HaveAllVehiclesFinished())
            {
                NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                LevelFlowStateEliminationOutro.SerializeActivationParameters(writer, m_eliminationFlow);
                m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
            }
        }
    }
}

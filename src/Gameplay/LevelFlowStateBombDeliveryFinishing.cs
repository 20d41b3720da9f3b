/*
 * Finishing state for bomb delivery whose exit the host decides: once every vehicle has finished,
 * the host packs the team entries into the state-change data and requests the outro.
 */
using Engine;

namespace Gameplay
{
    public class LevelFlowStateBombDeliveryFinishing : LevelFlowStateCommonFinishing
    {
        private LevelFlowBombDelivery m_bombDeliveryFlow;

        public LevelFlowStateBombDeliveryFinishing(LevelFlow levelFlow) : base(levelFlow) 
        {
            m_bombDeliveryFlow = levelFlow as LevelFlowBombDelivery;
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnUpdate()
        {
            if (IsHost && LevelFlowStateCommonFinishing.HaveAllVehiclesFinished())
            {
                NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                // Clients rebuild points and ranks from this data in the outro's OnEnter.
                LevelFlowStateBombDeliveryOutro.SerializeActivationParameters(writer, m_bombDeliveryFlow);
                m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
            }
        }
    }
}

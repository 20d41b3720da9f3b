/*
 * Outro state for bomb delivery that restores team points, and the ranks derived from them, from
 * the host's state-change data before running the common outro.
 */
using Engine;
using GameDesign;

namespace Gameplay
{
    public class LevelFlowStateBombDeliveryOutro : LevelFlowStateCommonOutro
    {
        private LevelFlowBombDelivery m_bombDeliveryFlow;

        public LevelFlowStateBombDeliveryOutro(LevelFlow levelFlow) : base(levelFlow) 
        {
            m_bombDeliveryFlow = levelFlow as LevelFlowBombDelivery;
        }

        public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowBombDelivery bombDeliveryFlow)
        {
            bombDeliveryFlow.SerializeTeamEntries(writer);
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            // Reading comes before base.OnEnter, so the entries are current when the common outro
            // starts; it reads exactly what SerializeActivationParameters wrote.
            m_bombDeliveryFlow.DeserializeTeamEntries(activationParameters);
            base.OnEnter(activationParameters);
        }
    }
}

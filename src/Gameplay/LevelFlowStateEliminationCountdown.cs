using Engine;

namespace Gameplay
{
    /// <summary>
    /// The start lights before each elimination round, timed by the round's intro sequence (the
    /// overtime one in overtime); then the round plays.
    /// </summary>
    public class LevelFlowStateEliminationCountdown : LevelFlowState, CountdownService.ILevelFlowStateCountdownService
    {
        private IntroSequencePropertiesEntry m_introSequenceEntry;

        public LevelFlowStateEliminationCountdown(LevelFlowElimination levelFlow) : base(levelFlow)
        {
        }

        public override bool IsTransitionControlledByHost()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            IntroSequenceProperties introProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
            // This is chosen once, on entry; overtime starting mid-countdown does not switch the
            // entry.
            m_introSequenceEntry = m_levelFlow.OvertimeActive ? introProperties.EliminationRoundOvertime : introProperties.EliminationRound;
        }

        public override void OnUpdate()
        {
            // Only the host moves the flow on, since the host controls this state's transitions.
            if (IsHost && m_levelFlow.CurrentStateTime >= m_introSequenceEntry.TotalDuration)
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Playing);
            }
        }

        public EStartSequenceLights GetCountdownState()
        {
            EStartSequenceLights state = EStartSequenceLights.Hidden;
            // Reads as hidden until OnEnter has chosen an entry.
            if (m_introSequenceEntry != null)
            {
                state = (EStartSequenceLights)m_introSequenceEntry.LightTimes.GetStateAtTime((float)m_levelFlow.CurrentStateTime);
            }
            return state;
        }
    }
}

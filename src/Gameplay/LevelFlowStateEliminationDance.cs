using Engine;

namespace Gameplay
{
    /// <summary>
    /// The round winner's celebration. It carries the host's rankings; when the celebration camera
    /// has played, the host goes on to the next round, or to the finish once the points limit is
    /// reached.
    /// </summary>
    public class LevelFlowStateEliminationDance : LevelFlowState
    {
        private LevelFlowElimination m_eliminationFlow;

        public LevelFlowStateEliminationDance(LevelFlowElimination levelFlow) : base(levelFlow)
        {
            m_eliminationFlow = levelFlow;
        }

        /// <summary>
        /// Write side of the activation data. OnEnter reads it back in the same order.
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
            m_eliminationFlow.SendRoundWinMessages(m_eliminationFlow.GetWinningEntrant());
        }

        public override void OnUpdate()
        {
            EliminationCelebrationCameraProperties cameraProperties = GameAssetSystem.GetAsset<CameraProperties>().EliminationCelebration;
            float duration = (cameraProperties != null) ? cameraProperties.AnimationDuration : 0.0f;
            if (IsHost && m_levelFlow.CurrentStateTime >= duration)
            {
                m_levelFlow.RequestStateChange(m_eliminationFlow.IsGameFinished() ? ELevelFlowState.Finishing : ELevelFlowState.EliminationRespawning);
            }
        }

        public override void OnLeave()
        {
            m_eliminationFlow.OnRoundLeave(false);
        }
    }
}

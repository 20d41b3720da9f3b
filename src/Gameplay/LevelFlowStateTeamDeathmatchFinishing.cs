/*
 * Finishing state for team deathmatch, in which the host waits until every vehicle has finished
 * before requesting Outro.
 */
using Engine;

using GameDesign;

namespace Gameplay
{
   public class LevelFlowStateTeamDeathmatchFinishing : LevelFlowStateCommonFinishing
   {
      private LevelFlowTeamDeathmatch m_teamDeathmatchFlow;

      public LevelFlowStateTeamDeathmatchFinishing(LevelFlow levelFlow) : base(levelFlow)
      {
         m_teamDeathmatchFlow = levelFlow as LevelFlowTeamDeathmatch;
      }

      public override void OnUpdate()
      {
         if (IsHost && HaveAllVehiclesFinished())
         {
            NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
            // The activation data is written by
            // LevelFlowStateTeamDeathmatchOutro.SerializeActivationParameters from this team
            // deathmatch flow.
            LevelFlowStateTeamDeathmatchOutro.SerializeActivationParameters(writer, m_teamDeathmatchFlow);
            m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
         }
      }
   }
}

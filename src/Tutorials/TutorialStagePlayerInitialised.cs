/*
 * Once a local lead persona exists, picks the next stage from its saved progression. It requests
 * Complete if the tutorial was already finished, otherwise RaceSetup to start it.
 */
using Player;

namespace Tutorials
{
  public class TutorialStagePlayerInitialised : TutorialStage
  {
    public TutorialStagePlayerInitialised()
      : base(TutorialModule.ETutorialStage.PlayerInitialised)
    {
    }

    public override void Update(float timeStep)
    {
      Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
      if (localLeadPersona == null)
        return;
      if (localLeadPersona.GetDAO<DAOPlayerProgression>().TutorialComplete)
        RequestStageChange(TutorialModule.ETutorialStage.Complete);
      else
        RequestStageChange(TutorialModule.ETutorialStage.RaceSetup);
    }
  }
}

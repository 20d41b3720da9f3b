/*
 * Polls each frame until a local lead persona exists, then requests PlayerInitialised. Until then
 * Update does nothing.
 */
using Player;

namespace Tutorials
{
  public class TutorialStageInitialising : TutorialStage
  {
    public TutorialStageInitialising()
      : base(TutorialModule.ETutorialStage.Initialising)
    {
    }

    public override void Update(float timeStep)
    {
      if (PersonaManager.Instance().LocalLeadPersona == null)
        return;
      RequestStageChange(TutorialModule.ETutorialStage.PlayerInitialised);
    }
  }
}

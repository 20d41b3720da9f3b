/*
 * Opening message stage: once its notification is dismissed, the next Update requests
 * AccelerationMessage.
 */
namespace Tutorials
{
  public class TutorialStageRaceSetup : TutorialStage
  {
    private bool m_messageDismissed;

    public TutorialStageRaceSetup()
      : base(TutorialModule.ETutorialStage.RaceSetup)
    {
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      // Cleared on each entry so that a dismissal from an earlier visit does not skip the message.
      m_messageDismissed = false;
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      if (!m_messageDismissed)
        return;
      RequestStageChange(TutorialModule.ETutorialStage.AccelerationMessage);
    }

    public override void OnNotificationDismissed()
    {
      base.OnNotificationDismissed();
      m_messageDismissed = true;
    }
  }
}

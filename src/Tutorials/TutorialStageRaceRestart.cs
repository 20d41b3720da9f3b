/*
 * Prepares a restart of the tutorial race. It fades the UI off and, when RaceRestart stage
 * properties exist, applies their lap limit to the level loading context. It then waits for the
 * level flow to reach Intro before requesting WeaponTutorial.
 */
namespace Tutorials
{
  public class TutorialStageRaceRestart : TutorialStage
  {
    public TutorialStageRaceRestart()
      : base(TutorialModule.ETutorialStage.RaceRestart)
    {
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      Engine.UI.EngineUiModule.Instance().TriggerUIFadeOff();
      TutorialProperties properties = TutorialModule.Instance().GetProperties();
      if (!(properties.GetStageProperties(TutorialModule.ETutorialStage.RaceRestart) is TutorialStagePropertiesRaceRestart stageProperties))
        return;
      // The limit is set on entry, before the level flow reaches Intro, which is what ends this
      // stage.
      LevelLoadingContext.Instance().LapLimit = stageProperties.LapLimit;
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      if (Gameplay.LevelFlow.Instance().CurrentState != Gameplay.ELevelFlowState.Intro)
        return;
      RequestStageChange(TutorialModule.ETutorialStage.WeaponTutorial);
    }
  }
}

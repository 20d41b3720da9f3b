/*
 * When the first tutorial race ends, this stage shows the finish overlay on the game page. The
 * overlay's outro message and dismiss prompt come from this stage's properties, and the race
 * mode's finished actions run once on entry. Dismissing the notification only sets a flag. The
 * next Update then hides the overlay and requests BattleSetup.
 */
namespace Tutorials
{
  public class TutorialStageFirstRaceFinished : TutorialStage
  {
    private bool m_messageDismissed;
    private UI.MP_Game m_gamePage;
    private TutorialStagePropertiesFirstRaceComplete m_properties;
    private GameDesign.GDContext m_defaultContext = new GameDesign.GDContext();

    public TutorialStageFirstRaceFinished()
      : base(TutorialModule.ETutorialStage.FirstRaceFinished)
    {
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      m_messageDismissed = false;
      TutorialProperties properties = TutorialModule.Instance().GetProperties();
      TutorialProperties.TutorialStageProperties stage = properties.GetStageProperties(Stage);
      m_properties = stage as TutorialStagePropertiesFirstRaceComplete;
      m_gamePage = Engine.UI.MenuSystem.Instance().GetPageById(UI.MP_Game.c_pageId) as UI.MP_Game;
      // If the game page is missing, the early return also skips the finished actions below, not
      // just the overlay setup.
      if (!(m_gamePage != null))
        return;
      m_gamePage.m_tutorialFinishElements.Visible = true;
      m_gamePage.m_tutorialFinishElements.MessageLoctag = m_properties.OutroMessageDetails.MessageLoctag;
      m_gamePage.m_tutorialFinishElements.PromptLoctag = m_properties.OutroMessageDetails.DismissPrompt.PromptText;
      m_gamePage.m_tutorialFinishElements.PromptButton = m_properties.OutroMessageDetails.DismissPrompt.Button;
      Gameplay.GameModeTutorialRaceProperties currentGameModeProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties() as Gameplay.GameModeTutorialRaceProperties;
      // The finished actions run only when the current mode's properties are the tutorial-race
      // kind. They receive the stage's own default context by ref.
      if (currentGameModeProperties == null)
        return;
      currentGameModeProperties.EventFinishedActions.Execute(ref m_defaultContext);
    }

    public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
    {
      base.Shutdown(nextStageId);
      // Shutdown only drops references. The overlay is made invisible in Update, before the stage
      // change is requested.
      m_gamePage = null;
      m_properties = null;
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      if (!m_messageDismissed)
        return;
      m_gamePage.m_tutorialFinishElements.Visible = false;
      RequestStageChange(TutorialModule.ETutorialStage.BattleSetup);
    }

    public override void OnNotificationDismissed()
    {
      base.OnNotificationDismissed();
      m_messageDismissed = true;
    }
  }
}

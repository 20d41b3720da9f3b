/*
 * Asks the player whether to quit the tutorial or keep playing. Entry resets all three flags,
 * posts the notification and awards the tutorial achievement. A plain dismissal continues to
 * HaveFun. The notification's action marks a quit, which unpauses the game and marks the tutorial
 * complete.
 */
using Gameplay;
using UnityEngine;

namespace Tutorials
{
  public class TutorialStageQuitOrContinue : TutorialStage
  {
    private bool m_messageDismissed;
    private bool m_messageProcessed;
    private bool m_quitTriggered;

    public TutorialStageQuitOrContinue()
      : base(TutorialModule.ETutorialStage.QuitOrContinue)
    {
    }

    public bool MessageDismissed
    {
      get => m_messageDismissed;
      set => m_messageDismissed = value;
    }

    public bool TriggerQuit
    {
      get => m_quitTriggered;
      set => m_quitTriggered = value;
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      m_messageProcessed = false;
      m_messageDismissed = false;
      m_quitTriggered = false;
      // Reuses the HaveFun stage's PlayForFun notification; the achievement is awarded on entry, before the
      // player chooses.
      GameDesign.GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.PlayForFun);
      TutorialModule.Instance().AwardTutorialAchievement();
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      // m_messageProcessed makes the outcome run once, even though Update keeps being called after
      // the dismissal.
      if (!m_messageDismissed || m_messageProcessed)
        return;
      m_messageProcessed = true;
      // For example, an action press sets both flags, so OnMessageQuit runs. A plain dismissal
      // leaves m_quitTriggered false, so the stage returns to HaveFun.
      if (m_quitTriggered)
        OnMessageQuit();
      else
        OnMessageDismiss();
    }

    /// <summary>
    /// m_quitTriggered is not touched here, so a value set earlier through TriggerQuit still
    /// decides the outcome.
    /// </summary>
    public override void OnNotificationDismissed() => m_messageDismissed = true;

    public override void OnNotificationAction()
    {
      base.OnNotificationAction();
      m_messageDismissed = true;
      m_quitTriggered = true;
    }

    private void OnMessageQuit()
    {
      GameStateLevel gameStateLevel = GameStateLevel.Instance();
      if (gameStateLevel != null)
        gameStateLevel.SetGamePaused(false, false);
      // No stage change is requested on this path; SetTutorialComplete is the exit.
      TutorialModule.Instance().SetTutorialComplete();
    }

    private void OnMessageDismiss() => RequestStageChange(TutorialModule.ETutorialStage.HaveFun);
  }
}

/*
 * This is the free-play stage of the battle tutorial. If the level is playing on entry, every
 * registered health pickup that is not already active is reactivated, and the PlayForFun
 * notification is posted. The notification pauses the game when it opens, except when the stage
 * was entered from QuitOrContinue. Dismissing it unpauses the game and sets MessageDismissed.
 * Shutdown empties and drops the pickup list.
 */
using GameDesign;

namespace Tutorials
{
  public class TutorialStageHaveFun : TutorialStage
  {
    private bool m_messageDismissed;
    private bool m_triggerPauseRequired;
    private System.Collections.Generic.List<GDObject> m_healthPickupObjects;

    public TutorialStageHaveFun()
      : base(TutorialModule.ETutorialStage.HaveFun)
    {
    }

    public bool MessageDismissed => m_messageDismissed;

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      // The pause on open is skipped only when arriving from QuitOrContinue; entering from any
      // other stage requires it.
      m_triggerPauseRequired = previousStageId != TutorialModule.ETutorialStage.QuitOrContinue;
      Gameplay.LevelFlow pickupLevelFlow = Gameplay.LevelFlow.Instance();
      if (pickupLevelFlow != null && pickupLevelFlow.CurrentState == Gameplay.ELevelFlowState.Playing)
      {
        // The capacity of 10 is only a starting size; GetObjectsOfCategory fills the list.
        m_healthPickupObjects = new System.Collections.Generic.List<GDObject>(10);
        GDObjectRegistry.GetObjectsOfCategory(GDObjectCategory.HealthPickup, m_healthPickupObjects);
        GDObjectStatus newStatus = GDObjectStatus.Active;
        int count = m_healthPickupObjects.Count;
        for (int index = 0; index < count; ++index)
        {
          GDObject healthPickupObject = m_healthPickupObjects[index];
          // Null entries and pickups that are already active are skipped. SetStatus takes the
          // object's context by ref through a local variable.
          if (!(healthPickupObject == null) && healthPickupObject.Status != GDObjectStatus.Active)
          {
            GDContext healthPickupContext = healthPickupObject.Context;
            healthPickupObject.SetStatus(newStatus, ref healthPickupContext);
          }
        }
      }
      // The level flow is checked again on its own, so the intro message depends only on the state
      // being Playing at this point.
      Gameplay.LevelFlow introLevelFlow = Gameplay.LevelFlow.Instance();
      if (introLevelFlow == null || introLevelFlow.CurrentState != Gameplay.ELevelFlowState.Playing)
        return;
      TriggerIntroMessage();
    }

    public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
    {
      base.Shutdown(nextStageId);
      if (m_healthPickupObjects == null)
        return;
      m_healthPickupObjects.Clear();
      m_healthPickupObjects = null;
    }

    public void TriggerIntroMessage()
    {
      GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.PlayForFun);
    }

    public override void OnNotificationOpened(UI.TutorialModeMessage messageDetails)
    {
      if (!m_triggerPauseRequired)
        return;
      GameStateLevel gameStateLevel = GameStateLevel.Instance();
      if (!(gameStateLevel != null))
        return;
      // Clearing the flag means only the first opened notification pauses the game.
      gameStateLevel.SetGamePaused(true, true);
      m_triggerPauseRequired = false;
    }

    public override void OnNotificationDismissed()
    {
      GameStateLevel gameStateLevel = GameStateLevel.Instance();
      if (gameStateLevel != null)
      {
        // The unpause runs on every dismissal when a GameStateLevel exists. m_messageDismissed is
        // set even when there is no GameStateLevel.
        gameStateLevel.SetGamePaused(false, true);
        m_triggerPauseRequired = false;
      }
      m_messageDismissed = true;
    }
  }
}

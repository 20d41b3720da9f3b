/*
 * Teaches the mega ability in the battle tutorial. On entry it enables mega charging for the local
 * lead entrant and subscribes to the mega weapon's activation event. It also builds an on-screen
 * indicator whose score becomes 1 once the ability fires, and posts the MegaPrompt notification.
 * Update waits until the mega has been triggered and is no longer active, then requests
 * QuitOrContinue.
 */
using GameDesign;
using UnityEngine;

namespace Tutorials
{
  public class TutorialStageMegaTutorial : TutorialStage
  {
    private bool m_megaTriggered;

    public TutorialStageMegaTutorial()
      : base(TutorialModule.ETutorialStage.MegaTutorial)
    {
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      // The flag is reset on every entry, so both the indicator and Update start from "not
      // triggered".
      m_megaTriggered = false;
      GDEntrantObject localLeadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
      if (localLeadEntrant != null && localLeadEntrant.Vehicle != null && localLeadEntrant.Vehicle.IsValid)
      {
        GDVehicleObject vehicle = localLeadEntrant.Vehicle;
        if (vehicle.MegaWeapon != null)
          vehicle.MegaWeapon.OnWeaponActivated += OnMegaAbilityActivated;
        // Mega charging is turned on only when the entrant's player flow is the tutorial battle
        // flow.
        if (localLeadEntrant.PlayerFlow.PlayerFlow is PlayerFlowTutorialBattle playerFlow)
          playerFlow.SetMegaChargeEnabled(true);
      }
      TutorialProperties properties = TutorialModule.Instance().GetProperties();
      if (properties.GetStageProperties(Stage) is TutorialStagePropertiesMegaTutorial stageProperties)
      {
        TutorialProperties.OsdIndicatortProperties indicatorProperties = stageProperties.IndicatorProperties;
        // m_indicatorDetails is inherited. It is left unchanged when the stage properties are of
        // another type.
        m_indicatorDetails = new MegaTutorialIndicatorDetails(indicatorProperties.GetMessageText(), indicatorProperties.TargetScore, indicatorProperties.Icon, this);
      }
      GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.MegaPrompt);
    }

    public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
    {
      base.Shutdown(nextStageId);
      GDEntrantObject localLeadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
      if (localLeadEntrant != null && localLeadEntrant.Vehicle != null && localLeadEntrant.Vehicle.IsValid)
      {
        GDVehicleObject vehicle = localLeadEntrant.Vehicle;
        if (!m_megaTriggered || !(vehicle.MegaWeapon != null))
          return;
        vehicle.MegaWeapon.OnWeaponActivated -= OnMegaAbilityActivated;
      }
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      GDEntrantObject localLeadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
      if (localLeadEntrant == null || localLeadEntrant.Vehicle == null || !localLeadEntrant.Vehicle.IsValid)
        return;
      GDVehicleObject vehicle = localLeadEntrant.Vehicle;
      // The stage ends after the mega finishes, not when it starts. For example, triggered and
      // still active keeps waiting; triggered and inactive requests QuitOrContinue.
      if (!m_megaTriggered || !(vehicle.MegaWeapon != null) || vehicle.MegaWeapon.IsActive)
        return;
      RequestStageChange(TutorialModule.ETutorialStage.QuitOrContinue);
    }

    /// <summary>
    /// The event handler only records the activation; Update acts on it on a later frame.
    /// </summary>
    private void OnMegaAbilityActivated(GDWeaponComponent megaWeaponComponent) => m_megaTriggered = true;

    protected class MegaTutorialIndicatorDetails : OsdIndicatorDetails
    {
      private TutorialStageMegaTutorial m_stage;

      public MegaTutorialIndicatorDetails(
        string messageLoctag,
        int targetScore,
        Sprite targetIcon,
        TutorialStageMegaTutorial stage)
        : base(messageLoctag, targetScore, targetIcon)
      {
        m_stage = stage;
      }

      /// <summary>
      /// Returns 1 once the stage's mega flag is set and 0 otherwise, including when no stage is
      /// attached.
      /// </summary>
      public override int GetCurrentScore() => (m_stage != null && m_stage.m_megaTriggered ? 1 : 0) != 0 ? 1 : 0;
    }
  }
}

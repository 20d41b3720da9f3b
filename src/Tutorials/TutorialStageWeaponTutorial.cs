/*
 * Runs during the tutorial race. While the race is still going, it posts the WeaponUse
 * notification once the local lead vehicle has at least one enabled weapon. When the level flow
 * reaches Finishing or later, it asks for open notifications to close. It then requests
 * FirstRaceFinished once no message is marked visible. Both flags are also settable from outside;
 * this class only resets them on entry and clears visibility on dismissal.
 */
using GameDesign;
using Gameplay;

namespace Tutorials
{
  public class TutorialStageWeaponTutorial : TutorialStage
  {
    private bool m_messageTriggered;
    private bool m_messageVisible;

    public TutorialStageWeaponTutorial()
      : base(TutorialModule.ETutorialStage.WeaponTutorial)
    {
    }

    public bool MessageTriggered
    {
      get => m_messageTriggered;
      set => m_messageTriggered = value;
    }

    public bool MessageVisible
    {
      get => m_messageVisible;
      set => m_messageVisible = value;
    }

    public override void Initialise(TutorialModule.ETutorialStage previousStageId)
    {
      base.Initialise(previousStageId);
      m_messageTriggered = false;
      m_messageVisible = false;
    }

    public override void Update(float timeStep)
    {
      base.Update(timeStep);
      LevelFlow levelFlow = LevelFlow.Instance();
      // Relies on Finishing and every later state ranking after it in ELevelFlowState order.
      if (levelFlow != null && levelFlow.CurrentState >= ELevelFlowState.Finishing)
      {
        // The stage change waits while a message is still marked visible. ShouldCloseNotification
        // returning true in this state is what lets that message be dismissed.
        if (m_messageVisible)
          return;
        RequestStageChange(TutorialModule.ETutorialStage.FirstRaceFinished);
      }
      else
      {
        bool hasUsableWeapon = false;
        GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
        GDVehicleObject vehicleObject = localLeadEntrant != null ? localLeadEntrant.Vehicle : null;
        if (vehicleObject != null)
        {
          int length = vehicleObject.Weapons.Length;
          for (int index = 0; index < length; ++index)
          {
            GDWeaponComponent weapon = vehicleObject.Weapons[index];
            // One enabled weapon is enough; a null vehicle or only disabled weapons leave hasUsableWeapon
            // false.
            if (weapon != null && !weapon.IsTemporarilyDisabled)
              hasUsableWeapon = true;
          }
        }
        // For example, a vehicle with one enabled weapon and both flags false posts the message.
        // The same vehicle with m_messageVisible true posts nothing.
        if (!hasUsableWeapon || m_messageVisible || m_messageTriggered)
          return;
        TriggerWeaponUseMessage();
      }
    }

    /// <summary>
    /// Uses the same Finishing-or-later test as Update, so an open weapon message is closed as the
    /// race ends.
    /// </summary>
    public override bool ShouldCloseNotification()
    {
      bool shouldClose = false;
      LevelFlow levelFlow = LevelFlow.Instance();
      if (levelFlow != null && levelFlow.CurrentState >= ELevelFlowState.Finishing)
        shouldClose = true;
      return shouldClose;
    }

    public override void OnNotificationDismissed()
    {
      base.OnNotificationDismissed();
      m_messageVisible = false;
    }

    private void TriggerWeaponUseMessage() => GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.WeaponUse);
  }
}

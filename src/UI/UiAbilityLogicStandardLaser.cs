/*
 * Shows a heat-meter laser as a fill that drains as heat builds. The indicator switches to the
 * Reloading state while the cooldown instance reports overheating.
 */
using GameDesign;

namespace UI
{
  public class UiAbilityLogicStandardLaser : UiAbilityLogicWeapon
  {
    private GDCooldownHeatMeterInstance m_cooldownInstance;

    public UiAbilityLogicStandardLaser(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cooldownInstance = m_abilityInterface.GetWeaponComponent(m_cachedWeaponType).Cooldown as GDCooldownHeatMeterInstance;
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      if (m_cooldownInstance != null && m_cooldownInstance.IsOverheating)
        return UiAbilityLogic.EState.Reloading;
      return UiAbilityLogic.EState.Active;
    }

    protected override float GetAbilityTween()
    {
      // The fill is the inverse of heat: a heat tween of 0.3 gives 0.7. Without a heat-meter
      // cooldown the fill stays full.
      return m_cooldownInstance == null ? 1f : 1f - m_cooldownInstance.HeatTween;
    }

    protected override bool GetRechargeActive()
    {
      return true;
    }

    protected override bool AmmoSmoothingEnabled()
    {
      return false;
    }
  }
}

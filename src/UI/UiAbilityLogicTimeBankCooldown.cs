/*
 * Shows a time-bank power-up as a fill of its current timer against the asset's total time. The
 * cooldown instance and its asset are cached at construction, and the state is always Active. The
 * indicator shows only when the base rules and the ability's enabled flag both allow it.
 */
using GameDesign;

namespace UI
{
  public class UiAbilityLogicTimeBankCooldown : UiAbilityLogicWeapon
  {
    private GDCooldownPowerupTimeBankInstance m_cachedTimeBankCooldownInstance;
    private GDCooldownPowerupTimeBank m_cachedTimeBankCooldownAsset;

    public UiAbilityLogicTimeBankCooldown(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cachedTimeBankCooldownInstance = this.GetCooldownInstance();
      if (m_cachedTimeBankCooldownInstance == null)
        return;
      m_cachedTimeBankCooldownAsset = m_cachedTimeBankCooldownInstance.CooldownAsset as GDCooldownPowerupTimeBank;
    }

    protected override bool ShouldBeVisible()
    {
      return base.ShouldBeVisible() && this.GetAbilityEnabled();
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      return UiAbilityLogic.EState.Active;
    }

    protected override float GetAbilityTween()
    {
      float tween = 1f;
      // Timer over the asset's total time, e.g. 5 of 20 gives 0.25; without a time-bank cooldown
      // the fill stays full.
      if (m_cachedTimeBankCooldownInstance != null && m_cachedTimeBankCooldownAsset != null)
        tween = m_cachedTimeBankCooldownInstance.CurrentTimer / m_cachedTimeBankCooldownAsset.Time;
      return tween;
    }

    private GDCooldownPowerupTimeBankInstance GetCooldownInstance()
    {
      GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(m_cachedWeaponType);
      return !(weaponComponent != null) ? null : weaponComponent.Cooldown as GDCooldownPowerupTimeBankInstance;
    }
  }
}

/*
 * Shows a hold-to-charge weapon's charge level as the indicator's fill. It reads the current
 * charge from the weapon's cooldown instance and the full charge duration from that instance's
 * asset, both cached once at construction.
 */
using GameDesign;

namespace UI
{
  public class UiAbilityLogicHoldToCharge : UiAbilityLogicWeapon
  {
    private GDCooldownHoldChargeInstance m_cachedCooldownInstance;
    private GDCooldownHoldCharge m_cachedCooldownAsset;

    public UiAbilityLogicHoldToCharge(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      // Without a weapon component or a hold-charge cooldown, both caches stay null and the tween
      // below stays at 0.
      if (!(m_weaponComponent != null))
        return;
      m_cachedCooldownInstance = m_weaponComponent.Cooldown as GDCooldownHoldChargeInstance;
      if (m_cachedCooldownInstance == null)
        return;
      m_cachedCooldownAsset = m_cachedCooldownInstance.CooldownAsset as GDCooldownHoldCharge;
    }

    protected override float GetAbilityTween()
    {
      float tween = 0.0f;
      if (m_cachedCooldownInstance != null && m_cachedCooldownAsset != null)
      {
        float currentCharge = m_cachedCooldownInstance.CurrentCharge;
        // The fill is charge over duration: 0.5 charged of a 2-second charge gives 0.25, and no
        // charge leaves 0.
        if (currentCharge > 0.0)
          tween = currentCharge / m_cachedCooldownAsset.ChargeDuration;
      }
      return tween;
    }

    protected override bool AmmoSmoothingEnabled()
    {
      return false;
    }
  }
}

/*
 * Shows a mega weapon's cooldown as a charge meter. The cooldown instance and its asset are cached
 * once at construction, and the state stays Reloading until the instance reports ready. The fill
 * is the current charge against the charge required to use the weapon.
 */
using GameDesign;

namespace UI
{
  public class UiAbilityLogicMega : UiAbilityLogicWeapon
  {
    private GDCooldownMegaInstance m_cachedMegaCooldownInstance;
    private GDCooldownMega m_cachedMegaCooldownAsset;

    public UiAbilityLogicMega(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cachedMegaCooldownInstance = this.GetMegaCooldown();
      if (m_cachedMegaCooldownInstance == null)
        return;
      m_cachedMegaCooldownAsset = m_cachedMegaCooldownInstance.CooldownAsset as GDCooldownMega;
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      UiAbilityLogic.EState eState = UiAbilityLogic.EState.Reloading;
      if (m_cachedMegaCooldownInstance != null && m_cachedMegaCooldownInstance.IsReady())
        eState = UiAbilityLogic.EState.Active;
      return eState;
    }

    protected override float GetAbilityTween()
    {
      float tween = 1f;
      if (m_cachedMegaCooldownInstance != null && m_cachedMegaCooldownAsset != null)
      {
        float chargeRequiredToUse = m_cachedMegaCooldownAsset.ChargeRequiredToUse;
        // The fill is charge over requirement, e.g. 30 of 120 gives 0.25; a requirement of zero or
        // less leaves the fill full at 1.
        if (chargeRequiredToUse > 0.0)
          tween = m_cachedMegaCooldownInstance.CurrentCharge / chargeRequiredToUse;
      }
      return tween;
    }

    private GDCooldownMegaInstance GetMegaCooldown()
    {
      // Looked up by the cached weapon type; a cooldown of another kind yields null, which the
      // other methods treat as Reloading with a full fill.
      return m_abilityInterface.GetWeaponComponent(m_cachedWeaponType).Cooldown as GDCooldownMegaInstance;
    }
  }
}

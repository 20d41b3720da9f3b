/*
 * Shows a standard power-up cooldown in either single-charge or multi-charge form, chosen at
 * construction from the asset's charge count. Single-charge power-ups toggle between Active and
 * Reloading. Multi-charge ones always report the Mixed state, which makes Update drive a separate
 * multi-charge display with the charge fraction and fire an animation trigger whenever a charge is
 * gained. In both forms the fill follows the cooldown timer, and the indicator is visible only
 * when the base rules and the ability's enabled flag both allow it.
 */
using Engine;
using GameDesign;
using System;

namespace UI
{
  public class UiAbilityLogicStandardPowerupCooldown : UiAbilityLogicWeapon
  {
    private enum ECooldownType
    {
      Standard,
      MultiCharge
    }

    private ECooldownType m_cooldownType;
    private GDCooldownPowerupStandardInstance m_cachedPowerupCooldownInstance;
    private GDCooldownPowerupStandard m_cachedPowerupCooldownAsset;
    /// <summary>
    /// Starts at 3, so no gain animation fires on the first frame unless more than three charges
    /// are available.
    /// </summary>
    private int m_chargesLastFrame = 3;

    public UiAbilityLogicStandardPowerupCooldown(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cooldownType = UiAbilityLogicStandardPowerupCooldown.ECooldownType.Standard;
      m_cachedPowerupCooldownInstance = this.GetPowerupCooldownInstance();
      if (m_cachedPowerupCooldownInstance == null)
        return;
      m_cachedPowerupCooldownAsset = m_cachedPowerupCooldownInstance.CooldownAsset as GDCooldownPowerupStandard;
      // More than one charge selects multi-charge mode; a missing or single-charge asset keeps the
      // standard mode.
      if (!(m_cachedPowerupCooldownAsset != null) || m_cachedPowerupCooldownAsset.Charges <= 1)
        return;
      m_cooldownType = UiAbilityLogicStandardPowerupCooldown.ECooldownType.MultiCharge;
    }

    public override void Update()
    {
      base.Update();
      // Runs after the base update and only for visible indicators in the Mixed state, which only
      // multi-charge power-ups report.
      if (m_abilityInterface == null || !m_visible || this.GetAbilityState() != UiAbilityLogic.EState.Mixed)
        return;
      this.UpdateMixedState();
    }

    protected override bool ShouldBeVisible()
    {
      return base.ShouldBeVisible() && this.GetAbilityEnabled();
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      UiAbilityLogic.EState eState = UiAbilityLogic.EState.Reloading;
      switch (m_cooldownType)
      {
        case UiAbilityLogicStandardPowerupCooldown.ECooldownType.Standard:
          // Being ready or holding at least one charge counts as Active; a missing cooldown
          // instance stays Reloading.
          if (m_cachedPowerupCooldownInstance != null && (m_cachedPowerupCooldownInstance.IsReady() || m_cachedPowerupCooldownInstance.AvailableCharges > 0))
          {
            eState = UiAbilityLogic.EState.Active;
            break;
          }
          break;
        case UiAbilityLogicStandardPowerupCooldown.ECooldownType.MultiCharge:
          eState = UiAbilityLogic.EState.Mixed;
          break;
      }
      return eState;
    }

    protected override float GetAbilityTween()
    {
      float tween = 1f;
      if (m_cachedPowerupCooldownInstance != null && m_cachedPowerupCooldownAsset != null)
      {
        if (!m_cachedPowerupCooldownInstance.IsReady())
        {
          float interChargeDuration = m_cachedPowerupCooldownAsset.InterChargeDuration;
          float sectionDuration = m_cachedPowerupCooldownInstance.CurrentTimer;
          // Multi-charge spreads the timer over three intervals: a 2-second interval gives 6
          // seconds, so 1.5 seconds left shows 0.75.
          int intervalCount = m_cooldownType == UiAbilityLogicStandardPowerupCooldown.ECooldownType.MultiCharge ? 3 : 1;
          float totalDuration = interChargeDuration * (float) intervalCount;
          // Progress rising to 1 as the timer runs out, e.g. 0.5s left of 2s gives 0.75; a zero
          // or negative total gives 0 rather than a division by zero.
          tween = totalDuration <= 0.0 ? 0.0f : 1f - sectionDuration / totalDuration;
        }
      }
      return tween;
    }

    protected override int GetRechargeTimeRemaining()
    {
      return 0;
    }

    protected override bool GetUsesTriStateCooldown()
    {
      return m_cooldownType == UiAbilityLogicStandardPowerupCooldown.ECooldownType.MultiCharge;
    }

    private GDCooldownPowerupStandardInstance GetPowerupCooldownInstance()
    {
      GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(m_indicator.WeaponType);
      return !(weaponComponent != null) ? null : weaponComponent.Cooldown as GDCooldownPowerupStandardInstance;
    }

    private void UpdateMixedState()
    {
      float rechargeTween = 0.0f;
      float charge = 0.0f;
      if (m_cachedPowerupCooldownInstance != null && m_cachedPowerupCooldownAsset != null)
      {
        rechargeTween = 0.0f;
        int availableCharges = m_cachedPowerupCooldownInstance.AvailableCharges;
        if (availableCharges > m_chargesLastFrame)
        {
          // Picks the gain animation: one charge uses the first trigger, and two or more use the
          // second.
          int index = GenericUtils.Clamp<int>(availableCharges - 1, 0, 1);
          SetAnimationTrigger(UiAbilityLogic.AnimationParameters.c_multiCharge[index]);
        }
        m_chargesLastFrame = availableCharges;
        // Charges are shown out of a fixed three, so 2 charges fill 0.67 of the multi-charge
        // display; the recharge tween sent there is always 0.
        charge = (float) availableCharges / 3f;
      }
      m_indicator.MultiChargeCooldownObjects.SetAmmoTween(charge, false, false);
      m_indicator.MultiChargeCooldownObjects.SetRechargeTween(rechargeTween);
    }
  }
}

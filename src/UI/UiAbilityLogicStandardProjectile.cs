/*
 * Drives a weapon indicator for a standard projectile system, choosing at construction between two
 * modes. Clip mode shows remaining ammo and reload progress, and rate-of-fire mode, for weapons
 * without a clip, shows the delay before the next shot. The projectile component is looked up once
 * from the indicator's weapon slot, and every state, fill and recharge-time query switches on the
 * chosen mode. Primary weapons report no recharge time and enable the recharge display only for
 * clips of at most one round.
 */
using Engine;
using GameDesign;

namespace UI
{
  public class UiAbilityLogicStandardProjectile : UiAbilityLogicWeapon
  {
    private enum ECooldownType
    {
      Standard,
      RateOfFire
    }

    private ECooldownType m_cooldownType;
    private GDProjectileSystemProjectileComponent m_projectileSystemComponent;

    public UiAbilityLogicStandardProjectile(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cooldownType = UiAbilityLogicStandardProjectile.ECooldownType.Standard;
      m_projectileSystemComponent = this.GetProjectileComponent();
      // A clip size of zero or less means no clip, so rate-of-fire mode is used. With no
      // projectile component the standard mode stays, and the queries fall back to Active with an
      // empty fill.
      if (!(m_projectileSystemComponent != null) || m_projectileSystemComponent.GetClipSize() > 0)
        return;
      m_cooldownType = UiAbilityLogicStandardProjectile.ECooldownType.RateOfFire;
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      UiAbilityLogic.EState eState = UiAbilityLogic.EState.Active;
      if (m_projectileSystemComponent != null)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicStandardProjectile.ECooldownType.Standard:
            if (this.IsReloading(m_projectileSystemComponent))
            {
              eState = UiAbilityLogic.EState.Reloading;
              break;
            }
            break;
          case UiAbilityLogicStandardProjectile.ECooldownType.RateOfFire:
            // Any time left before the next shot shows the weapon as reloading.
            if (m_projectileSystemComponent.GetCurrentShotTimeRemaining() > 0.0)
            {
              eState = UiAbilityLogic.EState.Reloading;
              break;
            }
            break;
        }
      }
      return eState;
    }

    protected override float GetAbilityTween()
    {
      float tween = 0.0f;
      if (m_projectileSystemComponent != null)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicStandardProjectile.ECooldownType.Standard:
            if (this.IsReloading(m_projectileSystemComponent))
            {
              float reloadDuration = m_projectileSystemComponent.GetReloadDuration();
              if (reloadDuration > 0.0)
              {
                // Reload progress: 2 seconds left of a 4-second reload gives 0.5. A zero reload
                // duration leaves the fill at 0.
                tween = 1f - m_projectileSystemComponent.GetReloadTimeRemaining() / reloadDuration;
                break;
              }
              break;
            }
            int clipSize = m_projectileSystemComponent.GetClipSize();
            if (clipSize > 0)
            {
              int remainingAmmo = m_projectileSystemComponent.GetRemainingAmmo();
              // Ammo fraction, e.g. 6 of 10 rounds gives 0.6.
              tween = (float) remainingAmmo / (float) clipSize;
              break;
            }
            break;
          case UiAbilityLogicStandardProjectile.ECooldownType.RateOfFire:
            tween = 1f;
            // The fill starts full and drops only while a shot delay is pending: 0.4 s left of a
            // 0.5 s delay gives 1 − 0.8 = 0.2.
            float currentShotTimeRemaining = m_projectileSystemComponent.GetCurrentShotTimeRemaining();
            if (currentShotTimeRemaining > 0.0)
            {
              float betweenShots = m_projectileSystemComponent.GetDurationBetweenShots();
              if (betweenShots > 0.0)
              {
                tween = 1f - GenericUtils.Clamp(currentShotTimeRemaining / betweenShots, 0.0f, 1f);
                break;
              }
              break;
            }
            break;
        }
      }
      return tween;
    }

    protected override int GetRechargeTimeRemaining()
    {
      int rechargeTimeRemaining = 0;
      // Primary weapons skip this and always get 0.
      if (m_projectileSystemComponent != null && m_indicator.WeaponType != GDWeaponType.Primary)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicStandardProjectile.ECooldownType.Standard:
            if (this.IsReloading(m_projectileSystemComponent) && m_projectileSystemComponent.GetReloadDuration() > 0.0)
            {
              // The cast truncates and the added 1 rounds up: 0.6 seconds left shows 1, and 3.2
              // shows 4.
              rechargeTimeRemaining = (int) m_projectileSystemComponent.GetReloadTimeRemaining() + 1;
              break;
            }
            break;
          case UiAbilityLogicStandardProjectile.ECooldownType.RateOfFire:
            rechargeTimeRemaining = (int) m_projectileSystemComponent.GetCurrentShotTimeRemaining() + 1;
            break;
        }
      }
      return rechargeTimeRemaining;
    }

    protected override bool GetRechargeActive()
    {
      bool rechargeActive = base.GetRechargeActive();
      if (m_projectileSystemComponent != null && m_indicator.WeaponType == GDWeaponType.Primary)
        rechargeActive = m_projectileSystemComponent.GetClipSize() <= 1;
      return rechargeActive;
    }

    private GDProjectileSystemProjectileComponent GetProjectileComponent()
    {
      GDProjectileSystemProjectileComponent system = null;
      GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(m_indicator.WeaponType);
      if (weaponComponent != null)
        system = weaponComponent.ProjectileSystem as GDProjectileSystemProjectileComponent;
      return system;
    }

    private bool IsReloading(GDProjectileSystemProjectileComponent projectileSystemComponent)
    {
      // A reload in progress and an empty clip are both needed, so a reload with rounds still in
      // the clip keeps showing ammo.
      return projectileSystemComponent.InReloadingState() && projectileSystemComponent.GetRemainingAmmo() <= 0;
    }
  }
}

/*
 * Drives a weapon indicator for a shape-based projectile system in one of two modes picked at
 * construction. Weapons with a clip show ammo and reload progress, while weapons with no clip show
 * the delay until the next shot. State, fill and recharge time all switch on that mode and read
 * the projectile system cached from the indicator's weapon slot. Primary weapons report no
 * recharge time, and their recharge display is on only when the clip holds at most one round.
 */
using Engine;
using GameDesign;

namespace UI
{
  public class UiAbilityLogicShapeProjectile : UiAbilityLogicWeapon
  {
    private enum ECooldownType
    {
      Standard,
      RateOfFire
    }

    private ECooldownType m_cooldownType;
    private GDProjectileSystemShapeComponent m_cachedProjectileSystem;

    public UiAbilityLogicShapeProjectile(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface)
      : base(indicator, abilityInterface)
    {
      m_cooldownType = UiAbilityLogicShapeProjectile.ECooldownType.Standard;
      m_cachedProjectileSystem = this.GetProjectileComponent();
      // A clip size of zero or less selects rate-of-fire mode; a missing projectile system keeps
      // the standard mode, and the queries then report Active with an empty fill.
      if (!(m_cachedProjectileSystem != null) || m_cachedProjectileSystem.GetClipSize() > 0)
        return;
      m_cooldownType = UiAbilityLogicShapeProjectile.ECooldownType.RateOfFire;
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      UiAbilityLogic.EState eState = UiAbilityLogic.EState.Active;
      if (m_cachedProjectileSystem != null)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicShapeProjectile.ECooldownType.Standard:
            // In clip mode the indicator reloads only once the clip is empty; in rate-of-fire mode
            // any pending shot delay counts as reloading.
            if (this.IsReloading(m_cachedProjectileSystem))
            {
              eState = UiAbilityLogic.EState.Reloading;
              break;
            }
            break;
          case UiAbilityLogicShapeProjectile.ECooldownType.RateOfFire:
            if (m_cachedProjectileSystem.GetCurrentShotTimeRemaining() > 0.0)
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
      if (m_cachedProjectileSystem != null)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicShapeProjectile.ECooldownType.Standard:
            if (this.IsReloading(m_cachedProjectileSystem))
            {
              float reloadDuration = m_cachedProjectileSystem.GetReloadDuration();
              if (reloadDuration > 0.0)
              {
                // Reload progress rises toward 1: 1 second left of a 3-second reload gives 0.67.
                tween = 1f - m_cachedProjectileSystem.GetReloadTimeRemaining() / reloadDuration;
                break;
              }
              break;
            }
            // Outside a reload the fill is the ammo fraction, e.g. 3 rounds of an 8-round clip
            // gives 0.375.
            int clipSize = m_cachedProjectileSystem.GetClipSize();
            if (clipSize > 0)
            {
              int remainingAmmo = m_cachedProjectileSystem.GetRemainingAmmo();
              tween = (float) remainingAmmo / (float) clipSize;
              break;
            }
            break;
          case UiAbilityLogicShapeProjectile.ECooldownType.RateOfFire:
            tween = 1f;
            float currentShotTimeRemaining = m_cachedProjectileSystem.GetCurrentShotTimeRemaining();
            if (currentShotTimeRemaining > 0.0)
            {
              float betweenShots = m_cachedProjectileSystem.GetDurationBetweenShots();
              if (betweenShots > 0.0)
              {
                // The fill is the elapsed share of the shot delay, clamped: 0.25 s left of a 1 s
                // delay gives 0.75. With no delay pending, the fill stays full.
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
      if (m_cachedProjectileSystem != null && m_indicator.WeaponType != GDWeaponType.Primary)
      {
        switch (m_cooldownType)
        {
          case UiAbilityLogicShapeProjectile.ECooldownType.Standard:
            if (this.IsReloading(m_cachedProjectileSystem) && m_cachedProjectileSystem.GetReloadDuration() > 0.0)
            {
              // The cast truncates and the added 1 rounds up, so 2.3 seconds left displays as 3.
              rechargeTimeRemaining = (int) m_cachedProjectileSystem.GetReloadTimeRemaining() + 1;
              break;
            }
            break;
          case UiAbilityLogicShapeProjectile.ECooldownType.RateOfFire:
            rechargeTimeRemaining = (int) m_cachedProjectileSystem.GetCurrentShotTimeRemaining() + 1;
            break;
        }
      }
      return rechargeTimeRemaining;
    }

    protected override bool GetRechargeActive()
    {
      bool rechargeActive = base.GetRechargeActive();
      if (m_cachedProjectileSystem != null && m_indicator.WeaponType == GDWeaponType.Primary)
        rechargeActive = m_cachedProjectileSystem.GetClipSize() <= 1;
      return rechargeActive;
    }

    private GDProjectileSystemShapeComponent GetProjectileComponent()
    {
      GDProjectileSystemShapeComponent system = null;
      GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(m_indicator.WeaponType);
      if (weaponComponent != null)
        system = weaponComponent.ProjectileSystem as GDProjectileSystemShapeComponent;
      return system;
    }

    private bool IsReloading(GDProjectileSystemShapeComponent projectileSystemComponent)
    {
      // A weapon that is reloading but still holds ammo is not treated as reloading, so it keeps
      // showing its ammo fraction.
      return projectileSystemComponent.InReloadingState() && projectileSystemComponent.GetRemainingAmmo() <= 0;
    }
  }
}

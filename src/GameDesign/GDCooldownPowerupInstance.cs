/*
 * Base for powerup cooldowns, adding a hook run when the weapon is enabled and a check for whether
 * the powerup is used up.
 */
using UnityEngine;

namespace GameDesign
{
public abstract class GDCooldownPowerupInstance : GDCooldownInstance
{
    public GDCooldownPowerupInstance(GDWeaponComponent owner)
        : base(owner)
    {}

    public abstract void OnEnableWeapon();

    public abstract bool IsDepleted();
}

}

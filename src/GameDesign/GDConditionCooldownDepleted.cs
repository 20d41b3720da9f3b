/*
 * Reports whether the cooldown of the weapon named by context.CurrentWeapon on context.Self is
 * depleted. It fails when that weapon is missing or its cooldown is not a
 * GDCooldownPowerupInstance.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionCooldownDepleted : GDCondition
    {
        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDWeaponComponent weapon = context.Self.GetWeaponComponent( context.CurrentWeapon );
            if ( weapon != null )
            {
                GDCooldownPowerupInstance cooldown = ( weapon.Cooldown as GDCooldownPowerupInstance );
                if ( cooldown != null )
                {
                    return cooldown.IsDepleted();
                }
            }

            return false;
        }
    }
}

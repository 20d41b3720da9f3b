/*
 * Reports the power level of the laser system on the context's current weapon, valid only when
 * that weapon's projectile system is a laser.
 */
namespace GameDesign
{
    public class GDValueLaserPowerLevel : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDWeapon currentWeapon = context.CurrentWeapon;
            GDWeaponComponent weaponComponent = context.Self.GetWeaponComponent(currentWeapon);

            GDProjectileSystemLaserComponent projectileLaserSystem = weaponComponent.ProjectileSystem as GDProjectileSystemLaserComponent;

            if (projectileLaserSystem == null)
            {
                isValid = false;
                return 0f;
            }

            isValid = true;
            // Converted to int before being returned as a float, so the result is always a whole
            // number.
            return (int)projectileLaserSystem.Laser.Logic.PowerLevel;
        }
    }
}

namespace GameDesign
{
    public class GDValueLaserCharge : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            // Reads the current weapon's laser system; the weapon is assumed to be a laser.
            GDWeapon currentWeapon = context.CurrentWeapon;
            GDWeaponComponent weaponComponent = context.Self.GetWeaponComponent(currentWeapon);

            GDProjectileSystemLaserComponent projectileLaserSystem = weaponComponent.ProjectileSystem as GDProjectileSystemLaserComponent;

            isValid = true;
            // PowerTween is halved before it is returned, and the result is always reported valid.
            return projectileLaserSystem.Laser.Logic.PowerTween / 2.0f;
        }
    }
}

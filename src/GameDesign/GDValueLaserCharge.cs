namespace GameDesign
{
    public class GDValueLaserCharge : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            // Reads the current weapon's laser system; a non-laser weapon is reported invalid.
            GDWeapon currentWeapon = context.CurrentWeapon;
            GDWeaponComponent weaponComponent = context.Self.GetWeaponComponent(currentWeapon);

            GDProjectileSystemLaserComponent projectileLaserSystem = weaponComponent.ProjectileSystem as GDProjectileSystemLaserComponent;
            if (projectileLaserSystem == null)
            {
                isValid = false;
                return 0.0f;
            }

            isValid = true;
            // PowerTween is halved before it is returned, and the result is reported valid.
            return projectileLaserSystem.Laser.Logic.PowerTween / 2.0f;
        }
    }
}

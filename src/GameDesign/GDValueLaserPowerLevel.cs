namespace GameDesign
{
    public class GDValueLaserPowerLevel : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDWeapon currentWeapon = context.CurrentWeapon;
            GDWeaponComponent weaponComponent = context.Self.GetWeaponComponent(currentWeapon);

            GDProjectileSystemLaserComponent projectileLaserSystem = weaponComponent.ProjectileSystem as GDProjectileSystemLaserComponent;

            isValid = true;
            // Truncated to a whole level but returned as a float.
            return (int)projectileLaserSystem.Laser.Logic.PowerLevel;
        }
    }
}

/*
 * Reports how long the context's current weapon has been enabled, read from that weapon's
 * component on the context's own object.
 */
namespace GameDesign
{
    public class GDValueWeaponActiveTime : GDValue
    {
        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            // Invalid when there is no current weapon or the object has no component for it.
            if (context.CurrentWeapon != null)
            {
                GDWeaponComponent weaponComponent = context.Self.GetWeaponComponent(context.CurrentWeapon);
                if (weaponComponent != null)
                {
                    isValid = true;
                    return weaponComponent.WeaponEnabledDuration;
                }
            }

            isValid = false;
            return 0.0f;
        }
    }
}

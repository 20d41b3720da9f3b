/*
 * Defines a powerup cooldown whose budget is a number of seconds, 3 by default, granted when the
 * weapon is enabled.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownPowerupTimeBank : GDCooldown
{
    public float Time
    {
        get { return m_time; }
    }

    public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
    {
        return new GDCooldownPowerupTimeBankInstance(owner, this);
    }

    [TooltipAttribute("The the time available.")]
    [SerializeField]
    private float m_time = 3.0f;
}
}

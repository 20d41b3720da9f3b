/*
 * Defines a powerup cooldown asset with a fixed number of charges and a minimum delay between
 * spending them. CreateInstance returns a GDCooldownPowerupStandardInstance.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownPowerupStandard : GDCooldown
{
    public int Charges
    {
        get { return m_charges; }
    }

    public float InterChargeDuration
    {
        get { return m_interChargeDuration; }
    }

    public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
    {
        return new GDCooldownPowerupStandardInstance(owner, this);
    }

    [SerializeField]
    [TooltipAttribute("The cooldown in-between using charges")]
    private float m_interChargeDuration;

    /// <summary>
    /// Defaults to a single charge.
    /// </summary>
    [SerializeField]
    [TooltipAttribute("The number of charges available.")]
    private int m_charges = 1;
};
}

/*
 * Defines a recharging cooldown asset. It holds a pool of charges, the time to regain one, a
 * minimum gap between uses, and whether the recharge time shrinks with the owner's firing-rate
 * modification. CreateInstance returns a GDCooldownStandardInstance.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownStandard : GDCooldown
{
    public float Duration
    {
        get { return m_duration; }
    }

    public int Charges
    {
        get { return m_charges; }
    }

    public float InterChargeDuration
    {
        get { return m_interChargeDuration; }
    }

    public bool ScaleWithRateOfFireModification
    {
        get { return m_scaleWithRateOfFireModification; }
    }


    public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
    {
        return new GDCooldownStandardInstance(owner, this);
    }

    [SerializeField]
    [TooltipAttribute("The cooldown in-between using charges")]
    private float m_interChargeDuration;

    /// <summary>
    /// When set, GDCooldownStandardInstance divides Duration by the object's FiringRateMultiplier
    /// on each Update.
    /// </summary>
    [SerializeField]
    private bool m_scaleWithRateOfFireModification;

    [TooltipAttribute("The duration of the cooldown")]
    [SerializeField]
    private float m_duration = 2.0f;

    [SerializeField]
    [TooltipAttribute("The number of charges available.")]
    private int m_charges = 1;
}
}

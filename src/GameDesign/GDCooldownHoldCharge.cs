/*
 * Defines a hold-to-charge cooldown asset. It holds the activation conditions, how long they must
 * stay satisfied before the action triggers, and the wait after triggering before charging may
 * start again. CreateInstance builds a GDCooldownHoldChargeInstance that reads these values.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownHoldCharge : GDCooldown
{
    public float ChargeDuration
    {
        get { return m_chargeDuration; }
    }

    public float ChargeCooldown
    {
        get { return m_chargeCooldown; }
    }

    public GDConditionArray ActivationConditions
    {
        get { return m_activationConditions; }
    }

    public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
    {
        return new GDCooldownHoldChargeInstance(owner, this);
    }

    [TooltipAttribute("The activation conditions")]
    [SerializeField]
    GDConditionArray m_activationConditions;

    [TooltipAttribute("How much time (in seconds) the activation conditions must be satisfied before triggering the associated action")]
    [SerializeField]
    float m_chargeDuration = 100;

    // The time the player needs to wait before re-enabling the cooldown after triggering the action
    [TooltipAttribute("How much time (in seconds) between triggering the use and starting the charge again")]
    [SerializeField]
    float m_chargeCooldown = 1.0f;
}
}

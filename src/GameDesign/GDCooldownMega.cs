/*
 * Defines a charge-based cooldown asset. Charge starts at StartingCharge, grows by
 * ChargeGrantedPerSecond and is capped at MaxCharge. A use needs ChargeRequiredToUse and spends
 * ChargeConsumedOnUse. CreateInstance returns a GDCooldownMegaInstance that applies these values.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownMega : GDCooldown
{
    public float StartingCharge
    {
        get { return m_startingCharge; }
    }
    public float MaxCharge
    {
        get { return m_maxCharge; }
    }

    public float ChargeRequiredToUse
    {
        get { return m_chargeRequiredToUse; }
    }

    public float ChargeConsumedOnUse
    {
        get { return m_chargeConsumedOnUse; }
    }
    public float ChargeGrantedPerSecond
    {
        get { return m_chargeGrantedPerSecond; }
    }

    public override GDCooldownInstance CreateInstance(GDWeaponComponent owner)
    {
        return new GDCooldownMegaInstance(owner, this);
    }

    /// <summary>
    /// There is no default, so the per-second gain added in the instance's Update is zero unless
    /// this value is edited.
    /// </summary>
    [SerializeField]
    float m_chargeGrantedPerSecond;

    [TooltipAttribute("The amount of charge available at the start of a level")]
    [SerializeField]
    float m_startingCharge = 20.0f;

    /// <summary>
    /// With the defaults the cap of 120 is above the 100 needed and the 100 consumed, so a full
    /// meter keeps 20 after one use.
    /// </summary>
    [SerializeField]
    [TooltipAttribute("The maximum charge one can accumulate")]
    float m_maxCharge = 120.0f;

    [SerializeField]
    [TooltipAttribute("The charge required to use the weapon limited by this cooldown")]
    float m_chargeRequiredToUse = 100.0f;

    [TooltipAttribute("How much charge will be consumed upon using this cooldown")]
    [SerializeField]
    float m_chargeConsumedOnUse = 100.0f;
}
}

/*
 * Counts powerup charges for one weapon. It starts with none, OnEnableWeapon fills them to the
 * asset's count, each Use spends one and starts the inter-charge timer, and Update runs that timer
 * down. Charges are never regained over time, so IsDepleted becomes true once all are spent or
 * after Reset.
 */
using UnityEngine;

namespace GameDesign
{
// This class keeps track of one weapon usage cooldown instance
public class GDCooldownPowerupStandardInstance : GDCooldownPowerupInstance
{
    public GDCooldownPowerupStandardInstance(GDWeaponComponent owner, GDCooldownPowerupStandard cooldownAsset) : base(owner)
    {
        m_powerupStandardCooldown = cooldownAsset;

        // Starts empty, so the powerup is not ready until OnEnableWeapon grants charges.
        m_availableCharges = 0;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_powerupStandardCooldown; }
    }

    public virtual float CurrentTimer
    {
        get { return m_interChargeCooldownTimer; }
    }

    public virtual int AvailableCharges
    {
        get { return m_availableCharges; }
    }

    public override bool IsReady()
    {
        return m_availableCharges > 0 && m_interChargeCooldownTimer <= 0;
    }

    public override void Use()
    {
        // The count is floored at 0, so a Use on an empty instance still restarts the timer
        // without the count going negative.
        m_availableCharges = System.Math.Max(0, m_availableCharges - 1);
        m_interChargeCooldownTimer = m_powerupStandardCooldown.InterChargeDuration;
    }

    public override void Reset()
    {
        m_availableCharges = 0;
    }

    public override void OnObjectDestroyed()
    {
        Reset();
    }

    public override void Update()
    {
        m_interChargeCooldownTimer = Mathf.Max(0.0f, m_interChargeCooldownTimer - Time.deltaTime);
    }

    public override void OnEnableWeapon()
    {
        m_availableCharges = m_powerupStandardCooldown.Charges;
    }

    public override bool IsDepleted()
    {
        return (0 == m_availableCharges);
    }

    GDCooldownPowerupStandard m_powerupStandardCooldown;
    int m_availableCharges;

    float m_interChargeCooldownTimer = 0f;
}
}

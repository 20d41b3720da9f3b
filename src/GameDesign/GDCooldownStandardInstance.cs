/*
 * Tracks recharging charges for one weapon against a GDCooldownStandard asset. Use spends a charge
 * and starts the gap timer, and starts the recharge timer only when the pool was full. Update
 * restores one charge each time the recharge timer runs out, then reloads the timer while any
 * charge is still missing. When the asset asks for it, Update also recomputes the recharge
 * duration from the firing-rate multiplier and rescales the running timer.
 */
using UnityEngine;

namespace GameDesign
{
// This class keeps track of one weapon usage cooldown instance
public class GDCooldownStandardInstance : GDCooldownInstance
{
    public GDCooldownStandardInstance(GDWeaponComponent owner, GDCooldownStandard cooldownAsset)
        : base(owner)
    {
        m_standardCooldown = cooldownAsset;
        m_availableCharges = m_standardCooldown.Charges;

        m_cooldownDuration = m_standardCooldown.Duration;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_standardCooldown; }
    }

    public virtual float CurrentTimer
    {
        get { return m_countdownTimer; }
    }

    public virtual int AvailableCharges
    {
        get { return m_availableCharges; }
    }

    public float CooldownDuration
    {
        get { return m_cooldownDuration; }
    }

    public override bool IsReady()
    {
        return m_availableCharges > 0 && m_interChargeCooldownTimer <= 0;
    }

    public override void Use()
    {
        // Only a use from a full pool starts the recharge timer; while charges are missing the
        // timer is already running, and restarting it would delay the pending recharge.
        if (m_availableCharges == m_standardCooldown.Charges)
        {
            m_countdownTimer = m_cooldownDuration;
        }
        m_availableCharges = System.Math.Max(0, m_availableCharges-1);

        m_interChargeCooldownTimer = m_standardCooldown.InterChargeDuration;
    }

    public override void Reset()
    {
        m_availableCharges = m_standardCooldown.Charges;
        m_countdownTimer = 0;
        m_interChargeCooldownTimer = 0;
    }

    public override void OnObjectDestroyed()
    {
        Reset();
    }

    public override void Update()
    {
        // Update cooldown duration in case RateOfFireMultiplier has changed
        if (m_standardCooldown.ScaleWithRateOfFireModification)
        {
            float originalCooldown = m_standardCooldown.Duration;
            float fireRateMultiplier = 1.0f;
            if (m_owner.Object.Modifications.IsEnabled(GDModification.FiringRateMultiplier, out fireRateMultiplier))
            {
                originalCooldown /= fireRateMultiplier;
            }

            if (originalCooldown != m_cooldownDuration)
            {
                // Scales the remaining time by the ratio of new to old duration: with 1 second
                // left of a 2 second duration and a multiplier of 2, the duration becomes 1 and
                // the remaining time becomes 0.5.
                m_countdownTimer *= originalCooldown / m_cooldownDuration;// change countdown timer to maintain a cumulative effect if fire rate changes again midway.
                m_cooldownDuration = originalCooldown;
            }
        }

        if (m_availableCharges < m_standardCooldown.Charges)
        {
            if (m_countdownTimer <= 0)
            {
                m_availableCharges++;
                // A charge returns on the Update after the timer reaches zero, and the timer is
                // reloaded for the next missing one. With 2 charges of duration 2 both spent, the
                // first returns after about 2 seconds and the second about 2 seconds later.
                m_countdownTimer += m_cooldownDuration;
            }

            m_countdownTimer = Mathf.Max(0.0f, m_countdownTimer - Time.deltaTime);
        }

        // The gap timer runs down on every Update, whether or not charges are missing.
        m_interChargeCooldownTimer = Mathf.Max(0.0f, m_interChargeCooldownTimer - Time.deltaTime);
    }

    private GDCooldownStandard m_standardCooldown;
    private float m_countdownTimer = 0f;
    private float m_interChargeCooldownTimer = 0f;
    private int m_availableCharges = 0;
    private float m_cooldownDuration;
}
}

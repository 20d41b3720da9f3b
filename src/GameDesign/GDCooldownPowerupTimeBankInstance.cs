/*
 * Spends a time budget for one powerup weapon. OnEnableWeapon loads the asset's Time, Update
 * drains it by frame time while the owner is active, and each Use takes a further 0.1 seconds. The
 * weapon is ready while any time remains and depleted once the timer is at or below zero.
 */
using UnityEngine;

namespace GameDesign
{
// This class keeps track of one weapon usage cooldown instance
public class GDCooldownPowerupTimeBankInstance : GDCooldownPowerupInstance
{
    public GDCooldownPowerupTimeBankInstance(GDWeaponComponent owner, GDCooldownPowerupTimeBank cooldownAsset) : base(owner)
    {
        m_powerupTimeBankCooldown = cooldownAsset;
        m_countdownTimer = 0f;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_powerupTimeBankCooldown; }
    }

    public virtual float CurrentTimer
    {
        get { return m_countdownTimer; }
    }

    public override bool IsReady()
    {
        return m_countdownTimer > 0;
    }

    public override void Use()
    {
        // The timer is not clamped and can go below zero; IsReady and IsDepleted both compare
        // against zero, so they still agree.
        m_countdownTimer -= 0.1f;
    }

    public override void Reset()
    {
        m_countdownTimer = 0;
    }

    public override void OnObjectDestroyed()
    {
        Reset();
    }

    public override void Update()
    {
        base.Update();

        if (m_owner.IsActive)
        {
            m_countdownTimer -= Time.deltaTime;
        }
    }

    public override void OnEnableWeapon()
    {
        m_countdownTimer = m_powerupTimeBankCooldown.Time;
    }

    public override bool IsDepleted()
    {
        return m_countdownTimer <= 0;
    }

    GDCooldownPowerupTimeBank m_powerupTimeBankCooldown;

    float m_countdownTimer = 0;
}
}

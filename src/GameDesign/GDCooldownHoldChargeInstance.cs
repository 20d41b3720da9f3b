using UnityEngine;

namespace GameDesign
{
/// <summary>
/// Runtime charge state for a hold-charge cooldown. Use empties the charge and starts a lockout
/// before charging can resume.
/// </summary>
public class GDCooldownHoldChargeInstance : GDCooldownInstance
{
    public GDCooldownHoldChargeInstance(GDWeaponComponent owner, GDCooldownHoldCharge cooldownAsset)
        : base(owner)
    {
        m_cooldown = cooldownAsset;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_cooldown; }
    }

    public float CurrentCharge
    {
        get { return m_charge; }
    }

    public override bool IsReady()
    {
        // Ready once the charge reaches the asset's duration; the charge stops growing at that
        // point.
        return m_charge >= m_cooldown.ChargeDuration;
    }

    public override void Use()
    {
        m_charge = 0;
        m_chargeCooldown = m_cooldown.ChargeCooldown;
    }

    public override void Reset()
    {
        m_charge = 0;
        m_chargeCooldown = 0;
    }

    public override void OnObjectDestroyed()
    {
        Reset();
    }

    public override void Update()
    {
        base.Update();

        GDContext context = m_owner.GetWeaponContext();

        bool conditionsFulfilled = m_cooldown.ActivationConditions.AreFulfilled(ref context);
        bool onCooldown = false;

        // The lockout counts down only while it is still positive, so it never drifts far below
        // zero.
        if (m_chargeCooldown > float.Epsilon)
            m_chargeCooldown -= Time.deltaTime;

        onCooldown = m_chargeCooldown > float.Epsilon;

        if (m_owner.IsTemporarilyDisabled)
        {
            // If the player has been temporarily disabled, we reset the charge and lock input until the player releases the control
            m_inputLocked = conditionsFulfilled;
            // Dropping the charge here means a disable always forces a fresh full charge
            // afterwards.
            m_charge = 0;
        }
        else if (m_inputLocked)
        {
            // we lock and unlock input based on whether the input is released or not, then just continue as normal
            m_inputLocked = conditionsFulfilled;
        }
        // if the conditions are fulilled and we're not on cooldown, start/continue charging up
        else if (conditionsFulfilled && !onCooldown)
        {
            // The charge can overshoot ChargeDuration by one frame's delta, which still counts as
            // ready.
            if (m_charge < m_cooldown.ChargeDuration)
                m_charge += Time.deltaTime;
        }
        else if (m_charge > 0)
        {
            // With no input, or during the lockout, the charge drains at the same rate it fills
            // and stops at zero.
            m_charge -= Time.deltaTime;
            if (m_charge < 0.0f) // For now decreasing at the same rate as charging
                m_charge = 0;
        }
    }

    private GDCooldownHoldCharge m_cooldown;
    private float m_charge = 0;

    private float m_chargeCooldown = 0;

    private bool m_inputLocked = false;
}
}

/*
 * Tracks one weapon's charge against a GDCooldownMega asset. Charge starts at the asset's starting
 * value and is added each Update while the owning object is player-controllable and active; it can
 * also be added from outside. All gains pass through IncreaseMegaCharge, which ignores them while
 * charging is disabled or the weapon is active. Use subtracts the consumed amount, floored at
 * zero.
 */
using UnityEngine;
using Gameplay.Mutator;
using Engine;

namespace GameDesign
{
// This class keeps track of one weapon usage cooldown instance
public class GDCooldownMegaInstance : GDCooldownInstance
{
    public GDCooldownMegaInstance(GDWeaponComponent owner, GDCooldownMega cooldownAsset)
        : base(owner)
    {
        m_megaCooldown = cooldownAsset;
        m_charge = m_megaCooldown.StartingCharge;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_megaCooldown; }
    }

    public bool ChargingEnabled
    {
        get { return m_chargeEnabled; }
    }

    public float CurrentCharge
    {
        get { return m_charge; }
    }

    public float CurrentChargeRatio
    {
        // The ratio is capped at 1 but not floored: 60 charge with 100 required reads 0.6, and 120
        // reads 1.
        get { return Mathf.Min(1, m_charge/m_megaCooldown.ChargeRequiredToUse); }
    }

    public override bool IsReady()
    {
        return m_charge >= m_megaCooldown.ChargeRequiredToUse;
    }

    public override void Use()
    {
        m_charge = Mathf.Max(0, m_charge - m_megaCooldown.ChargeConsumedOnUse);
    }

    public override void Reset()
    {
        m_charge = m_megaCooldown.StartingCharge;
    }

    public override void OnObjectDestroyed()
    {}

    public override void IncreaseMegaCharge(float amount)
    {
        if (m_chargeEnabled && !m_owner.IsActive)
        {
            // The level's UltimateChargeModifier mutator scales every gain before the clamp to
            // 0..MaxCharge, so a negative amount would lower the charge rather than be ignored.
            amount *= LevelLoadingContext.Instance().GetMutator(MutatorType.UltimateChargeModifier);

            m_charge = Mathf.Clamp((m_charge + amount), 0, m_megaCooldown.MaxCharge);
        }
    }

    public override void Update()
    {
        GDModificationComponent mod = m_owner.Object.Modifications;
        if (mod != null
            && mod.IsEnabled(GDModification.PlayerControllable)
            && m_owner.Object.Status == GDObjectStatus.Active)
        {
            IncreaseMegaCharge(m_megaCooldown.ChargeGrantedPerSecond * Engine.GameTime.DeltaTime);
        }
    }

    public void SetChargeRatio(float chargeRatio)
    {
        // Clamps to ChargeRequiredToUse rather than MaxCharge, so no ratio can set the charge past
        // the use threshold; a ratio of 0.5 with 100 required gives 50.
        m_charge = Engine.GenericUtils.Clamp<float>(chargeRatio * m_megaCooldown.ChargeRequiredToUse, 0, m_megaCooldown.ChargeRequiredToUse);
    }

    public void SetChargeEnabled(bool enabled)
    {
        m_chargeEnabled = enabled;
    }

    GDCooldownMega m_megaCooldown;
    float m_charge;
    bool m_chargeEnabled = true;
}
}

/*
 * Tracks a heat meter for one weapon. Heat rises while the owning weapon is active and falls while
 * it is not, at rates set by the asset's heat-up and cool-down durations. Reaching full heat
 * latches an overheat flag, which blocks use until the meter has drained all the way back to zero.
 */
using UnityEngine;

namespace GameDesign
{
public class GDCooldownHeatMeterInstance : GDCooldownInstance
{
    public GDCooldownHeatMeterInstance(GDWeaponComponent owner, GDCooldownHeatMeter cooldownAsset)
        : base(owner)
    {
        m_cooldownAsset = cooldownAsset;
    }

    public override GDCooldown CooldownAsset
    {
        get { return m_cooldownAsset; }
    }

    public float HeatTween
    {
        get { return m_heatTween; }
    }

    public bool IsOverheating
    {
        get { return m_isOverheating; }
    }

    public override bool IsReady()
    {
        return m_heatTween < 1.0f && !m_isOverheating;
    }

    /// <summary>
    /// Each use adds a fixed 0.1 seconds' worth of heating, so with a HeatUpDuration of 2 the heat
    /// rises by 0.05.
    /// </summary>
    public override void Use()
    {
        m_heatTween = Mathf.Clamp01(m_heatTween + 0.1f / m_cooldownAsset.HeatUpDuration);
    }

    public override void Reset()
    {
        m_heatTween = 0.0f;
        m_isOverheating = false;
    }

    public override void OnObjectDestroyed()
    {
        Reset();
    }

    public override void Update()
    {
        // Active = going up, not active = going down
        if (m_owner.IsActive && !m_isOverheating)
        {
            m_heatTween = Mathf.Clamp01(m_heatTween + Engine.GameTime.DeltaTime/m_cooldownAsset.HeatUpDuration);

            // The exact comparison works because Clamp01 returns exactly 1 whenever the sum
            // reaches or passes it.
            if (m_heatTween == 1.0f)
                m_isOverheating = true;
        }
        else
        {
            if (m_heatTween > 0.0f)
            {
                m_heatTween = Mathf.Clamp01(m_heatTween - Engine.GameTime.DeltaTime/m_cooldownAsset.CoolDownDuration);
            }
            else
            {
                // Overheat clears only on an Update after the heat has already reached zero,
                // because this branch runs only once the tween is 0.
                m_isOverheating = false;
            }
        }
    }

    GDCooldownHeatMeter m_cooldownAsset;

    float m_heatTween;
    bool m_isOverheating;
}
}

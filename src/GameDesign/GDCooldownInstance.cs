using UnityEngine;

namespace GameDesign
{
/// <summary>
/// Represents and instance of a cooldown, where GDCooldown is the asset
/// </summary>
public abstract class GDCooldownInstance
{
    /// <summary>
    /// The owner is kept so subclasses can read its activity, context and modifications each frame.
    /// </summary>
    public GDCooldownInstance(GDWeaponComponent owner)
    {
        m_owner = owner;
    }

    public abstract GDCooldown CooldownAsset { get; }

    public virtual void Update()
    {}

    public abstract bool IsReady();
    public abstract void Use();
    public abstract void Reset();

    /// <summary>
    /// Does nothing by default; only cooldowns that accumulate charge from outside override it.
    /// </summary>
    public virtual void IncreaseMegaCharge(float amount)
    {}

    public abstract void OnObjectDestroyed();

    protected GDWeaponComponent m_owner;
}
}

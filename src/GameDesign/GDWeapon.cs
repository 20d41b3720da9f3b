using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Designer data for a weapon or ability: what activates it, what it fires, its cooldown and
    /// targetting, and the actions it runs on each of its events. A GDWeaponComponent plays it.
    /// </summary>
    [Engine.GameAsset(8, Category = "GameDesignWeapon", PrefixWithType = true, RemovePrefix = "GDWeapon")]
    public class GDWeapon : GDElement
    {
        /// <summary>
        /// When the cooldown is spent: as the weapon activates, or as it deactivates.
        /// </summary>
        public enum ECooldownUsage
        {
            UseOnActivation,
            UseOnDeactivation
        }

        [Tooltip("The input that fires the weapon; none means it fires on its activation conditions alone")]
        [SerializeField] private GDCondition m_activationInput;

        [Tooltip("The conditions that need to be met to activate the weapon")]
        [Engine.ExtendedArrayColour(0xFFF8CC)]
        [SerializeField] private GDConditionArray m_activationConditions = new GDConditionArray();

        [Tooltip("The conditions that deactivate the weapon")]
        [Engine.ExtendedArrayColour(0xFFF8CC)]
        [SerializeField] private GDConditionArray m_deactivationConditions = new GDConditionArray();

        [Tooltip("The conditions an AI driver checks before firing the weapon")]
        [Engine.ExtendedArrayColour(0xFFF8CC)]
        [SerializeField] private GDConditionArray m_aiActivationConditions = new GDConditionArray();

        [Tooltip("Deactivate the weapon once its activation conditions stop being met")]
        [SerializeField] private bool m_deactivateWhenActivationIsFalse;

        [Tooltip("Deactivate a held weapon once its cooldown is no longer ready")]
        [SerializeField] private bool m_deactivateWhenCooldownIsNotReady;

        [Tooltip("The weapon can only activate with a target")]
        [SerializeField] private bool m_requireTargetToActivate;

        [Tooltip("The weapon still works while its owner may not use weapons")]
        [SerializeField] private bool m_isFunctional;

        [Tooltip("Using the weapon shows its owner on the mini map")]
        [SerializeField] private bool m_triggersDisplayOnMiniMap;

        [Tooltip("Whether hits of this weapon can be critical")]
        [SerializeField] private bool m_canCriticallyHit;

        /// <summary>
        /// The default of 1 makes a critical hit deal the same damage as a normal one.
        /// </summary>
        [Tooltip("The damage multiplier of a critical hit")]
        [SerializeField] private float m_criticalHitMultiplier = 1.0f;

        /// <summary>
        /// These three fields have no default and stay null until they are assigned.
        /// </summary>
        [SerializeField] private GDProjectileSystem m_projectileSystem;
        [SerializeField] private GDCooldown m_cooldown;
        /// <summary>
        /// By default the cooldown is spent as the weapon activates.
        /// </summary>
        [SerializeField] private ECooldownUsage m_cooldownUsage = ECooldownUsage.UseOnActivation;
        [SerializeField] private GDTargetting m_targetting;

        [Tooltip("The objects that a weapon collider hit applies to; none means every object")]
        [SerializeField] private GDObjectFilter m_weaponColliderTargetFilter;

        /// <summary>
        /// Each array holds the actions run on the event its name gives.
        /// </summary>
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onActivate = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onDeactivate = new GDActionArray();
        /// <summary>
        /// Run when activation is refused because the cooldown is not ready.
        /// </summary>
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onActivateFailCooldown = new GDActionArray();
        /// <summary>
        /// Run when activation is refused for any other reason.
        /// </summary>
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onActivateFailInvalid = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onEnableWeapon = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onDisableWeapon = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onKillObject = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onWeaponColliderHit = new GDActionArray();
        [Engine.ExtendedArrayColour(0x9BDDDB)] [SerializeField] private GDActionArray m_onCustomHitEvent = new GDActionArray();

        public GDCondition ActivationInput { get { return m_activationInput; } }
        public GDConditionArray ActivationConditions { get { return m_activationConditions; } }
        public GDConditionArray DeactivationConditions { get { return m_deactivationConditions; } }
        public GDConditionArray AIActiviationConditions { get { return m_aiActivationConditions; } }
        public bool DeactivateWhenActivationIsFalse { get { return m_deactivateWhenActivationIsFalse; } }
        public bool DeactivateWhenCooldownIsNotReady { get { return m_deactivateWhenCooldownIsNotReady; } }
        public bool RequireTargetToActivate { get { return m_requireTargetToActivate; } }
        public bool IsFunctional { get { return m_isFunctional; } }
        public bool TriggersDisplayOnMiniMap { get { return m_triggersDisplayOnMiniMap; } }
        public bool CanCriticallyHit { get { return m_canCriticallyHit; } }
        public float CriticalHitMultiplier { get { return m_criticalHitMultiplier; } }
        public GDProjectileSystem ProjectileSystem { get { return m_projectileSystem; } }
        public GDCooldown Cooldown { get { return m_cooldown; } }
        public ECooldownUsage CooldownUsage { get { return m_cooldownUsage; } }
        public GDTargetting Targetting { get { return m_targetting; } }
        public GDObjectFilter WeaponColliderTargetFilter { get { return m_weaponColliderTargetFilter; } }
        public GDActionArray OnActivate { get { return m_onActivate; } }
        public GDActionArray OnDeactivate { get { return m_onDeactivate; } }
        public GDActionArray OnActivateFailCooldown { get { return m_onActivateFailCooldown; } }
        public GDActionArray OnActivateFailInvalid { get { return m_onActivateFailInvalid; } }
        public GDActionArray OnEnableWeapon { get { return m_onEnableWeapon; } }
        public GDActionArray OnDisableWeapon { get { return m_onDisableWeapon; } }
        public GDActionArray OnKillObject { get { return m_onKillObject; } }
        public GDActionArray OnWeaponColliderHit { get { return m_onWeaponColliderHit; } }
        public GDActionArray OnCustomHitEvent { get { return m_onCustomHitEvent; } }

        /// <summary>
        /// Only the activation conditions and the activate and deactivate actions are drawn here.
        /// </summary>
        public override void DebugDraw(ref GDContext context)
        {
            base.DebugDraw(ref context);
            m_activationConditions.DebugDraw(ref context);
            m_onActivate.DebugDraw(ref context);
            m_onDeactivate.DebugDraw(ref context);
        }
    }
}

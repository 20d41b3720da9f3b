using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Handy class for dealing damage. Also provides callbacks for mega charge increases.
    /// </summary>
    [System.Serializable]
    public class GDActionDealDamage : GDAction, IGDCallback
    {
        /// <summary>
        /// Indicates different ways to scale this action.
        /// </summary>
        [System.Flags]
        protected enum EScaleWith
        {
            /// <summary>
            /// Bit values so both scalings can be set at once; each set flag multiplies the base
            /// damage by the matching modification of the dealer.
            /// </summary>
            DamageIncreaseModification = 0x01,
            RateOfFireModification = 0x02
        }

        [SerializeField]
        [Tooltip("The object to deal damage to")]
        protected GDObjectSelectorAny m_affectedObject;

        [SerializeField]
        [Tooltip("The amount of damage dealt")]
        protected float m_damage;

        [SerializeField]
        [Tooltip("The amount of damage dealt as GDValue")]
        protected GDValue m_gdValueDamage;

        [SerializeField]
        [Tooltip("If ticked, the damage will be divided by the number of ticks per second. Using this when the damage action happens on an 'OnTick' action will effectively make the damage value be a DPS value")]
        protected bool m_scaleWithTickRate;

        [SerializeField]
        [EnumFlags]
        protected EScaleWith m_scaleWithOther;

        [SerializeField]
        [Tooltip("Increases the damager vehicle's mega charge when the damage is done. Also scales with tick rate if enabled.")]
        protected float m_megaChargeIncrease;

        [SerializeField]
        private GDObjectSelectorSingle m_megaChargeReceiver = GDObjectSelectorSingle.OwnerVehicle;

        [SerializeField]
        [EnumFlags]
        [Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
        protected GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;

        /// <summary>
        /// Order matters: the flat value, then any GDValue override, then the shared multipliers,
        /// and only then the per-target multiplier, so a custom value is scaled exactly like the
        /// flat one.
        /// </summary>
        public override void Execute(ref GDContext context)
        {
            // Get base damage
            float damage = m_damage;
            // Get potential damage as gdvalue
            if (m_gdValueDamage != null)
            {
                // A GDValue that reports no custom value leaves the flat m_damage in place, so an
                // assigned but inactive GDValue costs nothing.
                bool isCustomValue = false;
                float damageCustomValue = m_gdValueDamage.GetValueFloat(ref context, out isCustomValue);
                if (isCustomValue)
                    damage = damageCustomValue;
            }

            // Calculate base damage multiplier
            float baseMultiplier = CalculateBaseMultiplier(ref context);
            damage *= baseMultiplier;

            // Get the event system, as we're going to report damage events
            GDEventSystem events = GDEventSystem.Instance();

            // Backup the current target - as we'll be messing with it a bit
            GDObject oldTarget = context.CurrentTarget;

            // Select our targets
            var targets = context.SelectObjects(m_affectedObject);
            // Iterate through each target
            for (int i = 0; i < targets.Count; ++i)
            {
                // CurrentTarget is set before DealDamage and the event so that callbacks and VFX
                // see this target; it is put back after the loop.
                GDObject target = targets[i];

                // Set our current target to the target we are now dealing damage to
                context.CurrentTarget = target;

                // Calculate additional multipliers (eg. target immunity)
                float multiplier = CalculateTargetMultiplier(target);

                // Calculate our final damage
                float finalDamage = damage * multiplier;

                // A zero or negative result, for example from a target with a
                // DamageTakenMultiplier of 0, deals no damage and raises no damage event.
                if (finalDamage > 0.0f)
                {
                    // Passing no callback when the charge increase is zero skips the mega charge
                    // path entirely.
                    IGDCallback damageCallback = m_megaChargeIncrease > 0 ? this : null;

                    // Damage the target
                    targets[i].DealDamage(finalDamage, m_affectMode, ref context, callback: damageCallback);

                    // Register the dealt damage, so VFX might play in response
                    events.RegisterDealDamageEvent(finalDamage, ref context);
                }
            }

            // Restore the current target to whatever we started as
            context.CurrentTarget = oldTarget;

            // The selected list is handed back only after the loop and the restore; no element may
            // be used after this call.
            context.ReleaseSelectedObjects(targets);
        }

        /// <summary>
        /// Callback used to reward mega charge on damage dealt
        /// </summary>
        public void Invoke(float value, ref GDContext context)
        {
            // No mega charge when we're hitting allies
            if (context.CurrentAggressor != null)
            {
                // Damage to self or to an ally gives no mega charge; the relationship is taken
                // from the aggressor's owner vehicle.
                GDObjectRelationship relationship = context.Self.CalculateObjectRelationship(context.CurrentAggressor.Context.OwnerVehicle);
                if ((relationship & (GDObjectRelationship.Self | GDObjectRelationship.Ally)) != 0)
                {
                    return;
                }
            }

            // Value is the actual damage that was done for a specific target.
            // Total damage done may vary due to immunities and such.
            // So we calculate a normalized damage value where a value of 1 means 
            // the full damage value (and therefore we give the full mega charge).
            float normalizedValue = m_damage != 0.0f ? (value / m_damage) * m_megaChargeIncrease : 0.0f;

            // The result must be positive, so NaN and negative values give no charge.
            if (normalizedValue > 0 && context.OwnerVehicle != null)
            {
                context.Self.IncreaseMegaCharge(normalizedValue, ref context);
            }
        }

        /// <summary>
        /// We're only potentially rewarding the self
        /// </summary>
        public GDObjectSelectorSingle GetCallbackTarget()
        {
            // The receiver is set up from the dealer's point of view, but the callback runs in the
            // target's context. Self and OwnerVehicle therefore map to the aggressor, and the
            // target maps back to Self.
            switch (m_megaChargeReceiver)
            {
                case GDObjectSelectorSingle.Self:
                    return GDObjectSelectorSingle.CurrentAggressor;

                case GDObjectSelectorSingle.OwnerVehicle:
                    return GDObjectSelectorSingle.CurrentAggressorOwnerVehicle;
                case GDObjectSelectorSingle.Parent:
                    // Parent, Owner and any unlisted value fall through to the configured receiver
                    // unchanged.
                    break;
                case GDObjectSelectorSingle.CurrentTarget:
                    return GDObjectSelectorSingle.Self;
                case GDObjectSelectorSingle.CurrentObject:
                    return GDObjectSelectorSingle.Self;
                case GDObjectSelectorSingle.Owner:
                    break;
                case GDObjectSelectorSingle.CurrentAggressor:
                case GDObjectSelectorSingle.LastAggressor:
                case GDObjectSelectorSingle.CurrentAggressorOwnerVehicle:
                case GDObjectSelectorSingle.LeadVehicle:
                case GDObjectSelectorSingle.LastAggressorOwnerVehicle:
                    return m_megaChargeReceiver;
                default:
                    break;
            }

            return m_megaChargeReceiver;
        }

        /// <summary>
        /// Calculates the base multiplier (which applies to all takers, not just the specific 
        /// taker multiplier)
        /// </summary>
        protected float CalculateBaseMultiplier(ref GDContext context)
        {
            // The multipliers compound. Example: a tick interval of 0.1, a crit of 2 and a damage
            // mod of 1.5 give 0.3.
            float multiplier = 1.0f;
            if (m_scaleWithTickRate)
            {
                // Assuming this is being called by an OnTick action, we simply
                // divide the damage value by the tick rate to make the damage value
                // into a damage-per-second value
                multiplier *= GDConstants.TickInterval;
            }

            // The critical multiplier applies only when the context carries the CriticalHit flag
            // and the current weapon allows crits.
            if ((context.Flags & GDContextFlag.CriticalHit) != 0)
            {
                if (context.CurrentWeapon != null && context.CurrentWeapon.CanCriticallyHit)
                    multiplier *= context.CurrentWeapon.CriticalHitMultiplier;
            }

            float playerModificationValue; // Modified in whatever modification checks we do

            if ((m_scaleWithOther & EScaleWith.DamageIncreaseModification) != 0)
            {
                // Damage bonuses increase!
                if (context.Self.Modifications != null && context.Self.Modifications.IsEnabled(GDModification.DamageDoneMultiplier, out playerModificationValue))
                {
                    multiplier *= playerModificationValue;
                }
            }
            if ((m_scaleWithOther & EScaleWith.RateOfFireModification) != 0)
            {
                if (context.Self.Modifications != null && context.Self.Modifications.IsEnabled(GDModification.FiringRateMultiplier, out playerModificationValue))
                {
                    multiplier *= playerModificationValue;
                }

            }
            return multiplier;
        }

        /// <summary>
        /// Based on the target, calculate additional multipliers.
        /// </summary>
        protected float CalculateTargetMultiplier(GDObject obj)
        {
            // Only the target's DamageTakenMultiplier is used here; a target without modifications
            // takes the full damage.
            float playerModificationValue; // Modified in whatever modification checks we do

            if (obj.Modifications != null && obj.Modifications.IsEnabled(GDModification.DamageTakenMultiplier, out playerModificationValue))
            {
                return playerModificationValue;
            }
            return 1.0f;
        }
    }
}

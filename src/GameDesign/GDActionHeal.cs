using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Handy class for healing targets. Also provides callbacks for mega charge increases.
    /// </summary>
    [System.Serializable]
    public class GDActionHeal : GDAction, IGDCallback
    {
        /// <summary>
        /// Indicates different ways to scale this action.
        /// </summary>
        [System.Flags]
        protected enum EScaleWith
        {
            DamageIncreaseModification = 0x01,
            RateOfFireModification = 0x02
        }

        [SerializeField]
        [Tooltip("The object to heal")]
        private GDObjectSelectorAny m_affectedObject;

        [SerializeField]
        [Tooltip("The amount of healing provided")]
        private float m_heal;

        [Tooltip("The amount of healing provided as GDValue")]
        [SerializeField]
        protected GDValue m_gdValueHeal;

        [SerializeField]
        [Tooltip("If ticked, the healing will be divided by the number of ticks per second. Using this when the damage action happens on an 'OnTick' action will effectively make the healing value be a HPS value")]
        private bool m_scaleWithTickRate;

        [SerializeField]
        [EnumFlags]
        protected EScaleWith m_scaleWithOther;

        [SerializeField]
        [Tooltip("Increases the vehicle's mega charge when the heal is done. Also scales with tick rate if enabled.")]
        private float m_megaChargeIncrease;

        [SerializeField]
        private GDObjectSelectorSingle m_megaChargeReceiver = GDObjectSelectorSingle.OwnerVehicle;

        [SerializeField]
        [EnumFlags]
        [Tooltip("Selects how the state is applied (or not) if the source/target are local/remote")]
        private GDRemoteAffectMode m_affectMode = GDConstants.DefaultRemoteAffectMode;
        
        /// <summary>
        /// The multipliers are applied in the same order as for damage, but the crit is applied
        /// last, and no per-target multiplier exists.
        /// </summary>
        public override void Execute(ref GDContext context)
        {
            // Get the event system, as we're going to report heal events
            GDEventSystem events = GDEventSystem.Instance();

            // Backup the current target - as we'll be messing with it a bit
            GDObject oldTarget = context.CurrentTarget;

            // Resolve the heal target
            var targets = context.SelectObjects(m_affectedObject);

            float finalHeal = m_heal;
            if (m_gdValueHeal != null)
            {
                bool isCustomValue = false;
                float healCustomValue = m_gdValueHeal.GetValueFloat(ref context, out isCustomValue);
                if (isCustomValue)
                    finalHeal = healCustomValue;
            }

            // Example: a heal of 20 with a tick interval of 0.1 gives 2 per tick, so 20 per second
            // at 10 ticks per second.
            if (m_scaleWithTickRate)
            {
                // Assuming this is being called by an OnTick action, we simply
                // divide the damage value by the tick rate to make the damage value
                // into a damage-per-second value
                finalHeal *= GDConstants.TickInterval;
            }

            // The heal uses the dealer's DamageDoneMultiplier modification to scale the amount
            // healed.
            float playerModificationValue; // Modified in whatever modification checks we do
            if ((m_scaleWithOther & EScaleWith.DamageIncreaseModification) != 0)
            {
                if (context.Self.Modifications != null && context.Self.Modifications.IsEnabled(GDModification.DamageDoneMultiplier, out playerModificationValue))
                {
                    finalHeal *= playerModificationValue;
                }
            }
            if ((m_scaleWithOther & EScaleWith.RateOfFireModification) != 0)
            {
                if (context.Self.Modifications != null && context.Self.Modifications.IsEnabled(GDModification.FiringRateMultiplier, out playerModificationValue))
                {
                    finalHeal *= playerModificationValue;
                }
            }

            if ((context.Flags & GDContextFlag.CriticalHit) != 0)
            {
                if(context.CurrentWeapon != null && context.CurrentWeapon.CanCriticallyHit)
                    finalHeal *= context.CurrentWeapon.CriticalHitMultiplier;
            }         

            // Iterate through each target
            for (int i = 0; i < targets.Count; ++i)
            {
                GDObject target = targets[i];

                // Set our current target to the target we are now dealing heal to
                context.CurrentTarget = target;

                // Calculate our final heal
                IGDCallback healCallback = m_megaChargeIncrease > 0 ? this : null;
                // Heal has no check for a positive amount, so the call and the event are made even
                // for 0.
                targets[i].Heal(finalHeal, m_affectMode, ref context, callback: healCallback);

                // Register the dealt heal, so VFX might play in response
                events.RegisterHealEvent(finalHeal, ref context);
            }

            // Restore the current target to whatever we started as
            context.CurrentTarget = oldTarget;

            context.ReleaseSelectedObjects(targets);
        }

        /// <summary>
        /// Callback used to reward special charge on heal
        /// </summary>
        public void Invoke(float value, ref GDContext context)
        {
            // Example: m_heal 40, 20 applied, increase 8 gives 4. There is no ally check, and an
            // m_heal of 0 gives no charge.
            if (m_heal == 0)
                return;
            float normalizedValue = (value / m_heal) * m_megaChargeIncrease;

            if (normalizedValue > 0 && context.OwnerVehicle != null)
            {
                context.Self.IncreaseMegaCharge(normalizedValue, ref context);
            }
        }

        /// <summary>
        /// We only really reward the self
        /// </summary>
        public GDObjectSelectorSingle GetCallbackTarget()
        {
            // This uses the same mapping as for damage, from the healer's point of view into the
            // context of the healed object.
            switch (m_megaChargeReceiver)
            {
                case GDObjectSelectorSingle.Self:
                    return GDObjectSelectorSingle.CurrentAggressor;

                case GDObjectSelectorSingle.OwnerVehicle:
                    return GDObjectSelectorSingle.CurrentAggressorOwnerVehicle;
                case GDObjectSelectorSingle.Parent:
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
    }
}

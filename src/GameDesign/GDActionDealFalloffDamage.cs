using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Handy class for dealing damage with a falloff from a point
    /// </summary>
    public class GDActionDealFalloffDamage : GDActionDealDamage
    {
        /// <summary>
        /// Defines the position to base the falloff affetc off
        /// </summary>
        private enum EPosition
        {
            /// <summary>
            /// Sets the falloff centre: the centre of a selected object, or the position already
            /// held in the context.
            /// </summary>
            OnObject,
            CurrentPosition
        }

        [SerializeField]
        [Tooltip("The position to centre the AoE on. 'OnObject' uses the centre of the object specified below, 'Current Position' uses the current position as set in the context.")]
        private EPosition m_position;

        [SerializeField]
        [Tooltip("The object to centre the lookup AOE on, if OnObjects position is selected.")]
        private GDObjectSelectorSingle m_centerOn;

        [SerializeField]
        [Tooltip("The distance after which no damage is done")]
        private float m_maxFaloffRange = 20.0f;

        [Tooltip("The falloff curve.")]
        [SerializeField]
        private AnimationCurve m_falloffCurve = AnimationCurve.Linear(0, 1, 1, 0);

 
        /// <summary>
        /// Unlike the base class, this uses only m_damage and ignores m_gdValueDamage.
        /// </summary>
        public override void Execute(ref GDContext context)
        {
            // Calculate base damage multiplier
            float baseMultiplier = CalculateBaseMultiplier(ref context);
            // The shared multipliers are applied once; the falloff and the taken multiplier are
            // applied per target below.
            float damage = m_damage * baseMultiplier;

            Vector3 position;
            if (m_position == EPosition.CurrentPosition)
            {
                position = context.CurrentPosition;
            }
            else
            {
                // Resolve our position
                GDObject onObject = context.SelectObject(m_centerOn);
                // With no object to centre on there is no falloff centre, so nothing is dealt.
                if (onObject == null)
                    return;
                position = onObject.CachedCentre;
            }

            // Get the event system, as we're going to report damage events
            GDEventSystem events = GDEventSystem.Instance();

            // Backup the current target - as we'll be messing with it a bit
            GDObject oldTarget = context.CurrentTarget;

            // Select our targets
            var targets = context.SelectObjects(m_affectedObject);
            // Iterate through each target
            for (int i = 0; i < targets.Count; ++i)
            {
                GDObject target = targets[i];

                // Set our current target to the target we are now dealing damage to
                context.CurrentTarget = target;

                // Calculate additional multipliers
                float multiplier = CalculateTargetMultiplier(target) * CalculateFalloffMultiplier(position, target.CachedCentre);

                // Calculate our final damage
                float finalDamage = damage * multiplier;

                // Targets beyond the range get a falloff of 0, so they take no damage and raise no
                // event.
                if (finalDamage > 0.0f)
                {
                    // Damage the target
                    targets[i].DealDamage(finalDamage, m_affectMode, ref context, callback: this);

                    // Register the dealt damage, so VFX might play in response
                    events.RegisterDealDamageEvent(finalDamage, ref context);
                }
            }

            // Restore the current target to whatever we started as
            context.CurrentTarget = oldTarget;

            context.ReleaseSelectedObjects(targets);
        }


        /// <summary>
        /// Calculate the falloff multiplier
        /// </summary>
        protected float CalculateFalloffMultiplier(Vector3 source, Vector3 target)
        {
            // This uses the straight-line 3D distance between the object centres.
            float distanceToTarget = Vector3.Magnitude(target - source);

            // Clamp to the maximum falloff distance
            if (distanceToTarget > m_maxFaloffRange)
                return 0;

            // Normalize - our curve ranges from 0 to 1, and 
            // our distance to target is currently clamped from 0 to
            // the maximum falloff range.
            float normalizedValue = distanceToTarget / m_maxFaloffRange;
            // Example: range 20, distance 5 gives 0.25; the default linear curve returns 0.75. The
            // range must be above 0 for the division to be defined.
            return m_falloffCurve.Evaluate(normalizedValue);
        }  
    }
}

using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Plays a camera shake and rumble effect, but with a falloff from
    /// a specific point.
    /// </summary>
    public class GDActionPlayFalloffMotionEffect : GDActionPlayMotionEffect
    {
        /// <summary>
        /// Defines the position to base the falloff affetc off.
        /// </summary>
        private enum EPosition
        {
            OnObject,
            CurrentPosition
        }

        [SerializeField]
        [Tooltip("The position to centre the AoE on. 'OnObject' uses the centre of the object specified below, 'Current Position' uses the current position as set in the context.")]
        private EPosition m_position;

        [SerializeField]
        [Tooltip("The object to centre the lookup AOE on, if OnObjects position is selected.")]
        private GDObjectSelectorSingle m_centerOn;

        /// <summary>
        /// This range limits shake and rumble, not damage. The amplitude is 0 beyond it.
        /// </summary>
        [SerializeField]
        [Tooltip("The distance after which no damage is done")]
        private float m_maxFaloffRange = 20.0f;

        [Tooltip("The falloff curve.")]
        [SerializeField]
        private AnimationCurve m_falloffCurve = AnimationCurve.Linear(0, 1, 1, 0);


        public override void Execute(ref GDContext context)
        {
            Vector3 position;
            if (m_position == EPosition.CurrentPosition)
            {
                position = context.CurrentPosition;
            }
            else
            {
                // Resolve our position
                GDObject onObject = context.SelectObject(m_centerOn);
                // Nothing to centre on if the selector resolves to no object.
                if (onObject == null)
                    return;
                position = onObject.CachedCentre;
            }

            var objects = context.SelectObjects(m_onObject);
            for (int i = 0; i < objects.Count; ++i)
            {
                GDObject obj = objects[i];

                // Both effects use the same falloff; it scales only the amplitude, while the delay
                // and speed stay as set.
                float falloffValue = CalculateFalloffMultiplier(position, obj.CachedCentre);

                if (m_cameraShake != null)
                {
                    obj.PlayCameraShake(
                        m_cameraShake,
                        falloffValue * m_cameraShakeOptions.Amplitude,
                        m_cameraShakeOptions.Delay,
                        m_cameraShakeOptions.PlaySpeed,
                        ref context);
                }

                if (m_padRumble != null)
                {
                    obj.PlayPadRumble(
                        m_padRumble,
                        falloffValue * m_padRumbleOptions.Amplitude,
                        m_padRumbleOptions.Delay,
                        m_padRumbleOptions.PlaySpeed,
                        ref context);
                }
            }

            context.ReleaseSelectedObjects(objects);
        }

        /// <summary>
        /// Calculate the falloff multiplier
        /// </summary>
        protected float CalculateFalloffMultiplier(Vector3 source, Vector3 target)
        {
            float distanceToTarget = Vector3.Magnitude(target - source);

            // Clamp to the maximum falloff distance
            if (distanceToTarget > m_maxFaloffRange)
                return 0;

            // Normalize - our curve ranges from 0 to 1, and 
            // our distance to target is currently clamped from 0 to
            // the maximum falloff range.
            float normalizedValue = distanceToTarget / m_maxFaloffRange;
            // Example: range 20, distance 10 with the default curve gives 0.5 of the configured
            // amplitude.
            return m_falloffCurve.Evaluate(normalizedValue);
        } 

    }
}

/*
 * Plays a camera shake and a pad rumble on each selected object, each with its own amplitude,
 * delay and play speed, and skips either effect whose asset is null. All shakes are started before
 * any rumble. The falloff subclass reuses the protected fields with its own Execute, which scales
 * amplitude by distance.
 */
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Plays a camera shake and rumble effect
    /// </summary>
    public class GDActionPlayMotionEffect : GDAction
    {
        /// <summary>
        /// Properties of a motion effect
        /// </summary>
        [System.Serializable]
        public struct MotionEffectProperties
        {
            public float Amplitude;
            public float Delay;
            public float PlaySpeed;

            /// <summary>
            /// Each read returns a fresh value with amplitude 1, no delay and speed 1, used as the
            /// starting values for both option fields.
            /// </summary>
            public static MotionEffectProperties Default
            {
                get
                {
                    // All three fields are assigned before the struct is returned, which C#
                    // requires for an unassigned local struct used as a whole.
                    MotionEffectProperties properties;
                    properties.Amplitude = 1.0f;
                    properties.Delay = 0.0f;
                    properties.PlaySpeed = 1.0f;
                    return properties;
                }
            }
        }

        /// <summary>
        /// Protected so the falloff subclass can select the same objects and read the same assets
        /// and options.
        /// </summary>
        [Tooltip("The object to play the FX on")]
        [SerializeField]
        protected GDObjectSelectorAny m_onObject;

        [SerializeField]
        protected Game.CameraShakeEffect m_cameraShake;

        [SerializeField]
        protected Game.PadRumbleEffect m_padRumble;

        [SerializeField]
        protected MotionEffectProperties m_cameraShakeOptions = MotionEffectProperties.Default;
        [SerializeField]
        protected MotionEffectProperties m_padRumbleOptions = MotionEffectProperties.Default;

        public override void Execute(ref GDContext context)
        {
            var objects = context.SelectObjects(m_onObject);

            if (m_cameraShake != null)
            {
                for (int i = 0; i < objects.Count; ++i)
                {
                    // Amplitude is passed unchanged here, whereas the falloff subclass multiplies
                    // it by a per-object distance factor.
                    objects[i].PlayCameraShake(
                        m_cameraShake, 
                        m_cameraShakeOptions.Amplitude,
                        m_cameraShakeOptions.Delay,
                        m_cameraShakeOptions.PlaySpeed, 
                        ref context);
                }
            }

            if (m_padRumble != null)
            {
                for (int i = 0; i < objects.Count; ++i)
                {
                    objects[i].PlayPadRumble(
                        m_padRumble,
                        m_padRumbleOptions.Amplitude,
                        m_padRumbleOptions.Delay,
                        m_padRumbleOptions.PlaySpeed,
                        ref context);
                }
            }

            // The selection is released even when both assets are null and nothing played.
            context.ReleaseSelectedObjects(objects);
        }        
    }
}

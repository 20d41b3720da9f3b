/*
 * Holds the authored settings for one timed screen effect: a white-out amplitude curve and a
 * vignette colour, radius, spread and falloff, each sampled by progress from 0 at the start to 1
 * at the end of Duration. It also holds an optional fade-in, a looping flag and a rule for
 * replaying the same asset while it runs. The serialized fields are edited on the asset, and the
 * instances that play it read them through the matching read-only properties.
 */
using Engine;
using UnityEngine;
using Engine.Graphics;

namespace Game
{
    [GameAsset( 17, Category = "Screen Effect" )]
    public class PostProcessScreenEffect : ScriptableObject
    {
        /// <summary>
        /// Read by the player's Play: Add always starts another instance, Restart replays the
        /// active instance of the same asset if there is one, and Ignore drops the request while
        /// one is active.
        /// </summary>
        public enum ESuperposition
        {
            Add,
            Restart,
            Ignore,
        }

        public float Duration { get { return m_duration; } }
        public bool Loop { get { return m_loop; } }
        public float FadeInDuration { get { return m_fadeInDuration; } }
        public AnimationCurve FadeInCurve{ get { return m_fadeInCurve; } }
        public ESuperposition Superposition { get { return m_superposition; } }
        public AnimationCurve WhiteOutAmplitudeCurve { get { return m_whiteOutAmplitudeCurve; } }
        public bool VignetteEnabled { get { return m_vignetteEnabled; } }
        public Gradient VignetteColor { get { return m_vignetteColor; } }
        public AnimationCurve VignetteRadius { get { return m_vignetteRadius; } }
        public AnimationCurve VignetteSpread { get { return m_vignetteSpread; } }
        public AnimationCurve VignetteFalloff { get { return m_vignetteFalloff; } }

        [SerializeField, Tooltip( "Whether the effect loops" )]
        private bool m_loop = false;

        [SerializeField, Tooltip( "Duration of the shake" )]
        private float m_duration = 1f;

        /// <summary>
        /// A fade-in of 0 makes the instance skip its fade branch, so the curves apply at full
        /// strength from the first frame.
        /// </summary>
        [SerializeField]
        private float m_fadeInDuration = 0f;

        [SerializeField]
        private AnimationCurve m_fadeInCurve = AnimationCurve.Linear( 0f, 0f, 1f, 1f );

        [SerializeField]
        private ESuperposition m_superposition = ESuperposition.Restart;
        /// <summary>
        /// The default curve is flat at zero, so an unedited asset adds no white-out.
        /// </summary>
        [Tooltip("Amplitude over the duration")]
        [SerializeField]
        private AnimationCurve m_whiteOutAmplitudeCurve = AnimationCurve.Linear( 0f, 0f, 1f, 0f );

        [SerializeField]
        private bool m_vignetteEnabled;
        [SerializeField]
        private Gradient m_vignetteColor = new Gradient();
        [SerializeField]
        private AnimationCurve m_vignetteRadius = AnimationCurve.Linear( 0f, 0f, 1f, 0f );
        [SerializeField]
        private AnimationCurve m_vignetteSpread = AnimationCurve.Linear( 0f, 0f, 1f, 0f );
        [SerializeField]
        private AnimationCurve m_vignetteFalloff = AnimationCurve.Linear( 0f, 0f, 1f, 0f );
    }
}

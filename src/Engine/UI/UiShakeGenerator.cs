/*
 * Produces a 2D position offset for shaking UI elements, driven by designer-tuned assets.
 * UiShakeGenerator holds the shake parameters. UiShakeGeneratorInstance plays one asset over time
 * with its own amplitude, delay, speed and random seed, sampling layered Perlin noise scaled by an
 * amplitude curve. UiShakePlayer pools instances and uses the asset's superposition mode to decide
 * how a new request combines with one already running. Its Update sums every active instance's
 * offset into one value, which Apply then adds to a position, so Update must run before Apply each
 * frame.
 */
namespace Engine.UI
{
    using UnityEngine;

    [GameAsset(GameAssetType.UI, LoadAtStartup = true, Category = "UiShake", DrawObjectInspector = true)]
    public class UiShakeGenerator : ScriptableObject
    {
        #region Public Nested Types

        /// <summary>
        /// This applies when UiShakePlayer.Play finds an active instance of the same asset: Add
        /// starts another alongside it, Restart replays the existing one with the new arguments,
        /// Ignore drops the request, and UpdateAmplitude changes only its amplitude. In every mode
        /// a new instance starts when no active one is found.
        /// </summary>
        public enum ESuperposition
        {
            Add,
            Restart,
            Ignore,
            UpdateAmplitude
        }

        #endregion Public Nested Types

        #region Private Fields

        [SerializeField]
        [Tooltip("Whether the effect loops")]
        private bool m_loop;

        [SerializeField]
        [Range(-0f, 20f)]
        [Tooltip("How much the element shakes (position)")]
        private float m_positionAmplitude = 1;

        /// <summary>
        /// Sampled with t running from 0 at the start to 1 at the end. The default linear curve
        /// fades the shake from full to nothing.
        /// </summary>
        [SerializeField]
        [Tooltip("Amplitude over the duration")]
        private AnimationCurve m_amplitudeCurve = AnimationCurve.Linear(0, 1, 1, 0);

        [SerializeField]
        [Tooltip("Duration of the shake")]
        private float m_duration = 1;

        [SerializeField]
        [Tooltip("Base frequency of the shake")]
        [Range(0f, 30f)]
        private float m_frequency = 6;

        /// <summary>
        /// Each extra octave doubles the noise frequency and scales its weight by the persistence.
        /// </summary>
        [SerializeField]
        [Range(1f, 4f)]
        [Tooltip("How many octaves are added on top of the base frequency")]
        private int m_octaves = 2;

        /// <summary>
        /// For example, with 2 octaves and 0.5, the second octave contributes at half the weight of
        /// the first.
        /// </summary>
        [SerializeField]
        [Range(0f, 2)]
        [Tooltip("How much the ocatves impact the final result")]
        private float m_persistance = .5f;

        [SerializeField]
        private ESuperposition m_superposition = ESuperposition.Restart;

        #endregion Private Fields

        #region Public Properties

        public float PositionAmplitude { get { return m_positionAmplitude; } }
        public AnimationCurve AmplitudeCurve { get { return m_amplitudeCurve; } }
        public float Duration { get { return m_duration; } }
        public bool Loop { get { return m_loop; } }
        public float Frequency { get { return m_frequency; } }
        public int Octaves { get { return m_octaves; } }
        public float Persistance { get { return m_persistance; } }
        public ESuperposition Superposition { get { return m_superposition; } }

        #endregion Public Properties
    }

    public class UiShakeGeneratorInstance
    {
        #region Private Fields

        private UiShakeGenerator m_asset;
        private bool m_isActive = false;
        private float m_amplitude;
        private float m_durationCountdownTimer = 0;
        private float m_delayCountdownTimer = 0;
        private float m_playSpeed;
        /// <summary>
        /// An angle between 0 and 2π whose sine and cosine set the direction of the line sampled
        /// through noise. This gives each play its own pattern.
        /// </summary>
        private float m_seed;

        #endregion Private Fields

        #region Public Properties

        public bool IsActive
        {
            get { return m_isActive; }
        }

        public UiShakeGenerator Asset
        {
            get { return m_asset; }
        }

        #endregion Public Properties

        #region Public Methods

        // Start using this generator; can be called with different parameters
        public void Play( UiShakeGenerator asset, float amplitude, float delay, float playSpeed )
        {
            // Replaying an instance resets its timers and draws a new seed, so Restart starts the
            // curve from the beginning.
            m_asset = asset;

            m_amplitude = amplitude;

            m_delayCountdownTimer = delay;

            m_playSpeed = playSpeed;

            m_durationCountdownTimer = asset.Duration;

            m_seed = Random.Range( 0, 2f ) * Mathf.PI;

            m_isActive = true;
        }

        // Stop using this generator
        public void Stop()
        {
            m_asset = null;
            m_isActive = false;
        }

        public void SetAmplitude( float amplitude )
        {
            m_amplitude = amplitude;
        }

        public void Update( ref Vector2 positionShift )
        {
            // A non-looping shake that has run out stops and adds nothing this frame.
            // UiShakePlayer then sees it inactive and releases it.
            if ( m_durationCountdownTimer <= 0 && !m_asset.Loop )
            {
                Stop();

                return;
            }

            if ( m_durationCountdownTimer <= 0 )
            {
                // A looping shake adds one duration and keeps any overshoot. For example, with
                // duration 1 and a countdown of -0.02, the countdown becomes 0.98.
                m_durationCountdownTimer += m_asset.Duration;
            }

            // During the delay no offset is added and the duration is not consumed. The delay runs
            // on plain deltaTime, not scaled by playSpeed.
            if ( m_delayCountdownTimer > 0 )
            {
                m_delayCountdownTimer -= Time.deltaTime;

                if ( m_delayCountdownTimer <= 0 )
                {
                    // The overshoot past zero is taken off the duration. For example, a delay of
                    // 0.1 with deltaTime 0.15 leaves -0.05, and a duration countdown of 1 becomes
                    // 0.95.
                    m_durationCountdownTimer += m_delayCountdownTimer;
                }
            }
            else
            {
                // Progress through the current cycle. For example, with duration 2 and 1.5
                // remaining, t is 0.25.
                float t = 1 - ( m_durationCountdownTimer / m_asset.Duration );
                float amplitude = m_amplitude * m_asset.AmplitudeCurve.Evaluate( t );
                // Noise is sampled at the global Time.time, so playSpeed changes how fast the
                // curve advances but not how fast the element jitters.
                Vector2 shake = amplitude * CalculateShake( m_seed, m_asset.Frequency, m_asset.Octaves, m_asset.Persistance, Time.time );

                positionShift += m_asset.PositionAmplitude * shake;

                // A playSpeed of 2 finishes the curve in half the asset's duration.
                m_durationCountdownTimer -= Time.deltaTime * m_playSpeed;
            }
        }

        /// <summary>
        /// Each octave reads two Perlin samples along the seed's direction, with the coordinates
        /// swapped for Y, so the axes differ. It then sums them with weights that shrink by
        /// persistence while the frequency doubles, and finally divides by the sum of the weights.
        /// </summary>
        public Vector2 CalculateShake(float seed, float frequency, int octaves, float persistance, float time)
        {
            float shakeX = 0f, shakeY = 0f;

            float amplitude = 1f;
            float maxAmplitude = 1;

            float maxAmp = 0f;

            float sin = Mathf.Sin(seed);
            float cos = Mathf.Cos(seed);

            for (int i = 0; i < octaves; i++)
            {
                float t = frequency * time;

                float valueX = Mathf.PerlinNoise(sin * t, cos * t);
                float valueY = Mathf.PerlinNoise(cos * t, sin * t);

                // Perlin noise lies roughly in 0 to 1. After a small per-axis offset, ×2−1 maps it
                // to roughly −1 to 1.
                valueX = (valueX + .0352f) * 2f - 1f;
                valueY = (valueY + .0345f) * 2f - 1f;

                shakeX += valueX * amplitude;
                shakeY += valueY * amplitude;

                // Sums the weights used so far. For example, with 2 octaves and persistence 0.5,
                // the weights are 1 and 0.5, maxAmp is 1.5, and the result keeps the range of a
                // single octave.
                maxAmp += maxAmplitude;
                maxAmplitude *= persistance;
                amplitude *= persistance;
                frequency *= 2f;
            }

            shakeX /= maxAmp;
            shakeY /= maxAmp;

            return new Vector2(shakeX, shakeY);
        }
        #endregion Public Methods
    }

    public class UiShakePlayer
    {
        #region Private Fields

        /// <summary>
        /// The pool grows one instance at a time in PlayNewEffect, with no upper limit.
        /// </summary>
        private ClassPool<UiShakeGeneratorInstance> m_instances;
        /// <summary>
        /// A scratch list, so that instances can be released after enumerating Used rather than
        /// while enumerating it.
        /// </summary>
        private System.Collections.Generic.List<UiShakeGeneratorInstance> m_toRemove;
        private Vector2 m_positionShakeValue = Vector2.zero;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// maxInstanceCount sets the starting capacity of m_toRemove and is passed on to the pool.
        /// </summary>
        public UiShakePlayer( int maxInstanceCount = 10 )
        {
            m_instances = new ClassPool<UiShakeGeneratorInstance>( maxInstanceCount );
            m_toRemove = new System.Collections.Generic.List<UiShakeGeneratorInstance>( maxInstanceCount );
        }

        #endregion Public Constructors

        #region Public Methods

        public void Play( UiShakeGenerator asset, float amplitude, float delay, float playSpeed )
        {
            switch ( asset.Superposition )
            {
                case UiShakeGenerator.ESuperposition.Add:
                {
                    PlayNewEffect( asset, amplitude, delay, playSpeed );
                    break;
                }
                case UiShakeGenerator.ESuperposition.Restart:
                {
                    // Only the first matching active instance is replayed, even if Add mode
                    // earlier started several for this asset.
                    foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
                    {
                        if ( generator.Asset == asset && generator.IsActive )
                        {
                            generator.Play( asset, amplitude, delay, playSpeed );
                            return;
                        }
                    }

                    PlayNewEffect( asset, amplitude, delay, playSpeed );

                    break;
                }
                case UiShakeGenerator.ESuperposition.Ignore:
                {
                    foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
                    {
                        if ( generator.Asset == asset && generator.IsActive )
                        {
                            // Ignore
                            return;
                        }
                    }

                    PlayNewEffect( asset, amplitude, delay, playSpeed );

                    break;
                }
                case UiShakeGenerator.ESuperposition.UpdateAmplitude:
                {
                    foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
                    {
                        if ( generator.Asset == asset && generator.IsActive )
                        {
                            generator.SetAmplitude( amplitude );
                            return;
                        }
                    }

                    PlayNewEffect( asset, amplitude, delay, playSpeed );

                    break;
                }
            }
        }

        // Stop a given effect
        public void Stop( UiShakeGenerator asset )
        {
            m_toRemove.Clear();

            // Zeroes the whole summed offset, including other effects that are still playing, so
            // an Apply before the next Update adds nothing.
            m_positionShakeValue = Vector2.zero;

            foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
            {
                if ( generator.Asset == asset )
                {
                    generator.Stop();

                    m_toRemove.Add( generator );
                }
            }

            for ( int i = 0, count = m_toRemove.Count; i < count; i++ )
            {
                m_instances.ReleaseObject( m_toRemove[i] );
            }
        }

        // Stop all currently playing effects
        public void StopAll()
        {
            // m_positionShakeValue is not cleared here, so the last summed offset is still applied
            // until the next Update.
            foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
            {
                generator.Stop();
            }

            // Bulk release all
            m_instances.ReleaseAllObjects();
        }

        // Sample effects and applies result when called in late update
        public void Update()
        {
            // The offset is rebuilt from zero every frame, so each instance contributes only its
            // current sample.
            m_toRemove.Clear();

            m_positionShakeValue = Vector2.zero;

            foreach ( UiShakeGeneratorInstance generator in m_instances.Used )
            {
                if ( generator.IsActive )
                {
                    generator.Update( ref m_positionShakeValue );

                    // An instance that stops during its own Update added nothing this frame and is
                    // released after the loop.
                    if ( !generator.IsActive )
                    {
                        m_toRemove.Add( generator );
                    }
                }
            }

            for ( int i = 0, count = m_toRemove.Count; i < count; i++ )
            {
                m_instances.ReleaseObject( m_toRemove[i] );
            }
        }

        /// <summary>
        /// This adds rather than sets, so applying it to a position that already holds last frame's
        /// offset accumulates the shake.
        /// </summary>
        public void Apply( ref Vector2 elementPosition )
        {
            elementPosition.x += m_positionShakeValue.x;
            elementPosition.y += m_positionShakeValue.y;
        }

        public void PlayNewEffect( UiShakeGenerator effect, float amplitude, float delay, float playSpeed )
        {
            // Grows by one only when none are free. Because released instances are reused, the
            // pool ends up the size of the largest number played at once.
            if ( m_instances.AvailableCount == 0 )
            {
                m_instances.Add( new UiShakeGeneratorInstance() );
            }

            UiShakeGeneratorInstance generatorInstance = m_instances.GetAvailableObject();

            generatorInstance.Play( effect, amplitude, delay, playSpeed );
        }

        #endregion Public Methods
    }
}

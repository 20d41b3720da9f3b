/*
 * Describes and plays camera shakes. CameraShakeEffect is the serialized tuning asset.
 * CameraShakeEffectInstance plays one shake: it counts down a delay and a duration, then each
 * frame samples layered Perlin noise and adds the result, scaled by amplitudes and a curve, into
 * shared position and rotation totals. CameraShakeEffectPlayer owns pooled instances and applies
 * the superposition rule when an effect is played again. Its Update rebuilds the totals from every
 * active instance, and Apply adds them to the camera transform, so Update must run before Apply
 * each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace Game
{
    [GameAsset(12)]
    public class CameraShakeEffect : ScriptableObject
    {

        /// <summary>
        /// Position and Rotation drive one channel only. BothLinked feeds the same noise sample to
        /// both channels. BothIndependant draws the rotation from a second seed, so rotation moves
        /// independently of position.
        /// </summary>
        public enum EMotion
        {
            Position,
            Rotation,
            BothLinked,
            BothIndependant,
        }

        /// <summary>
        /// Applies only when the same asset is already active in the player. Add starts another
        /// instance. Restart replays the first match with new parameters, seeds and a full
        /// duration. Ignore drops the request. UpdateAmplitude changes only the amplitude of the
        /// first match and keeps its timing. With no active match, every rule starts a new
        /// instance.
        /// </summary>
        public enum ESuperposition
        {
            Add,
            Restart,
            Ignore,
            UpdateAmplitude,
        }

        [SerializeField]
        private EMotion m_motion;
        public EMotion Motion
        {
            get { return m_motion; }
        }

        [SerializeField]
        [Range(-0f, 20f)]
        [Tooltip("How much the camera shakes (position)")]
        private float m_positionAmplitude = 1f;
        public float PositionAmplitude
        {
            get { return m_positionAmplitude; }
        }

        [SerializeField]
        [Range(-0f, 20f)]
        [Tooltip("How much the camera shakes (rotation)")]
        private float m_rotationAmplitude = 1f;
        public float RotationAmplitude
        {
            get { return m_rotationAmplitude; }
        }

        [Tooltip("Amplitude over the duration")]
        [SerializeField]
        private AnimationCurve m_amplitudeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        public AnimationCurve AmplitudeCurve
        {
            get { return m_amplitudeCurve; }
        }

        [Tooltip("Duration of the shake")]
        [SerializeField]
        private float m_duration = 1f;
        public float Duration
        {
            get { return m_duration; }
        }

        [Tooltip("Whether the effect loops")]
        [SerializeField]
        private bool m_loop = false;
        public bool Loop
        {
            get { return m_loop; }
        }

        [SerializeField]
        [Range(0f, 30f)]
        [Tooltip("Base frequency of the shake")]
        private float m_frequency = 6f;
        public float Frequency
        {
            get { return m_frequency; }
        }

        [SerializeField]
        [Range(1, 4)]
        [Tooltip("How many octaves are added on top of the base frequency")]
        private int m_octaves = 2;
        public int Octaves
        {
            get { return m_octaves; }
        }

        [SerializeField]
        [Range(0f, 2f)]
        [Tooltip("How much the ocatves impact the final result")]
        private float m_persistance = 0.5f;
        public float Persistance
        {
            get { return m_persistance; }
        }
 
        [SerializeField]
        private ESuperposition m_superposition = ESuperposition.Restart;
        public ESuperposition Superposition
        {
            get { return m_superposition; }
        }
    }

    /// <summary>
    /// The state of one playback. Instances are reused by the player's pool, so Play must reset
    /// every field that a run depends on.
    /// </summary>
    public class CameraShakeEffectInstance
    {
        private CameraShakeEffect m_effect;
        private bool m_isActive = false;
        private float m_amplitude;
        private float m_durationCountdownTimer;
        private float m_delayCountdownTimer;
        private float m_playSpeed;
        /// <summary>
        /// Random angles in [0, 2π]. CalculateShake uses their sine and cosine to choose a
        /// direction through the noise plane, so instances started together still shake
        /// differently.
        /// </summary>
        private float m_seed;
        private float m_seed2;

        public bool IsActive { get { return m_isActive; } }
        public CameraShakeEffect Effect { get { return m_effect; } }

        /// <summary>
        /// Calling this on an instance that is already running restarts it completely, which is how
        /// the Restart superposition rule works.
        /// </summary>
        public void Play(CameraShakeEffect effect, float amplitude, float delay, float playSpeed)
        {
            m_effect = effect;
            m_amplitude = amplitude;
            m_delayCountdownTimer = delay;
            m_playSpeed = playSpeed;
            m_durationCountdownTimer = effect.Duration;
            m_seed = Random.Range(0f, 2f) * Mathf.PI;
            m_seed2 = Random.Range(0f, 2f) * Mathf.PI;
            m_isActive = true;
        }

        public void Stop()
        {
            m_effect = null;
            m_isActive = false;
        }

        public void SetAmplitude(float amplitude)
        {
            m_amplitude = amplitude;
        }

        /// <summary>
        /// Adds this instance's contribution to the caller's running totals. The steps run in a
        /// fixed order: end check, loop wrap, delay, then sampling. During the delay nothing is
        /// added and the duration does not run down.
        /// </summary>
        public void Update(ref Vector2 positionShift, ref Vector2 rotationShift)
        {
            // A non-looping effect stops on the first Update after its countdown reaches zero.
            // IsActive then reads false, which tells the player to release it.
            if (m_durationCountdownTimer <= 0f && !m_effect.Loop)
            {
                Stop();
                return;
            }

            if (m_durationCountdownTimer <= 0f)
            {
                // Adds the duration instead of resetting to it, so the overshoot carries over. A
                // countdown of -0.02 with a duration of 1 becomes 0.98.
                m_durationCountdownTimer += m_effect.Duration;
            }

            if (m_delayCountdownTimer > 0f)
            {
                // The delay uses plain deltaTime and ignores play speed.
                m_delayCountdownTimer -= Time.deltaTime;
                if (m_delayCountdownTimer <= 0f)
                {
                    // The timer is negative here, so the frame's overshoot is taken from the
                    // duration. A delay of 0.01 with deltaTime 0.016 leaves -0.006, and the
                    // countdown goes from 1 to 0.994.
                    m_durationCountdownTimer += m_delayCountdownTimer;
                }
            }
            else
            {
                // Elapsed fraction of the run. With a duration of 2 and a countdown of 1.5, it is
                // 0.25.
                float percentage = 1f - m_durationCountdownTimer / m_effect.Duration;
                float currentAmplitude = m_amplitude * m_effect.AmplitudeCurve.Evaluate(percentage);
                // The noise is sampled at the global Time.time, not at elapsed time. Play speed
                // therefore changes only how fast the amplitude curve advances, not how fast the
                // noise moves.
                Vector2 shakeValue = currentAmplitude * CalculateShake(m_seed, m_effect.Frequency, m_effect.Octaves, m_effect.Persistance, Time.time);

                switch (m_effect.Motion)
                {
                    case CameraShakeEffect.EMotion.Position:
                        positionShift += m_effect.PositionAmplitude * shakeValue;
                        break;

                    case CameraShakeEffect.EMotion.Rotation:
                        rotationShift += m_effect.RotationAmplitude * shakeValue;
                        break;

                    case CameraShakeEffect.EMotion.BothLinked:
                        positionShift += m_effect.PositionAmplitude * shakeValue;
                        rotationShift += m_effect.RotationAmplitude * shakeValue;
                        break;

                case CameraShakeEffect.EMotion.BothIndependant:
                        positionShift += m_effect.PositionAmplitude * shakeValue;
                        Vector2 shakeValue2 = currentAmplitude * CalculateShake(m_seed2, m_effect.Frequency, m_effect.Octaves, m_effect.Persistance, Time.time);
                        rotationShift += m_effect.RotationAmplitude * shakeValue2;
                        break;

                    default:
                        break;
                }

                // Play speed scales the countdown only. At playSpeed 2, a 1 second effect finishes
                // in 0.5 seconds.
                m_durationCountdownTimer -= Time.deltaTime * m_playSpeed;
            }
        }

        /// <summary>
        /// Sums several octaves of 2D Perlin noise. For each octave it samples along a line through
        /// the origin in the seed's direction, at distance frequency×time, with the coordinates
        /// swapped for the second axis. Each sample is shifted by a small constant and mapped from
        /// [0,1] to about [-1,1]. The weighted sum is divided by the total weight, so the result
        /// stays near [-1,1] whatever the octave count.
        /// </summary>
        public Vector2 CalculateShake(float seed, float frequency, int octaves, float persistance, float time)
        {
            float value1 = 0f;
            float value2 = 0f;

            float i = 1f;
            // dv and i both hold the current octave weight, and v collects their sum. With 2
            // octaves and persistance 0.5, v is 1.5, so each component is (first +
            // 0.5×second)/1.5.
            float dv = 1;
            float v = 0;

            float separator1 = Mathf.Sin(seed);
            float separator2 = Mathf.Cos(seed);

            for (int j = 0; j < octaves; ++j)
            {
                float t = frequency * time;

                float s1 = Mathf.PerlinNoise(separator1 * t, separator2 * t);
                float s2 = Mathf.PerlinNoise(separator2 * t, separator1 * t);

                s1 = (s1 + 0.0352f) * 2f - 1f;
                s2 = (s2 + 0.0345f) * 2f - 1f;

                value1 += s1 * i;
                value2 += s2 * i;

                v += dv;
                dv *= persistance;
                i *= persistance;

                // Changes only the local copy, so the effect's stored frequency is left as it is.
                frequency *= 2;
            }

            value1 /= v;
            value2 /= v;

            return new Vector2((float)value1, (float)value2);
        }
    }

    /// <summary>
    /// Keeps every running shake for one camera and turns them into a single transform offset.
    /// </summary>
    public class CameraShakeEffectPlayer : ICameraEffect
    {
        private ClassPool<CameraShakeEffectInstance> m_instances;
        /// <summary>
        /// Instances to release are collected here during a loop and released after it, so the pool
        /// does not change while its Used set is being enumerated.
        /// </summary>
        private List<CameraShakeEffectInstance> m_toRemove;
        private Vector2 m_positionShakeValue;
        private Vector2 m_rotationShakeValue;

        public CameraShakeEffectPlayer()
        {
            m_instances = new ClassPool<CameraShakeEffectInstance>(10);
            m_toRemove = new List<CameraShakeEffectInstance>(10);
        }

        /// <summary>
        /// The superposition search matches by asset reference and only counts instances that are
        /// still active.
        /// </summary>
        public void Play(CameraShakeEffect effect, float amplitude, float delay, float playSpeed)
        {
            switch (effect.Superposition)
            {
                case CameraShakeEffect.ESuperposition.Add:
                    PlayNewEffect(effect, amplitude, delay, playSpeed);
                    break;

                case CameraShakeEffect.ESuperposition.Restart:
                    foreach (CameraShakeEffectInstance instance in m_instances.Used)
                    {
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            instance.Play(effect, amplitude, delay, playSpeed);
                            return;
                        }
                    }
                    PlayNewEffect(effect, amplitude, delay, playSpeed);
                    break;

                case CameraShakeEffect.ESuperposition.Ignore:
                    foreach (CameraShakeEffectInstance instance in m_instances.Used)
                    {
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            return;
                        }
                    }
                    PlayNewEffect(effect, amplitude, delay, playSpeed);
                    break;

                case CameraShakeEffect.ESuperposition.UpdateAmplitude:
                    foreach (CameraShakeEffectInstance instance in m_instances.Used)
                    {
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            instance.SetAmplitude(amplitude);
                            return;
                        }
                    }
                    PlayNewEffect(effect, amplitude, delay, playSpeed);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Zeroes the accumulated totals as well, so until the next Update, Apply adds no shake at
        /// all, including from other effects still playing.
        /// </summary>
        public void Stop(CameraShakeEffect effect)
        {
            m_toRemove.Clear();

            m_positionShakeValue = Vector2.zero;
            m_rotationShakeValue = Vector2.zero;
            foreach (CameraShakeEffectInstance instance in m_instances.Used)
            {
                if (instance.Effect == effect)
                {
                    instance.Stop();
                    m_toRemove.Add(instance);
                }
            }

            int count = m_toRemove.Count;
            for (int i = 0; i < count; ++i)
            {
                m_instances.ReleaseObject(m_toRemove[i]);
            }
        }

        /// <summary>
        /// Rebuilds the totals from zero on every call, so it must be called exactly once per
        /// frame. An instance that stops during its own Update is released in the same frame.
        /// </summary>
        public void Update()
        {
            m_toRemove.Clear();

            m_positionShakeValue = Vector2.zero;
            m_rotationShakeValue = Vector2.zero;
            foreach (CameraShakeEffectInstance instance in m_instances.Used)
            {
                if (instance.IsActive)
                {
                    instance.Update(ref m_positionShakeValue, ref m_rotationShakeValue);

                    if (!instance.IsActive)
                    {
                        m_toRemove.Add(instance);
                    }
                }
            }

            int count = m_toRemove.Count;
            for (int i = 0; i < count; ++i)
            {
                m_instances.ReleaseObject(m_toRemove[i]);
            }
        }

        public void StopAll()
        {
            foreach (CameraShakeEffectInstance instance in m_instances.Used)
            {
                instance.Stop();
            }
            m_instances.ReleaseAllObjects();
        }

        /// <summary>
        /// The rotation totals are Euler degrees around x and y, with z as zero. Multiplying on the
        /// right applies them in the camera's local space. The position totals move along the
        /// camera's right and up vectors, so the shake stays in the view plane.
        /// </summary>
        public void Apply(ref CameraLogicData data)
        {
            GenericTransform tr = data.Transform;
            Quaternion rotationShift = Quaternion.Euler(m_rotationShakeValue);
            tr.Rotation = tr.Rotation * rotationShift;

            tr.Position += m_positionShakeValue.x * tr.Right + m_positionShakeValue.y * tr.Up;

            data.Transform = tr;
        }

        /// <summary>
        /// A new instance is created only when the pool has none free, so the pool grows on demand
        /// and never shrinks here.
        /// </summary>
        public void PlayNewEffect(CameraShakeEffect effect, float amplitude, float delay, float playSpeed)
        {
            if (m_instances.AvailableCount == 0)
            {
                m_instances.Add(new CameraShakeEffectInstance());
            }
            CameraShakeEffectInstance instance = m_instances.GetAvailableObject();
            instance.Play(effect, amplitude, delay, playSpeed);
        }
    }
}

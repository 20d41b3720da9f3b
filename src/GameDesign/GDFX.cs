using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Base for the effects under an object (particles, sounds, animations, lights...). Effects
    /// are found by the name of their game object: the object and the actions play and stop them
    /// through its hash. An effect set to stop by itself is stopped once its duration is over.
    /// </summary>
    public abstract class GDFX : MonoBehaviour
    {
        [Tooltip("Play the FX as soon as it is created")]
        [SerializeField]
        private bool m_playOnAwake;

        [Tooltip("Stop the FX by itself once it has played for the duration below")]
        [SerializeField]
        private bool m_autoStop;

        [Tooltip("How long the FX plays before it stops by itself, in seconds")]
        [SerializeField]
        private float m_autoStopDuration = 1.0f;

        /// <summary>
        /// The object the FX belongs to, once it has linked with it; null for an FX on its own.
        /// </summary>
        protected GDObject m_ownerObject;

        private int m_nameHash;
        private bool m_hasInitialScale;
        private Vector3 m_initialScale;
        private double m_autoStopTime;
        private bool m_registeredForAutoStop;

        /// <summary>
        /// The hash of the FX's name. It is worked out when first asked, so an FX on an object
        /// that was never active is found too.
        /// </summary>
        public int NameHash
        {
            get
            {
                if (m_nameHash == 0)
                {
                    m_nameHash = HashUtils.HashString(name);
                }
                return m_nameHash;
            }
        }

        public bool PlayOnAwake
        {
            get { return m_playOnAwake; }
        }

        public bool AutoStop
        {
            get { return m_autoStop; }
        }

        public Transform Transform
        {
            get { return transform; }
        }

        public abstract bool IsPlaying { get; }

        /// <summary>
        /// An FX that stops by itself is no loop; subclasses narrow this down further.
        /// </summary>
        public virtual bool IsALoop
        {
            get { return !m_autoStop; }
        }

        /// <summary>
        /// Whether the FX may be switched off when it is far from every camera.
        /// </summary>
        public virtual bool IsCullable
        {
            get { return true; }
        }

        public virtual void Awake()
        {
            RecordInitialScale();

            if (m_playOnAwake)
            {
                Play();
            }
        }

        public virtual void Start()
        {
        }

        public virtual void OnDestroy()
        {
            UnregisterFromAutoStop();
        }

        public virtual void OnLinkWithObject(GDObject obj)
        {
            m_ownerObject = obj;
        }

        /// <summary>
        /// Subclasses call this first; it starts the countdown of an FX that stops by itself.
        /// </summary>
        public virtual void Play()
        {
            if (m_autoStop)
            {
                m_autoStopTime = GameTime.Time + m_autoStopDuration;
                if (!m_registeredForAutoStop)
                {
                    m_registeredForAutoStop = true;
                    GDModule.SubscribeToPooledUpdates(GDModule.EPooledUpdates.FXAutoStop, UpdateAutoStop);
                }
            }
        }

        public virtual void Stop()
        {
            UnregisterFromAutoStop();
        }

        /// <summary>
        /// Stops the FX at once; subclasses that can drop what is still showing do so.
        /// </summary>
        public virtual void Clear()
        {
            Stop();
        }

        /// <summary>
        /// Puts the FX back as it was created, for an object that is reused.
        /// </summary>
        public virtual void ResetFX()
        {
            UnregisterFromAutoStop();

            if (m_hasInitialScale)
            {
                transform.localScale = m_initialScale;
            }
        }

        /// <summary>
        /// Emitting has no count for most FX: it plays them.
        /// </summary>
        public virtual void Emit(int count)
        {
            Play();
        }

        public virtual void Emit(ParticleSystem.EmitParams parameters, int count)
        {
            Emit(count);
        }

        /// <summary>
        /// Scales the FX from the size it was created with.
        /// </summary>
        public void SetScale(float scale)
        {
            RecordInitialScale();
            transform.localScale = m_initialScale * scale;
        }

        /// <summary>
        /// Only FX driven by an animator take parameters.
        /// </summary>
        public virtual void SetAnimationParameter(GDAnimationParameter parameter)
        {
        }

        /// <summary>
        /// The FX's check run through the pooled updates: here, whether it is time to stop by
        /// itself. Subclasses with a check of their own run it through their own pool.
        /// </summary>
        public virtual void StaggeredUpdate()
        {
            UpdateAutoStop();
        }

        private void RecordInitialScale()
        {
            if (!m_hasInitialScale)
            {
                m_hasInitialScale = true;
                m_initialScale = transform.localScale;
            }
        }

        private void UpdateAutoStop()
        {
            if (m_registeredForAutoStop && GameTime.Time >= m_autoStopTime)
            {
                Stop();
            }
        }

        private void UnregisterFromAutoStop()
        {
            if (m_registeredForAutoStop)
            {
                m_registeredForAutoStop = false;
                GDModule.UnsubscribeFromPooledUpdates(GDModule.EPooledUpdates.FXAutoStop, UpdateAutoStop);
            }
        }
    }
}

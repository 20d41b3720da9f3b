/*
 * Drives a ParticleSystem and, when m_manageVisibility is set, keeps its GameObject active only
 * while particles are alive. Play and Emit activate the object, and one-shot plays, emits and
 * stops of looping systems subscribe StaggeredUpdate to GDModule's pooled updates. StaggeredUpdate
 * deactivates the object and unsubscribes once IsAlive turns false. m_registeredForAutoDisabled
 * stops duplicate subscriptions and lets Clear and OnDestroy unsubscribe. m_isPlaying follows Play
 * and Stop calls, while IsPlaying asks the particle system directly.
 */
namespace GameDesign
{
    using UnityEngine;

    [RequireComponent(typeof(ParticleSystem))]
    public class GDParticlesFX : GDFX
    {
        /// <summary>
        /// Minimum time between accepted Emit calls. A value of zero disables the limit.
        /// </summary>
        [Tooltip("Cooldown used to limit particle emission. 0 = disabled")]
        [SerializeField]
        private float m_emitCooldown;

        [Tooltip("If true will call SetActive on the game object (uncheck and handle visibility manually for optimisations)")]
        [SerializeField]
        private bool m_manageVisibility = true;

        double m_emitTime;
        protected ParticleSystem m_particleSystem;
        bool m_isLooping;
        bool m_isPlaying;
        bool m_registeredForAutoDisabled;

        public override bool IsPlaying
        {
            // IsAlive stays true after Stop until the remaining particles, including those of
            // child systems, have died.
            get { return m_particleSystem.IsAlive(); }
        }

        public override bool IsALoop
        {
            // The FX counts as a loop only when the particle system loops and the base class also
            // reports a loop.
            get { return m_isLooping ? base.IsALoop : false; }
        }

        public ParticleSystem ParticleSystem
        {
            get { return m_particleSystem; }
        }

        public override void Play()
        {
            // The object is activated before anything else, so the particle system is active when
            // Play reaches it.
            ActivateGameObject();
            base.Play();

            if (m_particleSystem != null)
            {
                // A looping system is started only once until Stopped, while a one-shot system
                // restarts on every Play.
                if (!m_isLooping || !m_isPlaying)
                {
                    m_isPlaying = true;
                    m_particleSystem.Play();

                    if (!m_isLooping)
                    {
                        RegisterForAutoDisable();
                    }
                }
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_particleSystem != null && m_isPlaying)
            {
                m_isPlaying = false;
                m_particleSystem.Stop();

                // A looping system never dies while playing, so auto-disable starts only once it
                // is stopped.
                if (m_isLooping)
                {
                    RegisterForAutoDisable();
                }
            }
        }

        public override void Clear()
        {
            if (m_particleSystem != null)
            {
                m_isPlaying = false;
                m_particleSystem.Stop();
                // Passing true also clears child particle systems.
                m_particleSystem.Clear(true);
                UnregisterFromAutoDisable();
            }
        }

        public override void ResetFX()
        {
            Clear();
        }

        public override void Awake()
        {
            m_particleSystem = GetComponent<ParticleSystem>();
            // Read once here, so later changes to the system's looping setting are not seen.
            m_isLooping = m_particleSystem.loop;

            // Hidden only when neither this FX nor the particle system plays on awake.
            if (!PlayOnAwake && !m_particleSystem.playOnAwake)
            {
                if (m_manageVisibility)
                {
                    gameObject.SetActive(false);
                }
            }
            else if (m_particleSystem.playOnAwake)
            {
                // A system that plays by itself on awake is treated as already playing.
                m_isPlaying = true;

                if (!m_isLooping)
                {
                    RegisterForAutoDisable();
                }
            }

            base.Awake();
        }

        public override void OnDestroy()
        {
            UnregisterFromAutoDisable();
            base.OnDestroy();
        }

        public override void Emit(int count)
        {
            if (m_particleSystem != null)
            {
                if (m_emitCooldown == 0.0f)
                {
                    ActivateGameObject();
                    // Emitted particles always die out, so auto-disable is registered whether or
                    // not the system loops.
                    m_particleSystem.Emit(count);
                    RegisterForAutoDisable();
                }
                else
                {
                    double time = Engine.GameTime.Time;
                    // For example, with a cooldown of 0.5 and a last emit at 10.0, a call at 10.3
                    // gives 0.3 and is dropped, while a call at 10.6 emits. Because m_emitTime
                    // starts at 0, the first emit only needs the game time to have reached the
                    // cooldown.
                    float deltaTime = (float)(time - m_emitTime);

                    if (deltaTime >= m_emitCooldown)
                    {
                        ActivateGameObject();
                        // Updated only on an accepted emit, so dropped calls do not extend the
                        // cooldown.
                        m_emitTime = time;
                        m_particleSystem.Emit(count);
                        RegisterForAutoDisable();
                    }
                }
            }
        }

        public override void Emit(ParticleSystem.EmitParams emitParams, int count)
        {
            if (m_particleSystem != null)
            {
                if (m_emitCooldown == 0.0f)
                {
                    ActivateGameObject();
                    m_particleSystem.Emit(emitParams, count);
                    RegisterForAutoDisable();
                }
                else
                {
                    double time = Engine.GameTime.Time;
                    float deltaTime = (float)(time - m_emitTime);

                    if (deltaTime >= m_emitCooldown)
                    {
                        ActivateGameObject();
                        m_emitTime = time;
                        m_particleSystem.Emit(emitParams, count);
                        RegisterForAutoDisable();
                    }
                }
            }
        }

        /// <summary>
        /// Called by the pooled update subscription while registered.
        /// </summary>
        public override void StaggeredUpdate()
        {
            if (m_particleSystem != null && !m_particleSystem.IsAlive())
            {
                DeactivateGameObject();
                UnregisterFromAutoDisable();
            }
        }

        private void ActivateGameObject()
        {
            if (m_manageVisibility)
            {
                gameObject.SetActive(true);
            }
        }

        private void DeactivateGameObject()
        {
            if (m_manageVisibility)
            {
                gameObject.SetActive(false);
            }
        }

        private void RegisterForAutoDisable()
        {
            // Without managed visibility nothing subscribes, and the object is never deactivated
            // automatically.
            if (m_manageVisibility && !m_registeredForAutoDisabled)
            {
                m_registeredForAutoDisabled = true;
                GDModule.SubscribeToPooledUpdates(GDModule.EPooledUpdates.ParticleFXDisabling, StaggeredUpdate);
            }
        }

        private void UnregisterFromAutoDisable()
        {
            if (m_registeredForAutoDisabled)
            {
                m_registeredForAutoDisabled = false;
                GDModule.UnsubscribeFromPooledUpdates(GDModule.EPooledUpdates.ParticleFXDisabling, StaggeredUpdate);
            }
        }
    }
}

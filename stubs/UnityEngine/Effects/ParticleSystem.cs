// Stand-in for the engine's ParticleSystem. Plain: nothing is drawn; the system keeps its settings,
// whether it plays, and the particles it emitted (when each was born and how long it lives), and
// answers IsAlive and the particle count from them and the time.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>Overrides for the particles of one Emit call.</summary>
        public struct EmitParams
        {
            internal bool m_PositionSet;
            internal Vector3 m_Position;
            internal bool m_StartLifetimeSet;
            internal float m_StartLifetime;

            public Vector3 position
            {
                get { return m_Position; }
                set
                {
                    m_Position = value;
                    m_PositionSet = true;
                }
            }

            public bool applyShapeToPosition { get; set; }

            public float startLifetime
            {
                get { return m_StartLifetime; }
                set
                {
                    m_StartLifetime = value;
                    m_StartLifetimeSet = true;
                }
            }
        }

        private struct Particle
        {
            public float m_birth;
            public float m_lifetime;
            public Vector3 m_position;
        }

        private readonly List<Particle> m_particles = new List<Particle>();
        private bool m_playing;
        private bool m_paused;
        private float m_playStart;

        public bool loop { get; set; } = true;

        public bool playOnAwake { get; set; } = true;

        public float duration { get; set; } = 5.0f;

        public float startLifetime { get; set; } = 5.0f;

        public float startDelay { get; set; }

        public float playbackSpeed { get; set; } = 1.0f;

        public int maxParticles { get; set; } = 1000;

        /// <summary>How long the system has played, by the scaled game time.</summary>
        public float time
        {
            get { return m_playing ? (Time.time - m_playStart) * playbackSpeed : 0.0f; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused)
                    return false;
                // A system that does not loop stops emitting once its duration is over.
                return loop || time < startDelay + duration;
            }
        }

        public bool isPaused
        {
            get { return m_paused; }
        }

        public bool isStopped
        {
            get { return !isPlaying && !m_paused && particleCount == 0; }
        }

        public int particleCount
        {
            get
            {
                RemoveDead();
                return m_particles.Count;
            }
        }

        private void RemoveDead()
        {
            float now = Time.time;
            m_particles.RemoveAll(p => (now - p.m_birth) * playbackSpeed >= p.m_lifetime);
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> systems = new List<ParticleSystem>();
            if (withChildren)
                systems.AddRange(GetComponentsInChildren<ParticleSystem>(true));
            else
                systems.Add(this);
            return systems;
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.m_paused)
                {
                    system.m_paused = false;
                    continue;
                }
                if (!system.isPlaying)
                {
                    system.m_playing = true;
                    system.m_playStart = Time.time;
                }
            }
        }

        public void Play()
        {
            Play(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_paused = system.m_playing;
        }

        public void Pause()
        {
            Pause(true);
        }

        /// <summary>Stops emitting; the particles already out live on.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_playing = false;
                system.m_paused = false;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_particles.Clear();
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>True while any of the systems plays or has live particles.</summary>
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || system.m_paused || system.particleCount > 0)
                    return true;
            }
            return false;
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public void Emit(int count)
        {
            EmitParams parameters = new EmitParams();
            Emit(parameters, count);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            RemoveDead();
            for (int i = 0; i < count && m_particles.Count < maxParticles; i++)
            {
                Particle particle = new Particle();
                particle.m_birth = Time.time;
                particle.m_lifetime = emitParams.m_StartLifetimeSet ? emitParams.m_StartLifetime : startLifetime;
                particle.m_position = emitParams.m_PositionSet ? emitParams.m_Position : transform.position;
                m_particles.Add(particle);
            }
        }
    }
}

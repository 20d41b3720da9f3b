// Stand-in for the engine's ParticleSystem. Plain: nothing is drawn; the system keeps its settings,
// whether it plays, and the particles it emitted (when each was born and how long it lives), and
// answers IsAlive from them and the scaled game time. As in the engine, a system plays for 5
// seconds (or on, when it loops) and a particle lives 5 seconds.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private const float c_duration = 5.0f;
        private const float c_startLifetime = 5.0f;

        /// <summary>Overrides for the particles of one Emit call.</summary>
        public struct EmitParams
        {
            public Vector3 position { get; set; }

            public bool applyShapeToPosition { get; set; }
        }

        /// <summary>When each live particle was born.</summary>
        private readonly List<float> m_particles = new List<float>();
        private bool m_playing;
        private float m_playStart;

        public bool loop { get; set; } = true;

        public bool playOnAwake { get; set; } = true;

        /// <summary>True while the system emits: from Play until Stop, or until its duration is over when it does not loop.</summary>
        public bool isPlaying
        {
            get { return m_playing && (loop || Time.time - m_playStart < c_duration); }
        }

        private int LiveParticles()
        {
            float now = Time.time;
            m_particles.RemoveAll(birth => now - birth >= c_startLifetime);
            return m_particles.Count;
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

        private void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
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

        /// <summary>Stops emitting; the particles already out live on.</summary>
        private void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_playing = false;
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

        /// <summary>True while any of the systems plays or has live particles.</summary>
        private bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || system.LiveParticles() > 0)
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
            Emit(new EmitParams(), count);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            LiveParticles();
            for (int i = 0; i < count; i++)
                m_particles.Add(Time.time);
        }
    }
}

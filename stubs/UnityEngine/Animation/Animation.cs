// Stand-in for the engine's legacy Animation component and its AnimationState. Plain: it keeps its
// clips by name; a state plays by the scaled game time from when it was started (or its time was
// set), and stops at the end of its clip. Clips carry no curves here, so sampling moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        private float m_time;
        private float m_timeSetAt;
        private bool m_running;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            speed = 1.0f;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float speed { get; set; }

        public float weight { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0.0f; }
        }

        /// <summary>The played time: it runs on with the game time while the state is enabled.</summary>
        public float time
        {
            get { return m_running ? m_time + (Time.time - m_timeSetAt) * speed : m_time; }
            set
            {
                m_time = value;
                m_timeSetAt = Time.time;
            }
        }

        public bool enabled
        {
            get { return m_running; }
            set
            {
                if (m_running == value)
                    return;
                m_time = time;
                m_timeSetAt = Time.time;
                m_running = value;
            }
        }

        /// <summary>True while enabled and not yet past the end of its clip.</summary>
        internal bool IsPlaying
        {
            get { return m_running && time < length; }
        }
    }

    public sealed class Animation : Behaviour
    {
        private readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return m_states.Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_states.Add(new AnimationState(clip, newName));
        }

        public void RemoveClip(string clipName)
        {
            m_states.RemoveAll(s => s.name == clipName);
        }

        /// <summary>Plays the named state from its start, stopping the others; false if there is no such state.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState other in m_states)
            {
                if (other != state)
                    other.enabled = false;
            }
            state.enabled = false;
            state.time = 0.0f;
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_states)
            {
                state.enabled = false;
                state.time = 0.0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.IsPlaying;
        }

        /// <summary>Poses the object as the enabled states have it now.</summary>
        public void Sample()
        {
            foreach (AnimationState state in m_states)
            {
                if (state.enabled && state.clip != null)
                    state.clip.SampleAnimation(gameObject, state.time);
            }
        }
    }
}

/*
 * Wraps a legacy Animation component and plays one clip at a time, always under the name "Anim".
 * In scaled-time mode, Play hands the clip to Animation.Play. In unscaled mode, Play sets
 * m_playing, and each Update call advances the time by the unscaled delta and samples the pose by
 * hand through SetFrame, so Update must be called every frame in that mode. Call
 * SetUseUnscaledTime before Play, because Play chooses the mode and IsPlaying reads the same flag.
 */
namespace Engine.UI
{
    using UnityEngine;
  
    public class UiAnim
    {
        #region member fields
    
        private Animation m_animation;
        private AnimationClip m_clip;
        /// <summary>
        /// Used only in unscaled mode; scaled mode asks the Animation component instead.
        /// </summary>
        private bool m_playing = false;
        /// <summary>
        /// Time into the clip in seconds, not a frame index.
        /// </summary>
        private float m_frame = 0f;
        private bool m_useUnscaledTime = false;

        #endregion
	
        #region dynamic properties
    
        public UiAnim(Animation animation)
        {
            m_animation = animation;
        }

        #endregion
	
        #region public functions
    
        public void Update(UiTimeDelta timeDelta)
        {
            if (m_animation != null && m_playing)
            {
                // Example: a 1.0 s clip with 0.4 s deltas gives 0.4, then 0.8, then 1.2. The last
                // value is clamped to 1.0, playback stops, and the final pose is sampled at the
                // clip's end.
                m_frame += timeDelta.m_unscaledDeltaTime;
                if (m_frame >= m_clip.length)
                {
                    m_frame = m_clip.length;
                    m_playing = false;
                }
                SetFrame(m_frame);
            }
        }
	
        public void Play(AnimationClip clip)
        {
            if (m_animation != null)
            {
                m_clip = clip;
                // The legacy Animation component only accepts clips marked legacy.
                m_clip.legacy = true;
                m_animation.AddClip(m_clip, "Anim");
                m_frame = 0f;
                // Samples the first pose straight away, so it shows before any Update or Animation
                // tick.
                SetFrame(m_frame);
                if (m_useUnscaledTime)
                {
                    m_playing = true;
                }
                else
                {
                    m_animation.Play("Anim");
                }
            }
        }
	
        public void Stop()
        {
            if (m_animation != null &&
                m_clip != null)
            {
                m_animation.Stop();
                // The clip is removed after stopping, and clearing m_clip makes a second Stop do
                // nothing.
                m_animation.RemoveClip("Anim");
                m_clip = null;
                m_playing = false;
            }
        }

        public bool IsPlaying()
        {
            if (m_animation != null)
            {
                if (m_useUnscaledTime)
                {
                    return m_playing;
                }
                else
                {
                    return m_animation.IsPlaying("Anim");
                }
            }
            return false;
        }

        public void SetUseUnscaledTime(bool active)
        {
            m_useUnscaledTime = active;
        }

        #endregion
	
        #region private functions

        private void SetFrame(float time)
        {
            //Need to set the anim to be enabled/disabled for the SampleAnimation to work
            m_animation["Anim"].time = time;
            // Sampling needs the state enabled at full weight. It is disabled again afterwards so
            // the Animation component does not advance it by itself.
            m_animation["Anim"].enabled = true;
            m_animation["Anim"].weight = 1.0f;
            m_animation.Sample();
            m_animation["Anim"].enabled = false;
        }
	
        #endregion
    }
}

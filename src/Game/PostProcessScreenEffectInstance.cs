/*
 * Plays one effect asset over time and folds its sampled values into a shared
 * PostProcessScreenEffectValues each frame. Play loads the timers from the asset. Update first
 * waits out the delay, then samples the curves at the current progress, blending them in over the
 * fade-in, and counts the duration down scaled by play speed. Once a non-looping run has elapsed,
 * Update calls Stop, which clears the effect and IsActive so the owner can release the instance.
 */
using Engine;
using UnityEngine;

namespace Game
{
    public class PostProcessScreenEffectInstance
    {
        public bool IsActive { get { return m_isActive; } }
        public PostProcessScreenEffect Effect { get { return m_effect; } }

        public PostProcessScreenEffectInstance()
        {
        }

        /// <summary>
        /// Calling this on an instance that is already running resets every timer, which is how the
        /// Restart rule restarts an effect.
        /// </summary>
        public void Play(PostProcessScreenEffect effect, float delay, float playSpeed )
        {
            m_effect = effect;
            m_delayCountdownTimer = delay;
            m_playSpeed = playSpeed;
            m_durationCountdownTimer = effect.Duration;
            m_fadeInCountdownTimer = effect.FadeInDuration;
            m_isActive = true;
        }

        public void Stop()
        {
            m_effect = null;
            m_isActive = false;
        }

        public void Update( ref PostProcessScreenEffectValues values )
        {
            // Stopping happens on the Update after the timer reaches zero, and that Update writes
            // nothing into values.
            if( m_durationCountdownTimer <= 0f && !m_effect.Loop )
            {
                Stop();
            }
            else
            {
                if( m_durationCountdownTimer <= 0f )
                {
                    // Looping carries the overshoot into the next cycle: remaining -0.03 with
                    // Duration 2 becomes 1.97, so the timing stays continuous.
                    m_durationCountdownTimer += m_effect.Duration;
                }

                if( m_delayCountdownTimer > 0f )
                {
                    // The delay counts down in unscaled game time; play speed only applies once
                    // the effect has started.
                    m_delayCountdownTimer -= GameTime.DeltaTime;

                    if( m_delayCountdownTimer <= 0f )
                    {
                        // The negative overshoot shortens the first run so no time is lost: a
                        // delay ending at -0.02 with Duration 2 leaves 1.98 remaining.
                        m_durationCountdownTimer += m_delayCountdownTimer;
                    }
                }
                else
                {
                    // Progress runs from 0 to 1 as the timer drains; Duration 2 with 1.5 remaining
                    // gives 0.25. The timers drop only after sampling, so the first active frame
                    // samples at or near the start of the curves.
                    float progress = 1f - m_durationCountdownTimer / m_effect.Duration;

                    if( m_fadeInCountdownTimer > 0f )
                    {
                        // With FadeInDuration 0.5 and 0.25 left, fade is 0.5 before the curve
                        // reshapes it.
                        float fade = 1f - m_fadeInCountdownTimer / m_effect.FadeInDuration;
                        fade = m_effect.FadeInCurve.Evaluate( fade );

                        // This adds this instance's faded contribution to the running value, so the
                        // existing white-out is counted once during the fade.
                        values.WhiteOutValue += Mathf.Lerp( 
                            0f, 
                            m_effect.WhiteOutAmplitudeCurve.Evaluate( progress ), 
                            fade );

                        // Vignette fields are replaced rather than summed: each instance
                        // overwrites VignetteEnabled, and during its fade it blends from whatever
                        // the defaults or earlier instances left toward its own sample.
                        values.VignetteEnabled = m_effect.VignetteEnabled;
                        if( values.VignetteEnabled )
                        {
                            values.VignetteColour = Color.Lerp( values.VignetteColour, m_effect.VignetteColor.Evaluate( progress ), fade );
                            values.VignetteRadius = Mathf.Lerp( values.VignetteRadius, m_effect.VignetteRadius.Evaluate( progress ), fade );
                            values.VignetteSpread = Mathf.Lerp( values.VignetteSpread, m_effect.VignetteSpread.Evaluate( progress ), fade );
                            values.VignetteFalloff = Mathf.Lerp( values.VignetteFalloff, m_effect.VignetteFalloff.Evaluate( progress ), fade );
                        }
                    }
                    else
                    {
                        // White-out from all instances sums, while the vignette is overwritten, so
                        // among instances past their fade the last one updated decides the
                        // vignette.
                        values.WhiteOutValue += m_effect.WhiteOutAmplitudeCurve.Evaluate( progress );

                        values.VignetteEnabled = m_effect.VignetteEnabled;
                        if( values.VignetteEnabled )
                        {
                            values.VignetteColour = m_effect.VignetteColor.Evaluate( progress );
                            values.VignetteRadius = m_effect.VignetteRadius.Evaluate( progress );
                            values.VignetteSpread = m_effect.VignetteSpread.Evaluate( progress );
                            values.VignetteFalloff = m_effect.VignetteFalloff.Evaluate( progress );
                        }
                    }

                    m_durationCountdownTimer -= GameTime.DeltaTime * m_playSpeed;
                    m_fadeInCountdownTimer -= GameTime.DeltaTime * m_playSpeed;
                }
            }
        }

        private PostProcessScreenEffect m_effect;
        private bool m_isActive = false;
        private float m_durationCountdownTimer = 0f;
        private float m_delayCountdownTimer = 0f;
        private float m_fadeInCountdownTimer = 0f;
        private float m_playSpeed = 1f;
    }
}

using UnityEngine;

namespace Game
{
/// <summary>
/// One playing copy of an effect, pooled and reused by PadRumbleEffectPlayer.
/// </summary>
public class PadRumbleEffectInstance
{
    PadRumbleEffect m_effect;
    bool m_isActive;
    float m_amplitude;
    float m_durationCountdownTimer;
    float m_delayCountdownTimer;
    float m_playSpeed;

    public bool IsActive
    {
        get { return m_isActive; }
    }

    public PadRumbleEffect Effect
    {
        get { return m_effect; }
    }

    /// <summary>
    /// A pooled instance is fully re-armed here, so reuse never keeps timers from a previous play.
    /// </summary>
    public void Play(PadRumbleEffect effect, PadRumbleEffectParams effectParams)
    {
        m_effect = effect;
        m_amplitude = effectParams.Amplitude;
        m_delayCountdownTimer = effectParams.Delay;
        m_playSpeed = effectParams.PlaySpeed;
        m_durationCountdownTimer = effect.Duration;
        m_isActive = true;
    }

    public void SetAmplitude(float amplitude)
    {
        m_amplitude = amplitude;
    }

    public void ResetDuration()
    {
        m_durationCountdownTimer = m_effect.Duration;
    }


    public void Stop()
    {
        m_effect = null;
        m_isActive = false;
    }

    public void Update(ref float leftMotor, ref float rightMotor)
    {
        // If a non-looping effect has elapsed, or a stop has been triggered then stop the effect.
        if (m_durationCountdownTimer <= 0 && !m_effect.Loop)
        {
            Stop();
            return;
        }

        // If the effect is set to loop then restart its duration.
        if (m_durationCountdownTimer <= 0)
        {
            // Adding instead of assigning keeps any overshoot: with Duration 1 and timer -0.02,
            // the timer becomes 0.98.
            m_durationCountdownTimer += m_effect.Duration;
        }

        // If the delay timer has elapsed, pass the duration remainder to the (looping) effect's duration timer.
        if (m_delayCountdownTimer > 0)
        {
            m_delayCountdownTimer -= Time.deltaTime;
            if (m_delayCountdownTimer <= 0)
            {
                // The leftover delay is negative, so the overshoot comes off the duration: with
                // delay -0.01, the duration drops by 0.01.
                m_durationCountdownTimer += m_delayCountdownTimer;
            }
            // No motor output on the frame the delay runs out; playback starts on the next frame.
            return;
        }

        // Calculate effect progress from remaining time.
        float effectProgress = 1 - m_durationCountdownTimer / m_effect.Duration;
        
        // Motor Amplitudes are evaluated against the loaded animation curve and summed for the current effect.
        leftMotor += m_amplitude * m_effect.LeftMotorAmplitude * m_effect.LeftMotorCurve.Evaluate(effectProgress);
        // Adds onto the running total so that several instances sum together.
        rightMotor += m_amplitude * m_effect.RightMotorAmplitude * m_effect.RightMotorCurve.Evaluate(effectProgress);

        // Limit
        leftMotor = Mathf.Clamp01(leftMotor);
        // Clamping after each add limits the total to 1, but later instances can still only raise
        // it.
        rightMotor = Mathf.Clamp01(rightMotor);

        // Track elapsed time.
        m_durationCountdownTimer -= Time.deltaTime * m_playSpeed;
    }
}

}

using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;


namespace Game
{

/// <summary>
/// Mixes the active rumble instances for one pad and sends the result to that pad's input provider.
/// </summary>
public class PadRumbleEffectPlayer : IInputEffectPlayer
{

    // Tracking pool of effect objects.
    private ClassPool<PadRumbleEffectInstance> m_instances;

    // Persistent array to avoid more GC than necessary.
    private List<PadRumbleEffectInstance> m_toRemove;

    // Stores the summed motor values for both epads that this object tracks.
    private float m_leftMotorValue;
    private float m_rightMotorValue;

    // Volume scalar applied to the motor values i.e., per player on the splitscreen.
    private float m_volume;

    private bool m_isActive;

    public PadRumbleEffectPlayer()
    {
        m_instances = new ClassPool<PadRumbleEffectInstance>(10);
        m_toRemove = new List<PadRumbleEffectInstance>(10);
        m_volume = 1;
        m_isActive = false;
    }

    /// <summary>
    /// Update effect instances and accumulate resulting pad motor parameters.
    /// </summary>
    public void Update()
    {
        // The totals are rebuilt from zero each frame, so instances that stopped no longer
        // contribute.
        m_toRemove.Clear();
        m_leftMotorValue = 0;
        m_rightMotorValue = 0;

        foreach (PadRumbleEffectInstance instance in m_instances.Used)
        {
            if (!instance.IsActive)
                continue;

            instance.Update(ref m_leftMotorValue, ref m_rightMotorValue);

            if (!instance.IsActive)
            {
                // Released after the loop, because releasing inside it would change the Used
                // collection while it is being walked.
                m_toRemove.Add(instance);
            }
        }

        int length = m_toRemove.Count;

        for (int i = 0; i < length; ++i)
        {
            m_instances.ReleaseObject(m_toRemove[i]);
        }
    }


    double m_lastApplyTime;

    /// <summary>
    /// Apply accumulated pap motor force feedback parameters to the pad.
    /// </summary>
    public void Apply( InputProvider inputProvider )
    {
        double device_time = Engine.GameTime.LocalTime;
        // Limits SetRumble calls to about 30 per second. Abs also lets a backwards jump in time
        // send again.
        if ( System.Math.Abs(device_time - m_lastApplyTime) > 1.0/30.0 )
        {             
            inputProvider.SetRumble(m_leftMotorValue * m_volume, m_rightMotorValue * m_volume);
            m_lastApplyTime = device_time;
        }
    }

    /// <summary>
    /// Remove pad motor forces.
    /// </summary>
    public void Reset(InputProvider inputProvider)
    {
        // Writes to the pad directly and does not touch the accumulated values, so the next Apply
        // can start the rumble again.
        inputProvider.SetRumble(0, 0);
    }

    /// <summary>
    /// If the given effect can be represented as motor forces then play it.
    /// </summary>
    public void Play(object effect, object effectParams)
    {
        PadRumbleEffect padEffect = effect as PadRumbleEffect;
        if (padEffect != null)
        {
            // A missing or wrong-type params object arrives here as null and only fails later,
            // when PlayInternal or Play reads it.
            PadRumbleEffectParams feedbackParams = effectParams as PadRumbleEffectParams;
            PlayInternal(padEffect, feedbackParams);
        }
    }

    /// <summary>
    /// If the given effect can be represented as motor forces then stop it.
    /// </summary>
    public void Stop(object effect)
    {
        PadRumbleEffect padEffect = effect as PadRumbleEffect;
        if (padEffect != null)
        {
            StopInternal(padEffect);
        }
    }

    /// <summary>
    /// Stop all effects, and clear pad motor parameters.
    /// </summary>
    public void StopAll()
    {
        foreach (PadRumbleEffectInstance instance in m_instances.Used)
        {
            // Instances are stopped first, so any outside reference to one sees it as inactive
            // after the pool is released.
            instance.Stop();
        }

        m_instances.ReleaseAllObjects();
        m_leftMotorValue = 0;
        m_rightMotorValue = 0;
    }

    /// <summary>
    /// Set the volume scalar applied to the motor values.
    /// </summary>
    public void SetVolume(float volume)
    {
        m_volume = volume;
    }


    public bool IsActive()
    {
        return m_isActive;
    }

    public void SetActive(bool active)
    {
        m_isActive = active;
    }

    /// <summary>
    /// Creates a new PadRumbleEffectInstance and initialises it as an active effect.
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="effectParams"></param>
    public void PlayNewEffect(PadRumbleEffect effect, PadRumbleEffectParams effectParams)
    {
        // The pool grows when it runs out, so the starting size of 10 is not a hard limit.
        if (m_instances.AvailableCount == 0)
        {
            m_instances.Add(new PadRumbleEffectInstance());
        }
        PadRumbleEffectInstance instance = m_instances.GetAvailableObject();
        instance.Play(effect, effectParams);
    }

    /// <summary>
    /// Checks the given effect parameters superposition behaviour, and if the given
    /// effect can be represented by a physical effect, it is played.
    /// </summary>
    /// <param name="effect">The Rumble Effect</param>
    /// <param name="effectParams"></param>
    private void PlayInternal(PadRumbleEffect effect, PadRumbleEffectParams effectParams)
    {
        // Depending on the superposition behaviour defined for the effect, perform the play action.
        switch (effect.Superposition)
        {
            case PadRumbleEffect.ESuperposition.Add:
                PlayNewEffect(effect, effectParams);
                break;

            case PadRumbleEffect.ESuperposition.Restart:
                {
                    foreach (PadRumbleEffectInstance instance in m_instances.Used)
                    {
                        // Only the first active match is restarted; under Restart there is at most
                        // one.
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            instance.Play(effect, effectParams);
                            return;
                        }
                    }
                    PlayNewEffect(effect, effectParams);
                }
                break;

            case PadRumbleEffect.ESuperposition.Ignore:
                {
                    foreach (PadRumbleEffectInstance instance in m_instances.Used)
                    {
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            return;
                        }
                    }
                    PlayNewEffect(effect, effectParams);
                }
                break;

            case PadRumbleEffect.ESuperposition.UpdateAmplitude:
                {
                    foreach (PadRumbleEffectInstance instance in m_instances.Used)
                    {
                        if (instance.Effect == effect && instance.IsActive)
                        {
                            // Only the amplitude and the duration timer change here; delay and
                            // play speed keep their values.
                            instance.SetAmplitude(effectParams.Amplitude);
                            instance.ResetDuration();
                            return;
                        }
                    }
                    PlayNewEffect(effect, effectParams);
                }
                break;
        }
    }

    /// <summary>
    /// Stops all effects corresponding to the given pad motor effect.
    /// </summary>
    /// <param name="effect">The pad motor effect to stop</param>
    private void StopInternal(PadRumbleEffect effect)
    {
        m_toRemove.Clear();
        // Clears the whole mixed output, including other effects, until the next Update adds them
        // back.
        m_leftMotorValue = 0;
        m_rightMotorValue = 0;

        foreach (PadRumbleEffectInstance instance in m_instances.Used)
        {
            if (instance.Effect == effect)
            {
                instance.Stop();
                m_toRemove.Add(instance);
            }
        }

        int length = m_toRemove.Count;

        for (int i = 0; i < length; ++i)
        {
            m_instances.ReleaseObject(m_toRemove[i]);
        }
    }

}

}

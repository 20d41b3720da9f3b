using System;
using Engine;
using UnityEngine;

namespace Game
{
/// <summary>
/// Per-play values. Amplitude scales the effect, Delay is in seconds before it starts, and
/// PlaySpeed multiplies how fast its duration drains.
/// </summary>
[Serializable]
public class PadRumbleEffectParams
{
    public float Amplitude;
    public float Delay;
    public float PlaySpeed;
};

/// <summary>
/// A designer-authored rumble shape with a left and right motor curve, each sampled over progress
/// from 0 to 1 across Duration.
/// </summary>
[GameAsset(13)]
public class PadRumbleEffect : ScriptableObject
{

    //=====================================================
    // How do multiple simultaneous effects work?  Pad
    // Motors can only have one motor rumble state per pad,
    // while for example the Steam libraries assign each
    // instance a SteamHandle to index multiple active motor
    // control parameters.
    //
    // Additive - Simultaneous effects are treated as a sum,
    // subject to motor clamping.
    // Restart - Re-triggering an effect restarts it, and
    // subsequent ones are ignored.
    // Ignore - Any instances already playing reject new inputs.
    // UpdateAmplitude - New call with existing identical effect
    // updates amplitude parameter only, and resets duration.
    //=====================================================
    public enum ESuperposition
    {
        Add = 0,
        Restart,
        Ignore,
        UpdateAmplitude
    }

    [TooltipAttribute("Whether the effect loops")]
    [SerializeField]
    bool m_loop = false;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    float m_leftMotorAmplitude = 1.0f;

    /// <summary>
    /// Sampled at progress 0 to 1. The default goes from full at the start to zero at the end.
    /// </summary>
    [SerializeField]
    AnimationCurve m_leftMotorCurve = AnimationCurve.Linear(0, 1, 1, 0);

    [Range(0.0f, 1.0f)]
    [SerializeField]
    float m_rightMotorAmplitude = 1.0f;

    [SerializeField]
    AnimationCurve m_rightMotorCurve = AnimationCurve.Linear(0, 1, 1, 0);

    /// <summary>
    /// Also the divisor for progress, so a zero here makes progress undefined.
    /// </summary>
    [TooltipAttribute("Duration of the shake")]
    [SerializeField]
    float m_duration = 1.0f;

    [SerializeField]
    ESuperposition m_superposition = ESuperposition.Restart;
    
    public float LeftMotorAmplitude
    {
        get { return m_leftMotorAmplitude; }
    }

    public AnimationCurve LeftMotorCurve
    {
        get { return m_leftMotorCurve; }
    }

    public float RightMotorAmplitude
    {
        get { return m_rightMotorAmplitude; }
    }

    public AnimationCurve RightMotorCurve
    {
        get { return m_rightMotorCurve; }
    }

    public float Duration
    {
        get { return m_duration; }
    }

    public bool Loop
    {
        get { return m_loop; }
    }

    public ESuperposition Superposition
    {
        get { return m_superposition; }
    }
}

}

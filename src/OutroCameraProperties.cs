/*
 * Holds arena outro tuning for a blur transition: its duration, an ease-in-out curve over
 * normalized time, and a final focus offset kept within 0..1.
 */
using System;
using Engine;
using Engine.GVDB;
using UnityEngine;

[Serializable]
public class OutroCameraPropertiesArena
{
    public float BlurTransitionDuration = 2.0f;

    public AnimationCurve BlurTransitionCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);   

    [Range(0f, 1f)] public float FinalBlurFocusOffset = 1.0f;
}

[Serializable]
public class OutroCameraProperties
{
    [SerializeField] private OutroCameraPropertiesArena m_arena;

    public OutroCameraPropertiesArena Arena
    {
        get { return m_arena; }
    }
}

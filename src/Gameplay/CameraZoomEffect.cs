/*
 * Combines timed zoom effects into one distance multiplier. Each effect has a duration and a curve
 * over normalized time. PlayEffect records the GameTime at which it started. Update drops expired
 * effects and multiplies the curve values of the rest into ZoomFactor, which is 1 when nothing is
 * playing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Engine;

namespace Gameplay
{
    [Serializable]
    public class CameraZoomEffect
    {
        public float Duration;
        /// <summary>
        /// The default curve is constantly 1, so it leaves the distance unchanged.
        /// </summary>
        public AnimationCurve DistanceFactor = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    }

    public class CameraZoomEffectPlayer
    {
        private struct EffectInstance
        {
            public CameraZoomEffect Effect;
            public float Time;
        }
        
        private float m_zoomFactor;

        private List<EffectInstance> m_effectInstances;

        public float ZoomFactor
        {
            get { return m_zoomFactor; }
        }

        public CameraZoomEffectPlayer()
        {
            m_effectInstances = new List<EffectInstance>(4);
            m_zoomFactor = 1f;
        }

        public void PlayEffect(CameraZoomEffect effect)
        {
            EffectInstance instance;
            instance.Effect = effect;
            instance.Time = (float)GameTime.Time;
            m_effectInstances.Add(instance);
        }

        public void StopAllEffects()
        {
            m_effectInstances.Clear();
            m_zoomFactor = 1f;
        }

        public void Update()
        {
            int count = m_effectInstances.Count;

            m_zoomFactor = 1f;

            // Runs backwards so that RemoveAt does not shift entries that have not been visited
            // yet. Two live effects at 0.8 and 1.5 give a factor of 1.2.
            for (int i = count - 1; i >= 0; --i)
            {
                EffectInstance instance = m_effectInstances[i];

                float time = (float)GameTime.Time - instance.Time;
                // An effect with a duration of 0 or less is removed on its first Update and never
                // contributes.
                if (time >= instance.Effect.Duration)
                {
                    m_effectInstances.RemoveAt(i);
                    continue;
                }

                m_effectInstances[i] = instance;

                float instanceFactor = time / instance.Effect.Duration;
                m_zoomFactor *= instance.Effect.DistanceFactor.Evaluate(instanceFactor);
            }
        }
    }
}

using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A designer range of floats; each read of the value draws a new one between Min and Max.
    /// </summary>
    [Serializable]
    public class GDRandomFloat
    {
        [SerializeField]
        private float m_min;

        [SerializeField]
        private float m_max;

        public GDRandomFloat(float min, float max)
        {
            m_min = min;
            m_max = max;
        }

        public float Min
        {
            get { return m_min; }
        }

        public float Max
        {
            get { return m_max; }
        }

        public float GetValue()
        {
            return UnityEngine.Random.Range(m_min, m_max);
        }
    }
}

using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A designer range of whole numbers; each read of the value draws a new one from Min to Max,
    /// both included.
    /// </summary>
    [Serializable]
    public class GDRandomInt
    {
        [SerializeField]
        private int m_min;

        [SerializeField]
        private int m_max;

        public GDRandomInt(int min, int max)
        {
            m_min = min;
            m_max = max;
        }

        public int GetValue()
        {
            return UnityEngine.Random.Range(m_min, m_max + 1);
        }
    }
}

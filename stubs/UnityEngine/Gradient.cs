// Stand-in for the engine's Gradient: colour keys and alpha keys over 0..1, blended when evaluated.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_colorKeys;
        private GradientAlphaKey[] m_alphaKeys;

        /// <summary>A new gradient is opaque white from 0 to 1, as in the engine.</summary>
        public Gradient()
        {
            m_colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        /// <summary>
        /// Keys are always blended here, while in the engine's Fixed mode each key's colour is held
        /// up to its time.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color color = Color.white;
            float alpha = 1f;
            int count = m_colorKeys.Length;
            if (count > 0)
            {
                color = m_colorKeys[count - 1].color;
                for (int i = 0; i < count; i++)
                {
                    if (time <= m_colorKeys[i].time)
                    {
                        if (i == 0)
                            color = m_colorKeys[i].color;
                        else
                            color = Color.Lerp(m_colorKeys[i - 1].color, m_colorKeys[i].color, Mathf.InverseLerp(m_colorKeys[i - 1].time, m_colorKeys[i].time, time));
                        break;
                    }
                }
            }
            count = m_alphaKeys.Length;
            if (count > 0)
            {
                alpha = m_alphaKeys[count - 1].alpha;
                for (int i = 0; i < count; i++)
                {
                    if (time <= m_alphaKeys[i].time)
                    {
                        if (i == 0)
                            alpha = m_alphaKeys[i].alpha;
                        else
                            alpha = Mathf.Lerp(m_alphaKeys[i - 1].alpha, m_alphaKeys[i].alpha, Mathf.InverseLerp(m_alphaKeys[i - 1].time, m_alphaKeys[i].time, time));
                        break;
                    }
                }
            }
            color.a = alpha;
            return color;
        }
    }
}

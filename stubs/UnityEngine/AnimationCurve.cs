// Stand-in for the engine's AnimationCurve and Keyframe: keys with in and out tangents, evaluated
// as cubic Hermite segments, held at the first key's value before it and the last key's after it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        /// <summary>
        /// Here time and value are read-only, unlike Unity's Keyframe, where both can be set.
        /// </summary>
        public float time { get { return m_Time; } }
        public float value { get { return m_Value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        private readonly List<Keyframe> m_keys = new List<Keyframe>();
        // Keys added by time and value alone keep tangents that follow their neighbours.
        private readonly List<bool> m_autoTangents = new List<bool>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_keys.ToArray(); }
            set
            {
                m_keys.Clear();
                m_autoTangents.Clear();
                if (value == null)
                    return;
                foreach (Keyframe key in value)
                    Insert(key, false);
            }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>Adds a key with tangents that smooth it into its neighbours; returns its index, or -1 if a key is at that time.</summary>
        public int AddKey(float time, float value)
        {
            int index = Insert(new Keyframe(time, value), true);
            if (index >= 0)
                SmoothAutoTangents();
            return index;
        }

        private int Insert(Keyframe key, bool autoTangents)
        {
            int index = 0;
            while (index < m_keys.Count && m_keys[index].time < key.time)
                index++;
            if (index < m_keys.Count && m_keys[index].time == key.time)
                return -1;
            m_keys.Insert(index, key);
            m_autoTangents.Insert(index, autoTangents);
            return index;
        }

        private void SmoothAutoTangents()
        {
            for (int i = 0; i < m_keys.Count; i++)
            {
                if (!m_autoTangents[i])
                    continue;
                Keyframe key = m_keys[i];
                float tangent = 0f;
                if (m_keys.Count > 1)
                {
                    Keyframe previous = m_keys[Math.Max(i - 1, 0)];
                    Keyframe next = m_keys[Math.Min(i + 1, m_keys.Count - 1)];
                    tangent = (next.value - previous.value) / (next.time - previous.time);
                }
                key.inTangent = tangent;
                key.outTangent = tangent;
                m_keys[i] = key;
            }
        }

        public float Evaluate(float time)
        {
            int count = m_keys.Count;
            if (count == 0)
                return 0f;
            if (count == 1)
                return m_keys[0].value;
            float start = m_keys[0].time;
            float end = m_keys[count - 1].time;
            if (time <= start)
                return m_keys[0].value;
            if (time >= end)
                return m_keys[count - 1].value;
            int segment = 0;
            while (segment < count - 2 && time >= m_keys[segment + 1].time)
                segment++;
            return EvaluateSegment(m_keys[segment], m_keys[segment + 1], time);
        }

        private static float EvaluateSegment(Keyframe from, Keyframe to, float time)
        {
            float dt = to.time - from.time;
            float t = (time - from.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * from.value + h10 * dt * from.outTangent + h01 * to.value + h11 * dt * to.inTangent;
        }
    }
}

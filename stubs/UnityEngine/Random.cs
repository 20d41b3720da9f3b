// Stand-in for the engine's Random: a seedable xorshift128 generator with the engine's helpers
// (Range with an inclusive float and an exclusive int maximum, value, points in and on the unit
// sphere, uniform rotations).
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        private static State s_state = Seeded(Environment.TickCount);

        private static State Seeded(int seed)
        {
            State state;
            state.s0 = (uint)seed;
            state.s1 = state.s0 * 1812433253u + 1u;
            state.s2 = state.s1 * 1812433253u + 1u;
            state.s3 = state.s2 * 1812433253u + 1u;
            return state;
        }

        private static uint NextUInt()
        {
            uint t = s_state.s0;
            t ^= t << 11;
            t ^= t >> 8;
            s_state.s0 = s_state.s1;
            s_state.s1 = s_state.s2;
            s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t;
            return s_state.s3;
        }

        /// <summary>A number in 0..1, both ends included.</summary>
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int from min up to max, max excluded (min when the range is empty).</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (max < min)
                return min - (int)(NextUInt() % (uint)(min - max));
            return min + (int)(NextUInt() % (uint)(max - min));
        }

        /// <summary>A rotation drawn evenly over all rotations (Shoemake's method).</summary>
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value;
                float u2 = value * 2f * Mathf.PI;
                float u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1);
                float b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}

// Stand-in for the engine's Mathf: float maths helpers, computed for real.
using System;

namespace UnityEngine
{
    public partial struct Mathf
    {
        public const float PI = (float)Math.PI;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 1f / Deg2Rad;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Acos(float f) { return (float)Math.Acos(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Exp(float power) { return (float)Math.Exp(power); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }

        public static float InverseLerp(float a, float b, float value)
        {
            return a != b ? Clamp01((value - a) / (b - a)) : 0f;
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta)
                return target;
            return current + Sign(target - current) * maxDelta;
        }

        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0f, length);
        }

        /// <summary>
        /// Unity's noise can fall slightly below 0 or above 1, but this stub clamps to 0..1. Its
        /// pattern comes from a fixed seed and need not match the values Unity gives for the same
        /// point.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            return Perlin.Noise(x, y);
        }

        /// <summary>Classic 2D gradient noise, in the range 0..1.</summary>
        private static class Perlin
        {
            private static readonly int[] s_permutation = BuildPermutation();

            private static int[] BuildPermutation()
            {
                System.Random random = new System.Random(0);
                int[] p = new int[512];
                int[] basePermutation = new int[256];
                for (int i = 0; i < 256; i++)
                    basePermutation[i] = i;
                for (int i = 255; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    int tmp = basePermutation[i];
                    basePermutation[i] = basePermutation[j];
                    basePermutation[j] = tmp;
                }
                for (int i = 0; i < 512; i++)
                    p[i] = basePermutation[i & 255];
                return p;
            }

            private static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

            private static float Grad(int hash, float x, float y)
            {
                int h = hash & 3;
                float u = h < 2 ? x : -x;
                float v = (h & 1) == 0 ? y : -y;
                return u + v;
            }

            public static float Noise(float x, float y)
            {
                int xi = (int)Math.Floor(x) & 255;
                int yi = (int)Math.Floor(y) & 255;
                float xf = x - (float)Math.Floor(x);
                float yf = y - (float)Math.Floor(y);
                float u = Fade(xf);
                float v = Fade(yf);
                int aa = s_permutation[s_permutation[xi] + yi];
                int ab = s_permutation[s_permutation[xi] + yi + 1];
                int ba = s_permutation[s_permutation[xi + 1] + yi];
                int bb = s_permutation[s_permutation[xi + 1] + yi + 1];
                float x1 = LerpUnclamped(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
                float x2 = LerpUnclamped(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
                return Clamp01((LerpUnclamped(x1, x2, v) + 1f) * 0.5f);
            }
        }
    }
}

// Stand-in for the engine's Random: numbers from the runtime's generator, with the helpers the code
// calls (Range with an inclusive float and an exclusive int maximum, value, uniform rotations).
namespace UnityEngine
{
    public static class Random
    {
        private const int c_valueSteps = 1 << 24;
        private static readonly System.Random s_random = new System.Random();

        /// <summary>A number in 0..1, both ends included.</summary>
        public static float value
        {
            get { return s_random.Next(c_valueSteps + 1) / (float)c_valueSteps; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int from min up to max, max excluded (min when the range is empty; down from min when max is below it).</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (max < min)
                return min - s_random.Next(min - max);
            return s_random.Next(min, max);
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

using System;
using System.Collections.Generic;

namespace Engine
{
    public static class GenericUtils
    {
        /// <summary>
        /// value limited to min..max; min wins when min is above max.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(max) > 0)
            {
                value = max;
            }
            if (value.CompareTo(min) < 0)
            {
                value = min;
            }
            return value;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Fisher-Yates shuffle in place, drawing from UnityEngine.Random.
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        /// <summary>
        /// True when candidate is baseType itself or derives from it.
        /// </summary>
        public static bool IsSameOrSubclass(Type baseType, Type candidate)
        {
            return (candidate == baseType) || candidate.IsSubclassOf(baseType);
        }
    }
}

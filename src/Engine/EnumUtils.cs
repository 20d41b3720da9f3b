using System;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Counts and names of an enum's declared values, worked out once per enum type.
    /// </summary>
    public static class EnumUtils
    {
        private static readonly Dictionary<Type, string[]> s_names = new Dictionary<Type, string[]>();

        /// <summary>
        /// Number of declared names; values that share a number count once each.
        /// </summary>
        public static int Count<T>() where T : struct
        {
            return Names<T>().Length;
        }

        /// <summary>
        /// Names in the order of their values. The array is shared: callers that change it must
        /// clone it first.
        /// </summary>
        public static string[] Names<T>() where T : struct
        {
            string[] names;
            lock (s_names)
            {
                if (!s_names.TryGetValue(typeof(T), out names))
                {
                    names = Enum.GetNames(typeof(T));
                    s_names.Add(typeof(T), names);
                }
            }
            return names;
        }
    }
}

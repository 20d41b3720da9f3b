using System;
using System.Collections.Generic;
using System.Reflection;

namespace Engine
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Every instance field of the type and of each of its base types, public or not, the
        /// type's own first. A field hidden by one of the same name further down is listed for
        /// each class that declares it.
        /// </summary>
        public static List<FieldInfo> GetAllFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null; current = current.BaseType)
            {
                fields.AddRange(current.GetFields(flags));
            }
            return fields;
        }
    }
}

/*
 * Holds an empty ScriptableObject, a range attribute that stores Min and Max, and serializable
 * wrappers deriving from GVDBType. The wrappers hold an int, a string, a Vector3, a bool or an
 * AnimationCurve. The int, string, Vector3 and bool wrappers convert implicitly both ways, so
 * plain values can be assigned to them and read back.
 */
using UnityEngine;
using System;

namespace Engine.GVDB
{
    public class GVDBAsset : ScriptableObject
    {
    }

    public class GVDBRangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// Both bounds start at 0 and are only changed by the constructor or by direct assignment
        /// to these public fields.
        /// </summary>
        public float Min = 0.0f;
        public float Max = 0.0f;

        public GVDBRangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

    [Serializable]
    public class GVDBType_Int : GVDBType
    {
        public GVDBType_Int(int value)
        {
            m_value = value;
        }

        public int Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// Every conversion allocates a new wrapper, so assigning 5 twice gives two distinct
        /// instances.
        /// </summary>
        public static implicit operator GVDBType_Int(int value)
        {
            return new GVDBType_Int(value);
        }

        /// <summary>
        /// A null wrapper converted to int throws NullReferenceException, because it reads
        /// type.Value.
        /// </summary>
        public static implicit operator int(GVDBType_Int type)
        {
            return type.Value;
        }

        /// <summary>
        /// Value is read-only, but this public field can still be written, and it is the field that
        /// gets serialized.
        /// </summary>
        public int m_value;
    }

    [Serializable]
    public class GVDBType_String : GVDBType
    {
        public GVDBType_String(string value)
        {
            m_value = value;
        }

        public string Value
        {
            get { return m_value; }
        }

        public static implicit operator GVDBType_String(string value)
        {
            return new GVDBType_String(value);
        }

        public static implicit operator string(GVDBType_String type)
        {
            return type.Value;
        }

        public string m_value;
    }

    [Serializable]
    public class GVDBType_Vector : GVDBType
    {
        public GVDBType_Vector(Vector3 value)
        {
            m_value = value;
        }

        public Vector3 Value
        {
            get { return m_value; }
        }

        public static implicit operator GVDBType_Vector(Vector3 value)
        {
            return new GVDBType_Vector(value);
        }

        public static implicit operator Vector3(GVDBType_Vector type)
        {
            return type.Value;
        }

        public Vector3 m_value;
    }

    [Serializable]
    public class GVDBType_Checkbox : GVDBType
    {
        public GVDBType_Checkbox(bool value)
        {
            m_value = value;
        }

        public bool Value
        {
            get { return m_value; }
        }

        public static implicit operator GVDBType_Checkbox(bool value)
        {
            return new GVDBType_Checkbox(value);
        }

        public static implicit operator bool(GVDBType_Checkbox type)
        {
            return type.Value;
        }

        public bool m_value;
    }

    [Serializable]
    public class GVDBType_Graph : GVDBType
    {
        public AnimationCurve Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// This type has no constructor or conversion operators, so its curve can only be set
        /// through this public field.
        /// </summary>
        public AnimationCurve m_value;
    }
}

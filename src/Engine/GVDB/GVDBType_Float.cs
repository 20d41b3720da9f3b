using System;
using UnityEngine;

namespace Engine.GVDB {
    [Serializable]
    public class GVDBType_Float : GVDBType {
        /// <summary>
        /// The value
        /// </summary>
        public float m_value;

        /// <summary>
        /// Default constructor
        /// </summary>
        public GVDBType_Float() {
            m_value = 0.0f;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GVDBType_Float(float value) {
            m_value = value;
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public float Value => m_value;

        /* Operators */
        public static implicit operator GVDBType_Float(float value) {
            // Each conversion from float allocates a new entry, so no existing instance is shared.
            return new GVDBType_Float(value);
        }
        public static implicit operator float(GVDBType_Float type) {
            // A null entry throws NullReferenceException here instead of converting to zero.
            return type.Value;
        }
    }
}

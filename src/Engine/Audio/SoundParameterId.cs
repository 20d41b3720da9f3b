/*
 * Wraps a serialized parameter name that converts implicitly to and from string. A null or empty
 * name counts as invalid and prints as "<None>".
 */
using System;
using UnityEngine;

namespace Engine.Audio
{
    [Serializable]
    public class SoundParameterId
    {
        [SerializeField]
        private string m_parameterName = null;
        
        public SoundParameterId()
        {
            m_parameterName = null;
        }
        
        public SoundParameterId(string parameterName)
        {
            m_parameterName = parameterName;
        }
        
        public bool IsValid() { return !string.IsNullOrEmpty(m_parameterName); }
        public override string ToString() { return IsValid() ? m_parameterName : "<None>"; }
        
        // Implicit conversion to base type
        public static implicit operator string (SoundParameterId parameterId)
        {
            // Returns the raw name, which may be null. A null parameterId throws, because its
            // field is read without a check.
            return parameterId.m_parameterName;
        }
        
        // Implicit construction from base type
        public static implicit operator SoundParameterId (string parameterName)
        {
           return new SoundParameterId(parameterName);
        }
    }
}

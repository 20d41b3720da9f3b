using System;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Inspector shows the contents of the container
    /// but allows them to be hidden and the container
    /// to be cleared.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class OptionalProperty<T>
    {
        /// <summary>
        /// A zero- or one-element array stands in for "no value" or "one value", which lets the
        /// inspector show and clear the field.
        /// </summary>
        [SerializeField]
        private T[] m_array;

        public OptionalProperty()
        {
            m_array = new T[0];
        }

        public T Property
        {
            // An empty container reads as default(T), so a missing value and an explicit default
            // look the same to callers.
            get
            {
                if(m_array.Length > 0)
                    return m_array[0];

                return default(T);
            }

            set {
                // The first assignment grows the array to one slot; later assignments overwrite
                // slot 0.
                if (m_array.Length == 0)
                {
                    m_array = new T[1];
                }

                m_array[0] = value;
            }
        }

        public int Length
        {
            get { return m_array.Length; }
        }

        public T[] Array
        {
            // Not recommended to set the array if the container
            // is editable.
            get { return m_array; }
            set { m_array = value; }
        }

        public void Clear()
        {
            // Allocates a new empty array only when there is something to clear.
            if(m_array.Length > 0)
                m_array = new T[0];
        }

        public override string ToString()
        {
            return m_array.ToString();
        }
    }
}

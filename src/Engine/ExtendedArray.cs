using System;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Attribute carrying a colour built from a hex code, for the editor to tint an array field.
    /// </summary>
    public class ExtendedArrayColourAttribute : PropertyAttribute
    {
        public ExtendedArrayColourAttribute(int hexCode)
        {
            Colour = ColorUtils.MakeColorRGB(hexCode);
        }

        public Color Colour;
    }

    /// <summary>
    /// This is an array wrapper that creates an array when constructed
    /// and allows the array to be resized. The array can be resized
    /// but keep in mind - UNITY CAN'T SERIALIZE MULTI DIMENSIONAL ARRAYS!!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ExtendedArray<T>
    {
        [SerializeField]
        protected T[] m_array;

        /// <summary>
        /// A negative count throws from the array allocation.
        /// </summary>
        public ExtendedArray(int count)
        {
            m_array = new T[count];
        }

        public T this[int key]
        {
            get { return m_array[key]; }
            set { m_array[key] = value; }
        }

        public int Length
        {
            get { return m_array.Length; }
        }

        /// <summary>
        /// The setter replaces the backing array outright, so Length follows whatever array is
        /// assigned, including null.
        /// </summary>
        public T[] Array
        {
            get { return m_array; }
            set { m_array = value; }
        }

        public override string ToString()
        {
            // Returns the array's type name, not its contents.
            return m_array.ToString();
        }
        
    }

    /// <summary>
    /// Concrete non-generic subclasses give Unity closed types it can serialize and draw.
    /// </summary>
    [Serializable]
    public class IntArray : ExtendedArray<int>
    {
        public IntArray(int size) : base(size)
        {

        }
    }

    [Serializable]
    public class FloatArray : ExtendedArray<float>
    {
        public FloatArray(int size) : base(size)
        {

        }
    }

    [Serializable]
    public class BoolArray : ExtendedArray<bool>
    {
        public BoolArray(int size) : base(size)
        {

        }
    }

    [Serializable]
    public class StringArray : ExtendedArray<string>
    {
        public StringArray(int size) : base(size)
        {

        }
    }

    [Serializable]
    public class GameObjectArray : ExtendedArray<GameObject>
    {
        public GameObjectArray(int size) : base(size)
        {

        }
    }

    /// <summary>
    /// This is an array wrapper which has its size set when
    /// constructed.
    /// 
    /// Setting the array is NOT recommended if the array is in an editable state.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class FixedArray<T>
    {
        [SerializeField]
        protected T[] m_array;

        public FixedArray(int count)
        {
            m_array = new T[count];
        }

        public T this[int key]
        {
            get { return m_array[key]; }
            set { m_array[key] = value; }
        }

        public int Length
        {
            get { return m_array.Length; }
        }

        public T[] Array
        {
            get { return m_array; }
            set { m_array = value; }
        }

        public override string ToString()
        {
            return m_array.ToString();
        }
    }
}

/*
 * Keeps per-enum-member data in flat arrays that Unity can serialize, one slot per member of
 * EnumType, with the member names stored beside them for display. Each of the three classes builds
 * its arrays in the constructor from the enum's count and names, and fills every slot through an
 * overridable factory method. On a serialization callback, each class refreshes the names and
 * resizes the data array to match them. Slots are matched to enum members by position only, so the
 * refresh keeps the leading entries and creates or drops trailing ones. EnumeratedStrings does
 * this refresh after deserialization; the other two do it before serialization.
 */
using System;
using UnityEngine;

namespace Engine
{
    [Serializable]
    public class EnumeratedProperties<EnumType, PropertyClass> : ISerializationCallbackReceiver
        where EnumType : struct, IConvertible
        where PropertyClass : class
    {
        /// <summary>
        /// One entry per enum member, indexed by the member's position; after a refresh its length
        /// equals m_propertyNames.Length.
        /// </summary>
        [SerializeField]
        private PropertyClass[] m_properties;
        [SerializeField]
        private string[]        m_propertyNames;

        public EnumeratedProperties()
        {
            int enumCount   = EnumUtils.Count<EnumType>();
            m_properties    = new PropertyClass[enumCount];
            for (int i = 0; i < enumCount; i++)
            {
                m_properties[i] = CreateInstance(i);
            }
            // Clone gives this object its own names array, so later writes through PropertyNames
            // do not touch the array that EnumUtils returned.
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();
        }

        public PropertyClass[] Properties
        {
            get { return m_properties; }
        }

        public string[] PropertyNames
        {
            get { return m_propertyNames; }
        }

        /// <summary>
        /// Indexes by the member's position; keys outside 0..Count-1 throw from the array access.
        /// </summary>
        public PropertyClass this[int key]
        {
            get { return m_properties[key]; }
            set { m_properties[key] = value; }
        }

        public int Count
        {
            get { return m_properties.Length; }
        }

        public void OnAfterDeserialize()
        {

        }

        /// <summary>
        /// Runs before Unity writes the object, so the stored data matches the enum as currently
        /// compiled. Names are refreshed first because FixProperties sizes the data array from
        /// them.
        /// </summary>
        public void OnBeforeSerialize()
        {
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();

            FixProperties();
        }

        /// <summary>
        /// Returns null whenever the type cannot be built here: ScriptableObject and MonoBehaviour
        /// subclasses, and classes without a public parameterless constructor. Override this to
        /// supply such slots.
        /// </summary>
        protected virtual PropertyClass CreateInstance(int enumIndex)
        {
            Type t = typeof(PropertyClass);

            // Cannot instantiate scriptable objects.
            if (t.IsSubclassOf(typeof(ScriptableObject)))
                return null;

            // Cannot instantiate monobehaviours.
            if (t.IsSubclassOf(typeof(MonoBehaviour)))
                return null;

            // Value types can be created without a default constructor.
            // Some classes might not have a default constructor.
            // Let these situations assume the responsibility of initialising them.
            // by overriding this method.
            if (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null)
            {
                return (PropertyClass)Activator.CreateInstance(t);
            }

            return null;
        }

        /// <summary>
        /// Resizes by position. If the enum grew from 3 to 5 members, sharedLength is 3, so slots
        /// 0-2 keep their data and slots 3 and 4 come from CreateInstance(3) and CreateInstance(4).
        /// If it shrank from 5 to 3, slots 3 and 4 are dropped. Equal lengths leave the array
        /// untouched, even when members were reordered.
        /// </summary>
        private void FixProperties()
        {
            if (m_properties.Length != m_propertyNames.Length)
            {
                PropertyClass[] fixedProperties = new PropertyClass[m_propertyNames.Length];

                int sharedLength = Math.Min(m_properties.Length, m_propertyNames.Length);

                int i;
                for (i = 0; i < sharedLength; i++)
                {
                    fixedProperties[i] = m_properties[i];
                }
                for (; i < m_propertyNames.Length; i++)
                {
                    fixedProperties[i] = CreateInstance(i);
                }

                m_properties = fixedProperties;
            }
        }
    }

    [Serializable]
    public class EnumeratedStrings<EnumType> :
        ISerializationCallbackReceiver
        where EnumType : struct, IConvertible
    {
        [SerializeField]
        private string[] m_properties;
        [SerializeField]
        private string[] m_propertyNames;

        public EnumeratedStrings()
        {
            int enumCount   = EnumUtils.Count<EnumType>();
            m_properties    = new string[enumCount];
            for (int i = 0; i < enumCount; i++)
            {
                m_properties[i] = CreateValue(i);
            }
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();
        }

        public string[] Properties
        {
            get { return m_properties; }
        }

        public string[] PropertyNames
        {
            get { return m_propertyNames; }
        }

        public string this[int key]
        {
            get { return m_properties[key]; }
            set { m_properties[key] = value; }
        }

        public int Count
        {
            get { return m_properties.Length; }
        }

        public void OnBeforeSerialize()
        {

        }

        /// <summary>
        /// Unlike the other two classes, the refresh runs after Unity reads the object, so a loaded
        /// array is fitted to the current enum before use.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();

            FixProperties();
        }

        /// <summary>
        /// New slots default to null; override this to seed a string per member.
        /// </summary>
        protected virtual string CreateValue(int enumIndex)
        {
            return null;
        }

        private void FixProperties()
        {
            if (m_properties.Length != m_propertyNames.Length)
            {
                string[] fixedProperties = new string[m_propertyNames.Length];

                int sharedLength = Math.Min(m_properties.Length, m_propertyNames.Length);

                int i;
                for (i = 0; i < sharedLength; i++)
                {
                    fixedProperties[i] = m_properties[i];
                }
                for (; i < m_propertyNames.Length; i++)
                {
                    fixedProperties[i] = CreateValue(i);
                }

                m_properties = fixedProperties;
            }
        }
    }

    [Serializable]
    public class EnumeratedValues<EnumType, ValueType> :
        ISerializationCallbackReceiver
        where EnumType : struct, IConvertible
        where ValueType : struct
    {
        [SerializeField]
        protected ValueType[]   m_properties;
        [SerializeField]
        private string[]        m_propertyNames;

        public EnumeratedValues()
        {
            int enumCount   = EnumUtils.Count<EnumType>();
            m_properties    = new ValueType[enumCount];
            for (int i = 0; i < enumCount; i++)
            {
                m_properties[i] = CreateValue(i);
            }
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();
        }

        public string[] PropertyNames
        {
            get { return m_propertyNames; }
        }

        public ValueType this[int key]
        {
            get { return m_properties[key]; }
            set { m_properties[key] = value; }
        }

        public int Count
        {
            get { return m_properties.Length; }
        }

        /// <summary>
        /// New slots get default(ValueType), such as 0 or false, unless a subclass overrides this.
        /// </summary>
        protected virtual ValueType CreateValue(int enumIndex)
        {
            return default (ValueType);
        }

        public void OnAfterDeserialize()
        {

        }

        public void OnBeforeSerialize()
        {
            m_propertyNames = (string[])EnumUtils.Names<EnumType>().Clone();

            FixValues();
        }

        /// <summary>
        /// Uses the same positional resize as EnumeratedProperties, with CreateValue filling any
        /// added slots.
        /// </summary>
        private void FixValues()
        {
            if (m_properties.Length != m_propertyNames.Length)
            {
                ValueType[] fixedProperties = new ValueType[m_propertyNames.Length];

                int sharedLength = Math.Min(m_properties.Length, m_propertyNames.Length);

                int i;
                for (i = 0; i < sharedLength; i++)
                {
                    fixedProperties[i] = m_properties[i];
                }
                for (; i < m_propertyNames.Length; i++)
                {
                    fixedProperties[i] = CreateValue(i);
                }

                m_properties = fixedProperties;
            }
        }
    }
}

/*
 * Stores one description per GDModification value in a game asset that is loaded at startup, and
 * offers static lookups for a description and its default value. GDModificationSetup fetches the
 * asset once in its static constructor and indexes the enumerated array by the enum's integer
 * value. GDModificationValue pairs a modification with a value that comes either from a GDValue
 * evaluated on demand or from a plain float.
 */
using System;
using Engine;
using UnityEngine;

namespace GameDesign
{
[GameAsset(0, 
 FriendlyName = "Modifications", 
 LoadAtStartup = true)]
	public class GDModificationProperties : Engine.GVDB.GVDBAsset
	{
        [SerializeField]
        ModificationTypeEnumeratedModificationDescriptionArray m_modificationDescriptions = new ModificationTypeEnumeratedModificationDescriptionArray();

        public ModificationTypeEnumeratedModificationDescriptionArray ModificationDescriptions { get { return m_modificationDescriptions; } }

        [Serializable]
		public class ModificationTypeEnumeratedModificationDescriptionArray : EnumeratedProperties<GDModification, GDModificationDescription> { }
	}

    [Serializable]
    public class GDModificationDescription
    {
        public enum Behaviour
        {
            ValueModifier,
            BinaryEnabled
        }

        public enum StackingMode
        {
            Additively,
            Multiplicatively,
            Max,
            Min,
            Oldest,
            MostRecent
        }

        public float        m_defaultValue;
        public Behaviour    m_behaviour;
        public StackingMode m_stackingMode;
    }

    public static class GDModificationSetup
	{
        private static GDModificationProperties s_properties;

        static GDModificationSetup()
        {
            // Runs once, on first use of any member, so every lookup shares this single asset
            // instance.
            s_properties = GameAssetSystem.GetAsset<GDModificationProperties>();
        }

        public static GDModificationDescription GetSetup(GDModification modification)
        {
            // Values at or beyond the enum count return null here and 0 in GetDefaultValue, so the
            // array is not indexed past its end.
            if ((int)modification >= EnumUtils.Count<GDModification>())
            {
                return null;
            }

            return s_properties.ModificationDescriptions[(int)modification];
        }

        public static float GetDefaultValue(GDModification modification)
        {
            if ((int)modification >= EnumUtils.Count<GDModification>())
            {
                return 0;
            }

            return s_properties.ModificationDescriptions[(int)modification].m_defaultValue;
        }
    }
    
    [Serializable]
    public class GDModificationValue
    {
        [SerializeField]
        [Tooltip("The modification ton apply")]
        private GDModification m_modification;

        [SerializeField]
        [Tooltip("The value to give the parameter")]
        private GDValue m_gdValueFloat;

        /// <summary>
        /// Used only when m_gdValueFloat is null, and defaults to 1.
        /// </summary>
        [SerializeField]
        [Tooltip("The value of the modification")]
        private float m_value = 1.0f;
        [SerializeField]
        [Tooltip("Ignores boolean type modifications if Value is zero and zeroIsFalse")]
        private bool m_zeroIsFalse;

        public GDModification Modification
        {
            get { return m_modification; }
        }

        public float Value
        {
            get
            {
                // A set GDValue takes priority over m_value. It is evaluated with a new empty
                // context and its success flag is ignored, so the getter returns whatever
                // GetValueFloat gives even when evaluation fails.
                if (m_gdValueFloat != null)
                {
                    bool successOut = false;

                    GDContext context = new GDContext();
                    return m_gdValueFloat.GetValueFloat(ref context, out successOut);
                }

                return m_value; 
            }
        }

        public bool ZeroIsFalse
        {
            get { return m_zeroIsFalse; }
        }
    }
}

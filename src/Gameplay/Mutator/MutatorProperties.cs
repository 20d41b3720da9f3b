/*
 * Defines serializable mutator data: a fixed-size array of entries that each pair a mutator type
 * with a float value, and a per-type table of descriptions that each hold a parse logic setting
 * and an initial value. The table lives in a GVDB asset loaded at startup, which exposes it
 * through a read-only property.
 */
using Engine;
using Engine.GVDB;
using System;
using UnityEngine;

namespace Gameplay.Mutator
{
    [Serializable]
    public class MutatorArray : ExtendedArray<MutatorEntry>
    {
        public MutatorArray(int size) : base(size)
        {
        }
    }

    [Serializable]
    public class MutatorEntry
    {
        public MutatorType m_type;
        /// <summary>
        /// Defaults to zero, so a new entry carries no amount until one is set.
        /// </summary>
        public float m_value = 0;
    }

    [Serializable]
    public class MutatorDescriptionsEnumerated : EnumeratedProperties<MutatorType, MutatorDescription>
    {

    }

    [Serializable]
    public class MutatorDescription
    {
        public ParseLogic m_parseLogic;
        public float m_initialValue = 0;
    }

    [DebugLogOptions((int)DebugFilterType.Mutator, typeof(MutatorProperties), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    [GameAssetAttribute(0, FriendlyName = "Mutators", LoadAtStartup = true)]
    public class MutatorProperties : GVDBAsset
    {
        /// <summary>
        /// Initialised inline so MutatorDescriptions is non-null on a newly constructed asset
        /// before any serialized data is applied.
        /// </summary>
        [SerializeField] private MutatorDescriptionsEnumerated m_mutatorDescriptions = new MutatorDescriptionsEnumerated();

        public MutatorDescriptionsEnumerated MutatorDescriptions { get { return m_mutatorDescriptions; } }
    }
}

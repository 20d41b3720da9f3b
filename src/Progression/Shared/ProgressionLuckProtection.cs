/*
 * Implements luck protection: per-category modifiers that rise or fall each time an outcome is
 * triggered, held between a minimum and a maximum. LuckProtection holds the serialized tuning for
 * one category, and LuckProtectionValue holds the current modifier in a form that can be saved.
 * LuckProtectionInstance pairs the two and applies increase and decrease triggers. The
 * enumerated-property classes key values, instances or settings by ELuckType.
 */
using System;
using Math = System.Math;
using UnityEngine;
using Engine;

namespace Progression.Shared
{
    [Serializable]
    public class LuckProtectionValue
    {
        /// <summary>
        /// Public field, which CurrentValue on LuckProtectionInstance reads and writes directly.
        /// </summary>
        [SerializeField]
        public double m_currentValue;

        public LuckProtectionValue()
        {
            m_currentValue = 0.0;
        }

        public LuckProtectionValue(double baseValue)
        {
            m_currentValue = baseValue;
        }
    }

    public class LuckProtectionInstance
    {
        protected LuckProtection m_properties;
        protected LuckProtectionValue m_value;

        /// <summary>
        /// With no properties the instance holds a value of 0.0, but both triggers read
        /// m_properties, so calling them needs the other constructor.
        /// </summary>
        public LuckProtectionInstance()
        {
            m_properties = null;
            m_value = new LuckProtectionValue(0.0);
        }

        /// <summary>
        /// Starts at the category's BaseModifier, so properties must be non-null.
        /// </summary>
        public LuckProtectionInstance(LuckProtection properties)
        {
            m_properties = properties;
            m_value = new LuckProtectionValue(m_properties.BaseModifier);
        }

        public LuckProtectionValue Value
        {
            get { return m_value; }
            // Replacing Value changes which object CurrentValue reads and writes.
            set { m_value = value; }
        }

        public double CurrentValue
        {
            get { return m_value.m_currentValue; }
            set { m_value.m_currentValue = value; }
        }

        /// <summary>
        /// Does nothing while the category is disabled. Otherwise it either snaps back to
        /// BaseModifier or steps up by Increment, capped at MaxModifier. With the defaults 0.5,
        /// 0.125 and 1.0 the value goes 0.625, 0.75, 0.875, 1.0 and then stays at 1.0.
        /// </summary>
        public void OnIncreaseTrigger()
        {
            if (m_properties.Enabled)
            {
                if (m_properties.IncrementResetOverride)
                {
                    CurrentValue = m_properties.BaseModifier;
                }
                else
                {
                    CurrentValue = Math.Min(CurrentValue + m_properties.Increment, m_properties.MaxModifier);
                }
            }
        }

        /// <summary>
        /// Mirror of OnIncreaseTrigger: it resets to BaseModifier, or steps down by Decrement with
        /// a floor of MinModifier. From the default 0.5, four decreases reach 0.0, where the value
        /// stays.
        /// </summary>
        public void OnDecreaseTrigger()
        {
            if (m_properties.Enabled)
            {
                if (m_properties.DecrementResetOverride)
                {
                    CurrentValue = m_properties.BaseModifier;
                }
                else
                {
                    CurrentValue = Math.Max(CurrentValue - m_properties.Decrement, m_properties.MinModifier);
                }
            }
        }
    }

    /// <summary>
    /// These closed generic subclasses give Unity concrete serializable types keyed by ELuckType.
    /// </summary>
    [Serializable]
    public class LuckTypeEnumeratedProtectionValue : EnumeratedProperties<LuckProtection.ELuckType, LuckProtectionValue>
    { } 

    [Serializable]
    public class LuckTypeEnumeratedProtectionInstance : EnumeratedProperties<LuckProtection.ELuckType, LuckProtectionInstance>
    { }

    [Serializable]
    public class LuckProtection
    {
        public enum ELuckType
        {
            ItemType_Skin,
            ItemType_Emote,
            ItemType_KillMarker,
            ItemType_KillScreenGraphic,
            ItemType_PlayerTitle,
            ItemType_Duplicate,
            Rarity_Common,
            Rarity_Rare,
            Rarity_Epic,
            Rarity_Legendary,
            Novelty,
            GenericUsedBiasing,
            UsedVehicleBiasing,
            GenericSpreadBiasing,
            VehicleSpreadBiasing
        }

        [SerializeField]
        protected bool m_enabled;

        /// <summary>
        /// Default tuning starts at 0.5, moves 0.125 per trigger and stays within 0.0 to 1.0; the
        /// category is disabled until m_enabled is set.
        /// </summary>
        [SerializeField]
        protected double m_baseModifier = 0.5;

        [SerializeField]
        protected double m_maxModifier = 1.0;

        [SerializeField]
        protected double m_minModifier = 0.0;

        [SerializeField]
        protected double m_increment = 0.125;

        [SerializeField]
        protected double m_decrement = 0.125;

        /// <summary>
        /// When set, an increase trigger returns the value to BaseModifier instead of adding
        /// Increment, and m_decrementResetOverride does the same for decreases.
        /// </summary>
        [SerializeField]
        protected bool m_incrementResetOverride;

        [SerializeField]
        protected bool m_decrementResetOverride;

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public double BaseModifier
        {
            get { return m_baseModifier; }
            set { m_baseModifier = value; }
        }

        public double MaxModifier
        {
            get { return m_maxModifier; }
            set { m_maxModifier = value; }
        }

        public double MinModifier
        {
            get { return m_minModifier; }
            set { m_minModifier = value; }
        }

        public double Increment
        {
            get { return m_increment; }
            set { m_increment = value; }
        }

        public double Decrement
        {
            get { return m_decrement; }
            set { m_decrement = value; }
        }

        public bool IncrementResetOverride
        {
            get { return m_incrementResetOverride; }
            set { m_incrementResetOverride = value; }
        }

        public bool DecrementResetOverride
        {
            get { return m_decrementResetOverride; }
            set { m_decrementResetOverride = value; }
        }
    }

    [Serializable]
    public class ProgressionLuckProtectionData
    {
        [Serializable]
        public class LuckProtectionArray : EnumeratedProperties<LuckProtection.ELuckType, LuckProtection>
        { }

        [SerializeField]
        protected LuckProtectionArray m_luckProtections = new LuckProtectionArray();

        public LuckProtectionArray LuckProtections
        {
            get { return m_luckProtections; }
        }
    }
}

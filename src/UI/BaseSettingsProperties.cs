/*
 * Defines the settings categories and the serialized description of one setting. That description
 * holds its display flags, a localisation tag for its name, whether its values are translated, a
 * default entry and the list of values to pick from.
 */
using System;
using System.Runtime.CompilerServices;
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class BaseSettingsProperties : ScriptableObject
    {

        /// <summary>
        /// Names the settings groups; the enum sits inside an otherwise empty ScriptableObject.
        /// </summary>
        public enum ESettingEnum
        {
            Audio,
            Controls,
            ControlsKeymappings,
            Gameplay,
            Video
        }
    }
    [Serializable]
    public class SettingsElement
    {
        public bool OnOffOnly
        {
            get { return m_onOffOnly; }
        }

        public bool UsePips
        {
            get { return m_usePips; }
        }

        public bool useWrapping
        {
            get { return m_useWrapping; }
        }

        /// <summary>
        /// The only member with a setter, so code can change the default entry after load; every
        /// other field comes from serialized data alone.
        /// </summary>
        public int DefaultEntryID
        {
            get { return m_defaultEntryID; }
            set { m_defaultEntryID = value; }
        }

        public string SettingNameLocTag
        {
            get { return m_settingNameLocTag; }
        }

        public bool TranslateValues
        {
            get { return m_translateValues; }
        }

        public SettingsValuesElementArray SettingValues
        {
            get { return m_settingValues; }
        }

        [SerializeField] private bool m_onOffOnly;
        [SerializeField] private bool m_usePips;
        [SerializeField] private bool m_useWrapping;
        [SerializeField] private int m_defaultEntryID;
        [SerializeField] private string m_settingNameLocTag = string.Empty;
        /// <summary>
        /// Values are translated unless an asset clears this.
        /// </summary>
        [SerializeField] private bool m_translateValues = true;

        /// <summary>
        /// Empty array by default rather than null.
        /// </summary>
        [SerializeField] private SettingsValuesElementArray m_settingValues = new SettingsValuesElementArray(0);
    }
}

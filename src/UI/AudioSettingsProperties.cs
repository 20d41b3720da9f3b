/*
 * Startup-loaded asset that maps each EAudioSettings value to a SettingsElement through the nested
 * EnumeratedProperties subclass, exposed read-only through AudioSettingsArray.
 */
using UnityEngine;
using System;
using Engine;

namespace UI
{
    [GameAsset(FriendlyName = "Audio Settings Properties", LoadAtStartup = true)]
    public class AudioSettingsProperties : ScriptableObject
    {
        /// <summary>
        /// Gives the generic base a named [Serializable] type so it can be used for
        /// m_AudioSettings.
        /// </summary>
        [Serializable]
        public class AudioSettings : EnumeratedProperties<EAudioSettings, SettingsElement>
        {

        }

        public AudioSettings AudioSettingsArray
        {
            get { return m_AudioSettings; } 
        }

        public enum EAudioSettings
        {
            SFXVolume,
            MusicVolume,
            CharacterVoicesVolume,
            MicEnabled,
            GroupChatEnabled,
            GroupChatVolume,
        };

        [SerializeField] private AudioSettings m_AudioSettings = new AudioSettings();


    }
}

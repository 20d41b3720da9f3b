/*
 * Stores a player's option settings: colour-blind mode, rumble, kill feed, join-in-progress,
 * volumes, voice toggles, brightness and custom keyboard bindings, most of them marked as
 * cloud-authored data. Volumes and brightness are kept as integer IDs. Their float values are
 * looked up in game settings assets, where the setting enum picks an array element and the ID
 * picks one of that element's listed values. ApplyAudio and ApplyBrightness push the resulting
 * floats into the audio categories, voice chat and the tone-mapping effect. Keyboard bindings use
 * -1 for unset, and SetupCustomkeybindings fills unset bindings from the asset's defaults.
 */
using Engine;
using Engine.DataAccessSystem;
using Engine.Audio;
using UI;
using UnityEngine;
using Engine.Graphics;
using VOIP;
using Gameplay;
namespace Player
{
	[DebugLogOptions(9218727, typeof(DAOPlayerOptions), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public class DAOPlayerOptions : DataAccessObject
	{

		public enum EColourBlindMode
		{
			Disabled,
			ModeA,
			ModeB,
			ModeC
		}

		[DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, EColourBlindMode.Disabled)]
		public EColourBlindMode ColourBlindMode = EColourBlindMode.Disabled;

		[DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
		public bool PadRumbleEnabled = true;

		[DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)] 
		public int joypadConfigurationID = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, false)]
        public bool KillFeedEnabled = false;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, false)]
		public bool AllowJoinInProgress = false;

        //Audio

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 10)]
        public int m_sfxVolumeID = 10;

        /// <summary>
        /// Each volume field, like m_sfxVolumeID above, holds a key into the audio settings asset,
        /// not a level. The default 10 must appear among that setting's value IDs, or the volume
        /// resolves to -1.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 10)]
        public int m_musicVolumeID = 10;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 10)]
        public int m_characterVoiceVolumeID = 10;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 10)]
        public int m_voiceChatVolumeID = 10;

        /// <summary>
        /// The two voice toggles are also marked as front-end info network signals, unlike the
        /// other options here.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored | DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, true)]
		public bool VoiceChatToggle = true;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored | DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, true)]
		public bool MicToggle = true;

		/// <summary>
		/// Holds the last SfxVolume result. Each float getter below recomputes its value on every
		/// read and overwrites its field, so these fields are never read as a cache.
		/// </summary>
		private float m_sfxVolume;

		private float m_musicVolume;

		private float m_voxVolume;

        private float m_voiceChatVolume;

        /// <summary>
        /// The ID properties read and write the attributed fields directly and do no range check,
        /// so an ID missing from the asset only shows up later as a -1 volume.
        /// </summary>
        public int SfxVolumeID
        {
            get
            {
                return m_sfxVolumeID;
            }
            set
            {
                m_sfxVolumeID = value;
            }
        }

        public int MusicVolumeID
        {
            get
            {
                return m_musicVolumeID;
            }
            set
            {
                m_musicVolumeID = value;
            }
        }

        public int CharacterVoiceVolumeID
        {
            get
            {
                return m_characterVoiceVolumeID;
            }
            set
            {
                m_characterVoiceVolumeID = value;
            }
        }

        public int VoiceChatVolumeID
        {
            get
            {
                return m_voiceChatVolumeID;
            }
            set
            {
                m_voiceChatVolumeID = value;
            }
        }

		public float SfxVolume
		{
			get
			{
				// Resolves the stored ID through GetAudioValue on every read; -1 is returned when
				// the setting element or the ID is absent.
				m_sfxVolume = GetAudioValue(AudioSettingsProperties.EAudioSettings.SFXVolume, m_sfxVolumeID);
				return m_sfxVolume;
			}
		}

        public float MusicVolume
        {
            get
            {
                m_musicVolume = GetAudioValue(AudioSettingsProperties.EAudioSettings.MusicVolume, m_musicVolumeID);
                return m_musicVolume;
            }
        }

        public float VoxVolume
        {
            get
            {
                m_voxVolume = GetAudioValue(AudioSettingsProperties.EAudioSettings.CharacterVoicesVolume, m_characterVoiceVolumeID);
                return m_voxVolume;
            }
        }

        public float VoiceChatVolume
        {
            get
            {
                m_voiceChatVolume = GetAudioValue(AudioSettingsProperties.EAudioSettings.GroupChatVolume, m_voiceChatVolumeID);
                return m_voiceChatVolume;
            }
        }

        public void ApplyAudio()
        {
            // Only the persona's lead player drives the shared audio mix; for any other owner type
            // this method does nothing.
            if (DataManager.OwnerType == DataOwnerType.PersonaLeadPlayer)
            {
                CategoryManager categoryManager = AudioSystem.Instance().m_categoryManager;
                VOIPGameModule voipInstance = VOIPGameModule.Instance();

                categoryManager.SetVolume(CategoryType.Core, this.SfxVolume);
                categoryManager.SetVolume(CategoryType.Music, this.MusicVolume);
                categoryManager.SetVolume(CategoryType.Vocalisation, this.VoxVolume);

                // Voice chat volume goes to the VOIP module rather than to an audio category.
                voipInstance.SetVolume(this.VoiceChatVolume);
            }
        }

        private float GetAudioValue(AudioSettingsProperties.EAudioSettings eSetting, int ID)
        {
            AudioSettingsProperties audioSettingsProperties = GameAssetSystem.GetAsset<AudioSettingsProperties>();
            AudioSettingsProperties.AudioSettings audioSettings = audioSettingsProperties.AudioSettingsArray;
            int arrayLength = audioSettings.Count;

            // Returns the element whose position equals the enum value, so the enum order must
            // match the asset array order. An enum value at or beyond the array length gives -1.
            for (int i = 0; i < arrayLength; ++i)
            {
                if (i == (int)eSetting)
                {
                    return GetValue(audioSettings[i], ID);
                }
            }

            return -1;
        }

        //Not currently used anywhere
        private float GetGameplayValue(GameplaySettingsProperties.EGameplaySettings eSetting, int ID)
        {
            // Same lookup as GetAudioValue, where the array position equals the enum value,
            // applied to the gameplay settings asset.
            GameplaySettingsProperties gameplaySettingsProperties = GameAssetSystem.GetAsset<GameplaySettingsProperties>();
            GameplaySettingsProperties.GameplaySettings gameplaySettings = gameplaySettingsProperties.GameplaySettingsArray;
            int arrayLength = gameplaySettings.Count;

            for (int i = 0; i < arrayLength; ++i)
            {
                if (i == (int)eSetting)
                {
                    return GetValue(gameplaySettings[i], ID);
                }
            }

            return -1;
        }

        //Not currently used anywhere
        private float GetControlsValue(ControlsSettingsProperties.EControlsSettings eSetting, int ID)
        {
            // Same lookup as GetAudioValue, applied to the controls settings asset.
            ControlsSettingsProperties controlsSettingsProperties = GameAssetSystem.GetAsset<ControlsSettingsProperties>();
            ControlsSettingsProperties.ControlsSettings controlsSettings = controlsSettingsProperties.ControlsSettingsArray;
            int arrayLength = controlsSettings.Count;

            for (int i = 0; i < arrayLength; ++i)
            {
                if (i == (int)eSetting)
                {
                    return GetValue(controlsSettings[i], ID);
                }
            }

            return -1;
        }

        private float GetValue(SettingsElement currentSetting, int ID)
        {
            // Scans the setting's values for a matching ID and returns that entry's Value. If
            // SettingValues holds IDs 5 and 10, ID 10 returns the second entry's Value, and ID 7
            // returns -1.
            int valuesLength = currentSetting.SettingValues.Length;
            for (int i = 0; i < valuesLength; ++i)
            {
                if (currentSetting.SettingValues[i].ID == ID)
                {
                    return currentSetting.SettingValues[i].Value;
                }
            }
            return -1;
        }

        //////////////
        //Video
        /////////////

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 5)]
        public int BrightnessID = 5;

        /// <summary>
        /// Brightness ID restored by RevertBrightness. It has no DataAccessProperty attribute, and
        /// nothing in this class copies BrightnessID into it.
        /// </summary>
        public int PreviousBrightnessID = 5;

        public void ApplyBrightness()
        {
            float brightness = GetVideoValue(VideoSettingsProperties.EVideoSettings.Brightness, BrightnessID);
            // The multiplier is a static field of the tone-mapping effect, so it is shared by
            // every user of that effect rather than held per player.
            PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier = brightness;
        }

        public void RevertBrightness()
        {
            // Restores both the applied multiplier and BrightnessID from PreviousBrightnessID, so
            // a brightness change that was not kept is undone in both places.
            float brightness = GetVideoValue(VideoSettingsProperties.EVideoSettings.Brightness, PreviousBrightnessID);
            PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier = brightness;
            BrightnessID = PreviousBrightnessID;
        }

        private float GetVideoValue(VideoSettingsProperties.EVideoSettings eSetting, int ID)
        {
            VideoSettingsProperties videoSettingsProperties = GameAssetSystem.GetAsset<VideoSettingsProperties>();
            VideoSettingsProperties.VideoSettings videoSettings = videoSettingsProperties.VideoSettingsArray;
            int arrayLength = videoSettings.Count;

            // Same lookup as GetAudioValue, applied to the video settings asset.
            for (int i = 0; i < arrayLength; ++i)
            {
                if (i == (int)eSetting)
                {
                    return GetValue(videoSettings[i], ID);
                }
            }

            return -1;
        }

        //////////////////////
        //Control Keybindings
        /////////////////////

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardAccelerate = -1;

        /// <summary>
        /// Each binding field holds a key code, and -1 means no custom key has been set.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardBrake = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardLeft = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardRight = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardAbility1 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardAbility2 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardAbility3 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardAbility4 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardEmote1 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardEmote2 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardEmote3 = -1;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public int CustomKeyboardEmote4 = -1;

        /// <summary>
        /// Maps each of the twelve keybinding enum values to its field. Any other value returns -1,
        /// the same result as an unset binding.
        /// </summary>
        public int GetCustomKeyForSetting(ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings keybinging)
        {
            int keyCode = -1;

            switch(keybinging)
            {
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Accelerate:
                {
                    keyCode = CustomKeyboardAccelerate;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Brake:
                {
                    keyCode = CustomKeyboardBrake;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.SteerLeft:
                {
                    keyCode = CustomKeyboardLeft;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.SteerRight:
                {
                    keyCode = CustomKeyboardRight;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability1:
                {
                    keyCode = CustomKeyboardAbility1;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability2:
                {
                    keyCode = CustomKeyboardAbility2;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability3:
                {
                    keyCode = CustomKeyboardAbility3;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability4:
                {
                    keyCode = CustomKeyboardAbility4;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes1:
                {
                    keyCode = CustomKeyboardEmote1;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes2:
                {
                    keyCode = CustomKeyboardEmote2;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes3:
                {
                    keyCode = CustomKeyboardEmote3;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes4:
                {
                    keyCode = CustomKeyboardEmote4;
                    break;
                }
                default:
                    break;
            }

            return keyCode;
        }

        /// <summary>
        /// Counterpart of GetCustomKeyForSetting; an enum value with no field is ignored and
        /// nothing is stored.
        /// </summary>
        public void SetCustomKeyForSetting(ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings keybinging, int key)
        {
            switch (keybinging)
            {
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Accelerate:
                {
                    CustomKeyboardAccelerate = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Brake:
                {
                    CustomKeyboardBrake = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.SteerLeft:
                {
                    CustomKeyboardLeft = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.SteerRight:
                {
                    CustomKeyboardRight = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability1:
                {
                    CustomKeyboardAbility1 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability2:
                {
                    CustomKeyboardAbility2 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability3:
                {
                    CustomKeyboardAbility3 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Ability4:
                {
                    CustomKeyboardAbility4 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes1:
                {
                    CustomKeyboardEmote1 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes2:
                {
                    CustomKeyboardEmote2 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes3:
                {
                    CustomKeyboardEmote3 = key;
                    break;
                }
                case ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings.Emotes4:
                {
                    CustomKeyboardEmote4 = key;
                    break;
                }
                default:
                    break;
            }
        }

        public void SetupCustomkeybindings()
        {
            ControlsKeybindingsSettingsProperties controlsKeybindingsSettingsProperties = GameAssetSystem.GetAsset<ControlsKeybindingsSettingsProperties>();
            // Array position i is treated as enum value i, so the asset's element order must match
            // the keybinding enum.
            int settingsCount = controlsKeybindingsSettingsProperties.ControlsKeybindingsSettingsArray.Count;
            // setup default bindings if none exist
            for (int i = 0; i < settingsCount; ++i)
            {
                int key = GetCustomKeyForSetting((ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings)i);
                // Only unset bindings (-1) are filled, so keys the player has already chosen
                // survive repeated calls.
                if (key == -1)
                {
                    // The first listed value of the setting is its default key code, cast from
                    // float to int; each element needs at least one value.
                    key = (int)controlsKeybindingsSettingsProperties.ControlsKeybindingsSettingsArray[i].SettingValues[0].Value;
                    // For a position past the twelve handled settings, the getter returns -1 and
                    // the setter ignores the key, so such entries are looked up again on every
                    // call.
                    SetCustomKeyForSetting((ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings)i, key);
                }
            }
        }
    }
}

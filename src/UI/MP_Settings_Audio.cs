using Engine;
using Player;

namespace UI
{
    /// <summary>
    /// Menu page of the audio settings, reached from the pause menu: the lead player's volumes and
    /// voice chat switches, applied as they change and saved on leaving.
    /// </summary>
    public class MP_Settings_Audio : PlayerOptionsMenuPage
    {
        /// <summary>
        /// The ID is the hash of the page name, so changing the string changes what GetPageId
        /// returns.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Audio");

        public override int GetPageId()
        {
            return c_pageId;
        }

        protected override SettingsElement[] GetSettings()
        {
            return GameAssetSystem.GetAsset<AudioSettingsProperties>().AudioSettingsArray.Properties;
        }

        protected override int GetValueId(int setting)
        {
            DAOPlayerOptions options = GetOptions();
            // Toggles are stored as bools and given to the menu as on/off value IDs; a setting not
            // listed gives -1.
            switch ((AudioSettingsProperties.EAudioSettings)setting)
            {
                case AudioSettingsProperties.EAudioSettings.SFXVolume: return options.SfxVolumeID;
                case AudioSettingsProperties.EAudioSettings.MusicVolume: return options.MusicVolumeID;
                case AudioSettingsProperties.EAudioSettings.CharacterVoicesVolume: return options.CharacterVoiceVolumeID;
                case AudioSettingsProperties.EAudioSettings.MicEnabled: return GetOnOffValue(options.MicToggle);
                case AudioSettingsProperties.EAudioSettings.GroupChatEnabled: return GetOnOffValue(options.VoiceChatToggle);
                case AudioSettingsProperties.EAudioSettings.GroupChatVolume: return options.VoiceChatVolumeID;
            }
            return -1;
        }

        protected override void SetValue(int setting, int valueId)
        {
            DAOPlayerOptions options = GetOptions();
            // Only the toggle cases read this; any value ID other than ON switches the toggle off.
            bool on = valueId == (int)OnOffSelection.ON;
            switch ((AudioSettingsProperties.EAudioSettings)setting)
            {
                case AudioSettingsProperties.EAudioSettings.SFXVolume: options.SfxVolumeID = valueId; break;
                case AudioSettingsProperties.EAudioSettings.MusicVolume: options.MusicVolumeID = valueId; break;
                case AudioSettingsProperties.EAudioSettings.CharacterVoicesVolume: options.CharacterVoiceVolumeID = valueId; break;
                case AudioSettingsProperties.EAudioSettings.MicEnabled: options.MicToggle = on; break;
                case AudioSettingsProperties.EAudioSettings.GroupChatEnabled: options.VoiceChatToggle = on; break;
                case AudioSettingsProperties.EAudioSettings.GroupChatVolume: options.VoiceChatVolumeID = valueId; break;
            }
            // Runs for every call, even for a setting the switch does not handle.
            options.ApplyAudio();
        }
    }
}

using Engine;
using Player;

namespace UI
{
    /// <summary>
    /// Menu page of the pad controls settings, reached from the pause menu: the lead player's
    /// vibration and pad layout, which the pads read as they play, saved on leaving. The key
    /// bindings setting has no value here.
    /// </summary>
    public class MP_Settings_Controls : PlayerOptionsMenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Controls");

        public override int GetPageId()
        {
            return c_pageId;
        }

        protected override SettingsElement[] GetSettings()
        {
            return GameAssetSystem.GetAsset<ControlsSettingsProperties>().ControlsSettingsArray.Properties;
        }

        protected override int GetValueId(int setting)
        {
            DAOPlayerOptions options = GetOptions();
            switch ((ControlsSettingsProperties.EControlsSettings)setting)
            {
                case ControlsSettingsProperties.EControlsSettings.Vibration: return GetOnOffValue(options.PadRumbleEnabled);
                case ControlsSettingsProperties.EControlsSettings.JoypadConfiguration: return options.joypadConfigurationID;
            }
            return -1;
        }

        protected override void SetValue(int setting, int valueId)
        {
            DAOPlayerOptions options = GetOptions();
            switch ((ControlsSettingsProperties.EControlsSettings)setting)
            {
                case ControlsSettingsProperties.EControlsSettings.Vibration: options.PadRumbleEnabled = valueId == (int)OnOffSelection.ON; break;
                case ControlsSettingsProperties.EControlsSettings.JoypadConfiguration: options.joypadConfigurationID = valueId; break;
            }
        }
    }
}

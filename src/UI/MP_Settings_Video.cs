using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page of the video settings, applied as they change. Leaving it after a change opens the
    /// video settings changed popup, which answers it: accepted changes become the settings a later
    /// cancel returns to and are saved; cancelled ones go back to the settings the page opened with.
    /// Either answer leaves the page.
    /// </summary>
    public class MP_Settings_Video : SettingsMenuPage
    {
        /// <summary>
        /// The ID is the hash of the page name, so changing the string changes what GetPageId
        /// returns.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Video");

        /// <summary>
        /// Set by any SetValue since the page opened or the popup last answered; while set, an
        /// unforced Close opens the popup instead.
        /// </summary>
        private bool m_changed = false;

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // The settings the page opens with become the ones a cancel returns to; no change is
            // pending yet.
            KeepSettings();
            m_changed = false;
        }

        /// <summary>
        /// With force, the page closes even with unanswered changes; they stay applied and are
        /// neither kept nor saved here.
        /// </summary>
        public override void Close(UiPage causativePage, bool force = false)
        {
            // The page stays until the popup answers.
            if (m_changed && !force)
            {
                PopupSystem.Trigger(PopupSystem.Instance().VideoSettingsChangedTrigger, this);
                return;
            }
            base.Close(causativePage, force);
        }

        public void ChangesAccepted()
        {
            // Kept before saving, so a later cancel returns to these accepted settings, not to
            // those the page opened with.
            KeepSettings();
            ConfigContext.Instance().Save();

            // Cleared before Back: while it is set, an unforced Close triggers the popup again
            // instead of closing.
            m_changed = false;
            MenuSystem.Instance().Back();
        }

        public void ChangesCancelled()
        {
            DAOConfig config = ConfigContext.Instance().GetDAO();
            config.RevertVideoSettings();
            // The preset that a revert goes back to is the one before the last change only, so
            // the settings gone back to are applied again.
            config.ApplyNewVideoSettings();

            // Cleared before Back for the same reason as in ChangesAccepted.
            m_changed = false;
            MenuSystem.Instance().Back();
        }

        protected override SettingsElement[] GetSettings()
        {
            return GameAssetSystem.GetAsset<VideoSettingsProperties>().VideoSettingsArray.Properties;
        }

        protected override int GetValueId(int setting)
        {
            DAOConfig config = ConfigContext.Instance().GetDAO();
            switch ((VideoSettingsProperties.EVideoSettings)setting)
            {
                case VideoSettingsProperties.EVideoSettings.Monitor: return config.monitorID;
                case VideoSettingsProperties.EVideoSettings.ScreenResolution: return config.screenResolutionID;
                case VideoSettingsProperties.EVideoSettings.Quality: return config.qualityID;
                case VideoSettingsProperties.EVideoSettings.BloomQuality: return config.BloomQualityID;
                case VideoSettingsProperties.EVideoSettings.CTAA: return GetOnOffValue(config.CTAAToggle);
                case VideoSettingsProperties.EVideoSettings.CTAAAdaptiveEnhance: return GetOnOffValue(config.CTAAAEToggle);
                case VideoSettingsProperties.EVideoSettings.DepthOfField: return config.DepthOfFieldID;
                case VideoSettingsProperties.EVideoSettings.ColorGrading: return config.ColorGradingID;
                case VideoSettingsProperties.EVideoSettings.Vignette: return config.VignetteID;
                case VideoSettingsProperties.EVideoSettings.SSAO: return config.SSAOID;
                case VideoSettingsProperties.EVideoSettings.Lighting: return config.LightingID;
                case VideoSettingsProperties.EVideoSettings.Shadows: return config.ShadowsID;
                case VideoSettingsProperties.EVideoSettings.Brightness: return config.BrightnessID;
                case VideoSettingsProperties.EVideoSettings.FullScreen: return GetOnOffValue(config.FullScreenToggle);
                case VideoSettingsProperties.EVideoSettings.VSync: return GetOnOffValue(config.VSyncToggle);
            }
            // A setting not listed here gives -1.
            return -1;
        }

        protected override void SetValue(int setting, int valueId)
        {
            DAOConfig config = ConfigContext.Instance().GetDAO();
            // Only the toggle cases read this; any value ID other than ON switches the toggle off.
            bool on = valueId == (int)OnOffSelection.ON;
            switch ((VideoSettingsProperties.EVideoSettings)setting)
            {
                case VideoSettingsProperties.EVideoSettings.Monitor: config.monitorID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.ScreenResolution: config.screenResolutionID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.Quality: config.qualityID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.BloomQuality: config.BloomQualityID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.CTAA: config.CTAAToggle = on; break;
                case VideoSettingsProperties.EVideoSettings.CTAAAdaptiveEnhance: config.CTAAAEToggle = on; break;
                case VideoSettingsProperties.EVideoSettings.DepthOfField: config.DepthOfFieldID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.ColorGrading: config.ColorGradingID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.Vignette: config.VignetteID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.SSAO: config.SSAOID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.Lighting: config.LightingID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.Shadows: config.ShadowsID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.Brightness: config.BrightnessID = valueId; break;
                case VideoSettingsProperties.EVideoSettings.FullScreen: config.FullScreenToggle = on; break;
                case VideoSettingsProperties.EVideoSettings.VSync: config.VSyncToggle = on; break;
            }
            // Each change is applied at once, before the popup asks to keep it.
            config.ApplyNewVideoSettings();
            // Set even when the value is unchanged, so picking the same value still leads to the
            // popup on leaving.
            m_changed = true;
        }

        /// <summary>
        /// The current settings become the ones a cancel returns to.
        /// </summary>
        private void KeepSettings()
        {
            // Copies all fifteen settings that SetValue handles; a new video setting needs its
            // Previous field copied here too, so a cancel has a kept value for it.
            DAOConfig config = ConfigContext.Instance().GetDAO();

            config.PreviousMonitorID = config.monitorID;
            config.PreviousScreenResolutionID = config.screenResolutionID;
            config.PreviousFullScreenToggle = config.FullScreenToggle;
            config.PreviousBrightnessID = config.BrightnessID;
            config.PreviousqualityID = config.qualityID;
            config.PreviousBloomQualityID = config.BloomQualityID;
            config.PreviousCTAAToggle = config.CTAAToggle;
            config.PreviousCTAAAEToggle = config.CTAAAEToggle;
            config.PreviousDepthOfFieldID = config.DepthOfFieldID;
            config.PreviousColorGradingID = config.ColorGradingID;
            config.PreviousVignetteID = config.VignetteID;
            config.PreviousSSAOID = config.SSAOID;
            config.PreviousLightingID = config.LightingID;
            config.PreviousShadowsID = config.ShadowsID;
            config.PreviousVSyncToggle = config.VSyncToggle;
        }
    }
}

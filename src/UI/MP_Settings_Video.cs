using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page of the video settings. The video settings changed popup answers it: accepted
    /// changes become the settings a later cancel returns to and are saved; cancelled ones go back
    /// to those settings.
    /// </summary>
    public class MP_Settings_Video : MenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Video");

        public override int GetPageId()
        {
            return c_pageId;
        }

        public void ChangesAccepted()
        {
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

            ConfigContext.Instance().Save();
        }

        public void ChangesCancelled()
        {
            ConfigContext.Instance().GetDAO().RevertVideoSettings();
        }
    }
}

/*
 * Picks startup graphics defaults: the detected quality preset goes to the config on every call,
 * but the fullscreen resolution is forced only on the first launch, tracked by a PlayerPrefs flag.
 */
using UnityEngine;


namespace Engine.Graphics
{
    internal class ScreenSettings
    {
        public ScreenSettings()
        {
        }

        public static void DetermineStartupResolution()
        {
            QualityDefaults.QualityPreset defaultQuality = QualityDefaults.GetDefaultQualityBasedOnGraphicsCard();

            //Set in the defaults the overall quality preset
            DAOConfig.SetQualityDefaults(defaultQuality);

            if ( ! PlayerPrefs.HasKey("MM_FirstRun") )
            {
                PlayerPrefs.SetInt("MM_FirstRun", 1);

                // The flag is set before this check, so a null preset on the first run means the
                // resolution is never forced on a later launch.
                if (defaultQuality != null)
                {
                    Screen.SetResolution(defaultQuality.ScreenWidth, defaultQuality.ScreenHeight, true);
                }
            }
        }
    }
}

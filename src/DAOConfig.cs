/*
 * Holds the stored video settings as cloud-authored integer and boolean fields and turns them into
 * an engine quality profile, a screen resolution and a brightness multiplier. A Read that includes
 * the CloudAuthored flag pushes the loaded values into the engine through ApplyNewVideoSettings,
 * which maps qualityID to a preset, builds custom settings when that preset is Custom, and then
 * sets brightness. The Previous* fields and the previous preset form a snapshot that
 * RevertVideoSettings copies back; this class never writes the Previous* fields itself. Resolution
 * changes keep their own saved size in m_previousRes, and a static preset chosen by performance
 * replaces the qualityID default on reset.
 */
using UnityEngine;
using System;
using Engine.DataAccessSystem;
using UI;
using Engine.Graphics;

[Engine.DebugLogOptions(11710619, typeof(DAOConfig), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
public class DAOConfig : DataAccessObject
{
    // VIDEO SETTINGS
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
    public int monitorID;
    /// <summary>
    /// Screen resolution choice, restored from PreviousScreenResolutionID on revert; none of the
    /// resolution methods here read it, as they take a Resolution argument instead.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
    public int screenResolutionID;
    /// <summary>
    /// Used as the fullscreen flag by every Screen.SetResolution call in this class, including the
    /// revert calls.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
    public bool FullScreenToggle;
    /// <summary>
    /// Matched against the ID of each entry in the brightness settings element by GetValue, so it
    /// is a lookup key rather than an array position.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 5)]
    public int BrightnessID;
    /// <summary>
    /// Serialised preset index: 0 Low, 1 Medium, 2 High, 3 Ultra, 4 Custom; any other value is read
    /// as Ultra.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 3)]
    public int qualityID;
    /// <summary>
    /// Read only for the Custom preset: 0 Off, 1 Low, 2 Medium, 3 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 3)]
    public int BloomQualityID;
    /// <summary>
    /// In the Custom preset, false gives CTAA Off and true gives High; no lower CTAA level is
    /// reachable from this field.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
    public bool CTAAToggle;
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
    public bool CTAAAEToggle;
    /// <summary>
    /// Custom preset only: 0 Low, 1 Medium, 2 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 2)]
    public int DepthOfFieldID;
    /// <summary>
    /// Custom preset only: 0 Normal, 1 High, 2 VeryHigh.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 2)]
    public int ColorGradingID;
    /// <summary>
    /// Custom preset only: 0 Low, 1 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 1)]
    public int VignetteID;
    /// <summary>
    /// Custom preset only: 0 Off, 1 Low, 2 Medium, 3 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 3)]
    public int SSAOID;
    /// <summary>
    /// Custom preset only: 0 Low, 1 Medium, 2 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 2)]
    public int LightingID;
    /// <summary>
    /// Custom preset only: 0 Low, 1 Medium, 2 High.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 2)]
    public int ShadowsID;
    /// <summary>
    /// Applied for every preset, not only Custom, because ApplyVideoSettings sets VSync separately.
    /// </summary>
    [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
    public bool VSyncToggle;

    /// <summary>
    /// These snapshot fields carry no DataAccessProperty attribute; RevertVideoSettings and
    /// RevertBrightness copy them back into the fields above.
    /// </summary>
    public int PreviousMonitorID;
    public int PreviousScreenResolutionID;
    public bool PreviousFullScreenToggle;
    public int PreviousBrightnessID;
    public int PreviousqualityID;
    public int PreviousBloomQualityID;
    public bool PreviousCTAAToggle;
    public bool PreviousCTAAAEToggle;
    public int PreviousDepthOfFieldID;
    public int PreviousColorGradingID;
    public int PreviousVignetteID;
    public int PreviousSSAOID;
    public int PreviousLightingID;
    public int PreviousShadowsID;
    public bool PreviousVSyncToggle;

    private QualityPresetsPC m_currentVideoPresetSetting;
    /// <summary>
    /// Starts at Medium, so a revert before any apply falls back to the Medium preset.
    /// </summary>
    private QualityPresetsPC m_previousVideoPresetSetting = QualityPresetsPC.Medium;

    /// <summary>
    /// Filled only by ApplyNewIntrimResolution; until that runs, both revert methods request the
    /// size of a freshly constructed Resolution.
    /// </summary>
    private Resolution m_previousRes = new Resolution();

    //hax until DAO's supports neasted data objects
    public static QualityDefaults.QualityPreset s_performanceDeterminedQualityPreset = null;
    /// <summary>
    /// After the base reset, a CloudAuthored reset with a performance preset set overrides
    /// qualityID, e.g. a preset whose Quality is High gives qualityID 2.
    /// </summary>
    public override void Reset(DataAccessPropertyFlags flags)
    {
        base.Reset(flags);

        if ( (flags & DataAccessPropertyFlags.CloudAuthored) != 0
            && s_performanceDeterminedQualityPreset != null)
        {
            qualityID = PresetToSerialisedQualityIndex(s_performanceDeterminedQualityPreset.Quality);
        }
    }

    /// <summary>
    /// Only stores the preset; qualityID changes at the next CloudAuthored Reset, not here.
    /// </summary>
    public static void SetQualityDefaults(QualityDefaults.QualityPreset preset)
    {   
        s_performanceDeterminedQualityPreset = preset;
    }

    /// <summary>
    /// Reads without the CloudAuthored flag only load the fields and do not touch the engine's
    /// video state.
    /// </summary>
    public override void Read(DataAccessPropertyFlags flags)
    {
        base.Read(flags);

        if ((flags & DataAccessPropertyFlags.CloudAuthored) != 0)
        {
            ApplyNewVideoSettings();
        }
    }

    /// <summary>
    /// Linear search by entry ID rather than by position; if no entry matches, it returns -1, which
    /// then becomes the brightness multiplier.
    /// </summary>
    private float GetValue(SettingsElement currentSetting, int ID)
    {
        int count = currentSetting.SettingValues.Length;

        for (int index = 0; index < count; index++)
        {
            if (currentSetting.SettingValues[index].ID == ID)
            {
                return currentSetting.SettingValues[index].Value;
            }
        }
        return -1;
    }

    /// <summary>
    /// Does not record the current size, so RevertResolution goes back to whatever
    /// ApplyNewIntrimResolution last saved.
    /// </summary>
    public void ApplyNewResolution(Resolution newRes)
    {
        Screen.SetResolution(newRes.width, newRes.height, FullScreenToggle);
    }

    /// <summary>
    /// Saves the current screen size, then requests one pixel less in each dimension, e.g. a
    /// 1920x1080 choice is requested as 1919x1079.
    /// </summary>
    public void ApplyNewIntrimResolution(Resolution newRes)
    {
        m_previousRes.width = Screen.width; //the current height and width
        m_previousRes.height = Screen.height;
        Screen.SetResolution(newRes.width - 1, newRes.height - 1, FullScreenToggle);
    }
    /// <summary>
    /// Uses the same one-pixel reduction on the saved size, e.g. a saved 1280x720 is requested as
    /// 1279x719.
    /// </summary>
    public void RevertIntrimResolution()
    {
        Screen.SetResolution(m_previousRes.width - 1, m_previousRes.height - 1, FullScreenToggle);
    }

    /// <summary>
    /// Restores the exact saved size captured by ApplyNewIntrimResolution.
    /// </summary>
    public void RevertResolution()
    {
        Screen.SetResolution(m_previousRes.width, m_previousRes.height, FullScreenToggle);     
    }

    
    /// <summary>
    /// Out-of-range indexes, including negatives, fall back to Ultra, e.g. 7 gives Ultra.
    /// </summary>
    private QualityPresetsPC SerialisedQualityIndexToPreset(int index)
    {
        switch (index)
        {
            case 0: return QualityPresetsPC.Low;
            case 1: return QualityPresetsPC.Medium;
            case 2: return QualityPresetsPC.High;
            case 3: return QualityPresetsPC.Ultra;
            case 4: return QualityPresetsPC.Custom;
            default: return QualityPresetsPC.Ultra;
        }
    }

    /// <summary>
    /// The fallback of 3 matches the Ultra fallback above, so an unknown value round-trips as
    /// Ultra.
    /// </summary>
    private int PresetToSerialisedQualityIndex(QualityPresetsPC preset)
    {
        switch (preset)
        {
            case QualityPresetsPC.Low: return 0;
            case QualityPresetsPC.Medium: return 1;
            case QualityPresetsPC.High: return 2;
            case QualityPresetsPC.Ultra: return 3;
            case QualityPresetsPC.Custom: return 4;
            default: return 3;
        }
    }

    /// <summary>
    /// The current preset moves into the previous slot before qualityID is converted, so each call,
    /// including every CloudAuthored Read, shifts what a later revert restores.
    /// </summary>
    public void ApplyNewVideoSettings()
    {
        m_previousVideoPresetSetting = m_currentVideoPresetSetting;
        m_currentVideoPresetSetting = SerialisedQualityIndexToPreset(qualityID);
        ApplyVideoSettings(m_currentVideoPresetSetting);

        //incase we went straight to custom
        ApplyBrightness();
    }

    /// <summary>
    /// Reverting does not shift history: m_previousVideoPresetSetting is left unchanged, so two
    /// reverts in a row apply the same preset.
    /// </summary>
    public void RevertVideoSettings()
    {
        //set to previous settings
        m_currentVideoPresetSetting = m_previousVideoPresetSetting;

        monitorID = PreviousMonitorID;
        screenResolutionID = PreviousScreenResolutionID;
        FullScreenToggle = PreviousFullScreenToggle;
        qualityID = PreviousqualityID;
        BloomQualityID = PreviousBloomQualityID;
        CTAAToggle = PreviousCTAAToggle;
        CTAAAEToggle = PreviousCTAAAEToggle;
        DepthOfFieldID = PreviousDepthOfFieldID;
        ColorGradingID = PreviousColorGradingID;
        VignetteID = PreviousVignetteID;
        SSAOID = PreviousSSAOID;
        LightingID = PreviousLightingID;
        ShadowsID = PreviousShadowsID;
        VSyncToggle = PreviousVSyncToggle;

        // The preset comes from m_previousVideoPresetSetting, not from the qualityID just
        // restored; if it is Custom, the restored per-effect IDs build its settings.
        ApplyVideoSettings(m_currentVideoPresetSetting);
        RevertBrightness();
    }

    /// <summary>
    /// Fetches the profile for the preset from the QualityManager singleton, changes it, and then
    /// hands it back through SetQualityProfile so the manager uses the changed profile.
    /// </summary>
    public void ApplyVideoSettings(QualityPresetsPC qualityPreset)
    {
        QualityManager qualityManager = QualityManager.Instance();

        // Retrieve the existing profile with that name
        QualityProfile qual = qualityManager.GetQualityProfilePC(qualityPreset);

        // Non-Custom presets keep the manager's stored profile except for VSync.
        if (qualityPreset == QualityPresetsPC.Custom)
        {
            CustomQualitySetting setting = ProcessSavedVideoSetings();
            qual.SetCustomSettings(ref setting);
        }
        //set vsync seperately
        qual.SetCustomVSync(Convert.ToBoolean(VSyncToggle) ? VsyncQualityLevels.On : VsyncQualityLevels.Off);

        // Update the quality manager profile that we just modified
        qualityManager.SetQualityProfile(qual);
    }

    /// <summary>
    /// Each switch maps one stored ID to an engine level; an ID with no matching case leaves that
    /// member as new CustomQualitySetting() set it.
    /// </summary>
    private CustomQualitySetting ProcessSavedVideoSetings()
    {
        // A named constant lets the bool switch below use a readable case label for true.
        const bool ON = true;

        CustomQualitySetting customQualityPresets = new CustomQualitySetting();
                      
        switch (BloomQualityID)
        {
            case 0:
                customQualityPresets.BloomQuality = BloomQualityLevels.Off;
                break;
            case 1:
                customQualityPresets.BloomQuality = BloomQualityLevels.Low;
                break;
            case 2:
                customQualityPresets.BloomQuality = BloomQualityLevels.Medium;
                break;
            case 3:
                customQualityPresets.BloomQuality = BloomQualityLevels.High;
                break;

        }

        switch (CTAAToggle)
        {
            case false:
                customQualityPresets.CTAAQuality = CTAAQualityLevels.Off;
                break;
                
            case ON:
                customQualityPresets.CTAAQuality = CTAAQualityLevels.High;
                break;
        }

        switch (DepthOfFieldID)
        {
            case 0:
                customQualityPresets.DepthOfFieldQuality = DepthOfFieldQualityLevels.Low;
                break;

            case 1:
                customQualityPresets.DepthOfFieldQuality = DepthOfFieldQualityLevels.Medium;
                break;

            case 2:
                customQualityPresets.DepthOfFieldQuality = DepthOfFieldQualityLevels.High;
                break;
        }

        switch (ColorGradingID)
        {
            case 0:
                customQualityPresets.ColourGradingQuality = ColourGradingQualityLevels.Normal;
                break;
            case 1:
                customQualityPresets.ColourGradingQuality = ColourGradingQualityLevels.High;
                break;
            case 2:
                customQualityPresets.ColourGradingQuality = ColourGradingQualityLevels.VeryHigh;
                break;
        }

        switch (VignetteID)
        {
            case 0:
                customQualityPresets.VignetteQuality = VignetteQualityLevels.Low;
                break;
            case 1:
                customQualityPresets.VignetteQuality = VignetteQualityLevels.High;
                break;
        }

        switch (SSAOID)
        {
            case 0:
                customQualityPresets.SSAOQuality = SSAOQualityLevels.Off;
                break;
            case 1:
                customQualityPresets.SSAOQuality = SSAOQualityLevels.Low;
                break;
            case 2:
                customQualityPresets.SSAOQuality = SSAOQualityLevels.Medium;
                break;
            case 3:
                customQualityPresets.SSAOQuality = SSAOQualityLevels.High;
                break;
        }

        switch (LightingID)
        {
            case 0:
                customQualityPresets.LightingQuality = LightingQualityLevels.Low;
                break;
            case 1:
                customQualityPresets.LightingQuality = LightingQualityLevels.Medium;
                break;
            case 2:
                customQualityPresets.LightingQuality = LightingQualityLevels.High;
                break;
        }

        switch (ShadowsID)
        {
            case 0:
                customQualityPresets.ShadowQuality = ShadowQualityLevels.Low;
                break;
            case 1:
                customQualityPresets.ShadowQuality = ShadowQualityLevels.Medium;
                break;
            case 2:
                customQualityPresets.ShadowQuality = ShadowQualityLevels.High;
                break;
        }

        return customQualityPresets;
    }

    /// <summary>
    /// Writes a static multiplier shared by the tonemapping post effect, so the change is global
    /// rather than per camera.
    /// </summary>
    public void ApplyBrightness()
    {
        PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier = GetVideoValue(VideoSettingsProperties.EVideoSettings.Brightness, BrightnessID);
    }

    /// <summary>
    /// Applies the previous brightness first, then copies its ID back so BrightnessID and the
    /// multiplier agree.
    /// </summary>
    public void RevertBrightness()
    {
        PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier = GetVideoValue(VideoSettingsProperties.EVideoSettings.Brightness, PreviousBrightnessID);
        BrightnessID = PreviousBrightnessID;
    }

    /// <summary>
    /// Fetches the settings asset on each call; the loop picks the element at position
    /// (int)eSetting and returns -1 if the enum value is beyond the array's count.
    /// </summary>
    private float GetVideoValue(VideoSettingsProperties.EVideoSettings eSetting, int ID)
    {
        VideoSettingsProperties.VideoSettings videoSettings = Engine.GameAssetSystem.GetAsset<VideoSettingsProperties>().VideoSettingsArray;
        int elements = videoSettings.Count;
        for (int index = 0; index < elements; index++)
        {
            if (index == (int)eSetting)
            {
                return GetValue(videoSettings[index], ID);
            }
        }
        return -1;
    }
}

/*
 * Holds one graphics quality profile: per-category limits and post-process quality objects, filled
 * from a QualityPresets value and then pushed into Unity. FillInFromPreset runs a private Set
 * method for each category. Each one maps the preset through a switch and, for post-process
 * effects, stores a new quality object in a dictionary keyed by the effect's PostProcessSetting
 * type, which GetPostProcessQualitySetting reads back. The SetCustom methods reuse the same Set
 * methods to overwrite single categories, so a later FillInFromPreset call overwrites their
 * choices. SetLights and SetShadows also write Unity's global QualitySettings directly when the
 * active Unity level is named "PC Custom". Apply then selects the matching Unity quality level and
 * pushes the time-step and vsync fields.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Engine.Graphics
{
    /// <summary>
    /// Fields are public and read directly; their initializers hold only until FillInFromPreset or
    /// a SetCustom method overwrites them.
    /// </summary>
    public sealed class QualityProfile
    {
        /// <summary>
        /// Kept as given; the constructor also matches it against Unity's level names to find
        /// UnityQualityIndex.
        /// </summary>
        public String Name;
        /// <summary>
        /// Index into QualitySettings.names of the Unity level whose name equals this profile's
        /// name, or 0 when none matches; Apply switches Unity to this level.
        /// </summary>
        public Int32 UnityQualityIndex;

        /// <summary>
        /// Set by SetLights: low for eOff and eLow, medium for eMedium and the console presets,
        /// high for eHigh and eUltra.
        /// </summary>
        public ELightQualityLevel LightQualityLevel;
        /// <summary>
        /// Starts at 32; SetLights replaces it with 16, 32 or 64 depending on the preset, e.g.
        /// eUltra gives 64.
        /// </summary>
        public Int32 ExtraPermittedLightCount = 32;
        /// <summary>
        /// Only eHigh and eUltra set this true; the console presets keep it false even though their
        /// shadow counts match eHigh.
        /// </summary>
        public Boolean SoftShadowsAllowedOnNoneAlwaysLights;
        /// <summary>
        /// The initial 4 and 1 hold only until SetShadows runs; every listed preset replaces both,
        /// e.g. eMedium gives 8 shadows with 4 soft.
        /// </summary>
        public Int32 ShadowsPermittedCount = 4;
        /// <summary>
        /// In every preset case this stays at or below ShadowsPermittedCount: 0, 4, 16 or 64 soft
        /// against 8, 8, 32 or 64 total.
        /// </summary>
        public Int32 SoftShadowsPermittedCount = 1;

        /// <summary>
        /// Copied to QualitySettings.vSyncCount by ApplyVSyncSettings; 0 turns vsync off and 1
        /// waits for each vertical blank.
        /// </summary>
        public Int32 VSyncCount;

        /// <summary>
        /// One quality object per effect, keyed by the effect's PostProcessSetting_ type rather
        /// than by the quality object's own type; adding the same key again replaces the value.
        /// </summary>
        private Dictionary<Type, PostProcessQualitySetting> m_postProcessQualitySettings = new Dictionary<Type, PostProcessQualitySetting>();
        //the timestep cap
        public float MaximumAllowedTimeStep = 0.5f; 
        //fixed amount that the physics engine jumps forwards by. 
        public float FixedTimestep = 0.016666f; 

        /// <summary>
        /// Cleared only by the console branch of SetTimeSteps; every other preset sets it back to
        /// true.
        /// </summary>
        public Boolean VehicleInterpolationEnabled = true;


        /// <summary>
        /// Resolves the profile name to a Unity quality level index; the other fields keep their
        /// initial values until FillInFromPreset runs.
        /// </summary>
        public QualityProfile(String name)
        {
            Name = name;
            UnityQualityIndex = 0;
            // The loop bound holds QualitySettings.names.Length; the scan stops at the first
            // matching name, and with no match UnityQualityIndex stays 0, the first Unity level.
            for (Int32 unityQualityIndex = QualitySettings.names.Length, i = 0; i < unityQualityIndex; ++i)
            {
                // Plain string equality, so case and spacing must match the Unity level name
                // exactly.
                if (name == QualitySettings.names[i])
                {
                    UnityQualityIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the stored quality object for an effect type, or null when none has been stored;
        /// lookup is by exact Type, so a derived type or the quality object's own type will not
        /// match.
        /// </summary>
        public PostProcessQualitySetting GetPostProcessQualitySetting(Type ppQualityType)
        {
            PostProcessQualitySetting setting;
            if (m_postProcessQualitySettings.TryGetValue(ppQualityType, out setting))
            {
                return setting;
            }

            return null;
        }

        /// <summary>
        /// Inserts or overwrites the entry for settingsType, so the latest call for a type wins.
        /// </summary>
        public void AddPostProcessSetting(Type settingsType, PostProcessQualitySetting qualitySetting)
        {
            if (m_postProcessQualitySettings.ContainsKey(settingsType) == true)
            {
                m_postProcessQualitySettings[settingsType] = qualitySetting;
            }
            else
            {
                m_postProcessQualitySettings.Add(settingsType, qualitySetting);
            }
        }

        /// <summary>
        /// Runs every category in turn; SetLights and SetShadows are the only steps that can touch
        /// Unity state, the rest change only this profile's fields and dictionary.
        /// </summary>
        public void FillInFromPreset(QualityPresets qualityPreset)
        {
            // The "PC Custom" branches of lights and shadows write QualitySettings immediately,
            // for whichever Unity level is current at this moment rather than for
            // UnityQualityIndex.
            SetLights(qualityPreset);
            SetShadows(qualityPreset);
            SetGlobalFog(qualityPreset);
            SetTemporalAntiAliasing(qualityPreset);
            SetCTAA(qualityPreset);
            SetLensAberrations(qualityPreset);
            SetTonemappingColourGrading(qualityPreset);
            SetBloom(qualityPreset);
            SetDepthOfField(qualityPreset);
            SetSSAO(qualityPreset);
            SetTimeSteps(qualityPreset);
            SetVsync(qualityPreset);

            {
                // These three effects do not depend on the preset: ambient obscurance and
                // screen-space reflection are stored disabled and white-out enabled for every
                // preset.
                Type settingsType = typeof(PostProcessSetting_AmbientObscurance);
                PostProcessQualitySetting_AmbientObscurance setting = new PostProcessQualitySetting_AmbientObscurance
                    ();
                setting.Enabled = false;
                AddPostProcessSetting(settingsType, setting);
            }

            {
                Type settingsType = typeof(PostProcessSetting_ScreenSpaceReflection);
                PostProcessQualitySetting_ScreenSpaceReflection setting = new PostProcessQualitySetting_ScreenSpaceReflection
                    ();
                setting.Enabled = false;
                AddPostProcessSetting(settingsType, setting);
            }

            {
                Type settingsType = typeof(PostProcessSetting_WhiteOut);
                PostProcessQualitySetting_WhiteOut setting = new PostProcessQualitySetting_WhiteOut();
                setting.Enabled = true;
                AddPostProcessSetting(settingsType, setting);
            }
        }

        /// <summary>
        /// Every preset except eOff asks for one vertical blank per frame; a value missing from the
        /// switch leaves VSyncCount unchanged.
        /// </summary>
        private void SetVsync(QualityPresets qualityPreset)
        {
            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    VSyncCount = 0;
                    break;
                case QualityPresets.eLow:
                case QualityPresets.eMedium:
                case QualityPresets.eHigh:
                case QualityPresets.eUltra:
                    VSyncCount = 1;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    VSyncCount = 1;
                    break;
            }
        }

        /// <summary>
        /// Sets the profile's light limits from the preset, then writes global Unity quality values
        /// too, but only when the current Unity level is named "PC Custom"; the console presets
        /// change nothing there.
        /// </summary>
        private void SetLights(QualityPresets qualityPreset)
        {
            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    LightQualityLevel = ELightQualityLevel.eLow;
                    ExtraPermittedLightCount = 16;
                    break;
                case QualityPresets.eLow:
                    LightQualityLevel = ELightQualityLevel.eLow;
                    ExtraPermittedLightCount = 16;
                    break;
                case QualityPresets.eMedium:
                    LightQualityLevel = ELightQualityLevel.eMedium;
                    ExtraPermittedLightCount = 16;
                    break;
                case QualityPresets.eHigh:
                    LightQualityLevel = ELightQualityLevel.eHigh;
                    ExtraPermittedLightCount = 32;
                    break;
                case QualityPresets.eUltra:
                    LightQualityLevel = ELightQualityLevel.eHigh;
                    ExtraPermittedLightCount = 64;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    LightQualityLevel = ELightQualityLevel.eMedium;
                    ExtraPermittedLightCount = 32;
                    break;
            }

			// Reads the active Unity level, not UnityQualityIndex, so the global writes below
			// depend on which level Unity is on when this runs.
			Int32 currentQualityIndex = QualitySettings.GetQualityLevel();

            // Under any other level name the method ends after setting the profile fields.
            if (QualitySettings.names[currentQualityIndex] == "PC Custom")
            {
                switch (qualityPreset)
                {
                    case QualityPresets.eOff:
                    case QualityPresets.eLow:
                        {
						   // Apply light and soft shadow limits
                            QualitySettings.pixelLightCount = 4;

                            //GLOBAL SETTINGS
                            QualitySettings.masterTextureLimit = 1;
                            // Off and low disable anisotropic filtering and realtime reflection
                            // probes; the masterTextureLimit of 1 set above skips the top mip
                            // level, so textures load at half resolution.
                            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
                            QualitySettings.realtimeReflectionProbes = false;
                            // A lodBias below 1 switches to coarser LODs closer to the camera: 0.3
                            // here, against 0.7 for medium and 2.0 for high and ultra.
                            QualitySettings.lodBias = 0.3f;
                            // Particle Raycast Budget - From Unity Docs: The maximum number of particles per frame that are allowed to be detected as 
                            // potentially colliding with the world.
                            QualitySettings.particleRaycastBudget = 4;
                        }
                        break;
                    case QualityPresets.eMedium:
                        {
						   // Apply light and soft shadow limits
                            QualitySettings.pixelLightCount = 4;

                            //GLOBAL SETTINGS
                            QualitySettings.masterTextureLimit = 0;
                            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
                            QualitySettings.realtimeReflectionProbes = false;
                            // Particle Raycast Budget - From Unity Docs: The maximum number of particles per frame that are allowed to be detected as 
                            // potentially colliding with the world.
                            QualitySettings.lodBias = 0.7f;
                            // Medium keeps full-resolution textures and allows 64 particle
                            // raycasts per frame, against 4 for low and 4096 for high and ultra.
                            QualitySettings.particleRaycastBudget = 64;
                        }
                        break;
                    case QualityPresets.eHigh:
                        {
						   // Apply light and soft shadow limits
                            QualitySettings.pixelLightCount = 4;

                            //GLOBAL SETTINGS
                            QualitySettings.masterTextureLimit = 0;
                            // ForceEnable applies anisotropic filtering to every texture, whatever
                            // its own import setting.
                            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
                            QualitySettings.realtimeReflectionProbes = true;
                            // Particle Raycast Budget - From Unity Docs: The maximum number of particles per frame that are allowed to be detected as 
                            // potentially colliding with the world.
                            QualitySettings.lodBias = 2.0f;
                            QualitySettings.particleRaycastBudget = 4096;
                        }
                        break;
                    case QualityPresets.eUltra:
                        {
						   // Apply light and soft shadow limits
                            QualitySettings.pixelLightCount = 4;

                            //GLOBAL SETTINGS
                            QualitySettings.masterTextureLimit = 0;
                            // Ultra writes the same global values as high; in this method the two
                            // presets differ only in ExtraPermittedLightCount, 64 against 32.
                            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
                            QualitySettings.realtimeReflectionProbes = true;
                            // Particle Raycast Budget - From Unity Docs: The maximum number of particles per frame that are allowed to be detected as 
                            // potentially colliding with the world.
                            QualitySettings.lodBias = 2.0f;
                            QualitySettings.particleRaycastBudget = 4096;
                        }
                        break;
                    // The console presets leave Unity's global settings as the active level
                    // defines them.
                    case QualityPresets.eXBoxOne:
                    case QualityPresets.ePS4:
                        break;
                }
            }
        }

        /// <summary>
        /// Same two-stage pattern as SetLights: profile shadow limits for every listed preset, then
        /// global Unity shadow settings only under "PC Custom".
        /// </summary>
        private void SetShadows(QualityPresets qualityPreset)
        {
            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                case QualityPresets.eLow:
                    ShadowsPermittedCount = 8;
                    SoftShadowsPermittedCount = 0;
                    SoftShadowsAllowedOnNoneAlwaysLights = false;
                    break;
                case QualityPresets.eMedium:
                    ShadowsPermittedCount = 8;
                    SoftShadowsPermittedCount = 4;
                    SoftShadowsAllowedOnNoneAlwaysLights = false;
                    break;
                case QualityPresets.eHigh:
                    ShadowsPermittedCount = 32;
                    SoftShadowsPermittedCount = 16;
                    SoftShadowsAllowedOnNoneAlwaysLights = true;
                    break;
                case QualityPresets.eUltra:
                    ShadowsPermittedCount = 64;
                    SoftShadowsPermittedCount = 64;
                    SoftShadowsAllowedOnNoneAlwaysLights = true;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    ShadowsPermittedCount = 32;
                    SoftShadowsPermittedCount = 16;
                    SoftShadowsAllowedOnNoneAlwaysLights = false;
                    break;
            }

			Int32 currentQualityIndex = QualitySettings.GetQualityLevel();

            if (QualitySettings.names[currentQualityIndex] == "PC Custom")
            {
                switch (qualityPreset)
                {
                    case QualityPresets.eOff:
                    case QualityPresets.eLow:
                        {

                            // Off and low use low-resolution shadow maps out to 150 units with no
                            // cascades; medium reaches 500 units, and high and ultra reach 1000
                            // with 2 cascades.
                            QualitySettings.shadowResolution = ShadowResolution.Low;
                            QualitySettings.shadowDistance = 150.0f;
                            QualitySettings.shadowCascades = 0;
                        }
                        break;
                    case QualityPresets.eMedium:
                        {
                            QualitySettings.shadowResolution = ShadowResolution.Medium;
                            QualitySettings.shadowCascades = 0;
                            QualitySettings.shadowDistance = 500.0f;
                        }
                        break;
                    case QualityPresets.eHigh:
                        {
                            QualitySettings.shadowResolution = ShadowResolution.High;
                            QualitySettings.shadowDistance = 1000.0f;
                            QualitySettings.shadowCascades = 2;
                        }
                        break;
                    case QualityPresets.eUltra:
                        {
                            // Ultra differs from high only in shadow map resolution.
                            QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                            QualitySettings.shadowDistance = 1000.0f;
                            QualitySettings.shadowCascades = 2;
                        }
                        break;
                    case QualityPresets.eXBoxOne:
                    case QualityPresets.ePS4:
                        break;
                }
            }
        }

        /// <summary>
        /// The preset is ignored; the stored object is disabled for every preset.
        /// </summary>
        private void SetTemporalAntiAliasing(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_TemporalAntiAliasing setting = new PostProcessQualitySetting_TemporalAntiAliasing
                ();

            //Never allow this effect to be active
            setting.Enabled = false;

            AddPostProcessSetting(typeof(PostProcessSetting_TemporalAntiAliasing), setting);
        }

        /// <summary>
        /// Enabled for eHigh, eUltra and one of the two console presets; only eUltra allows
        /// adaptive enhance.
        /// </summary>
        private void SetCTAA(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_CTAA setting = new PostProcessQualitySetting_CTAA();

            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                case QualityPresets.eLow:
                    setting.Enabled = false;
                    setting.AdaptiveEnhanceAllowed = false;
                    break;
                case QualityPresets.eMedium:
                    setting.Enabled = false;
                    setting.AdaptiveEnhanceAllowed = false;
                    break;
                case QualityPresets.eHigh:
                    setting.Enabled = true;
                    setting.AdaptiveEnhanceAllowed = false;
                    break;
                case QualityPresets.eUltra:
                    setting.Enabled = true;
                    setting.AdaptiveEnhanceAllowed = true;
                    break;
                case QualityPresets.eXBoxOne:
                    // The two console presets differ here: this one keeps CTAA off and the other
                    // enables it.
                    setting.Enabled = false;
			        setting.AdaptiveEnhanceAllowed = false;
                    break;
                case QualityPresets.ePS4:
                    setting.Enabled = true;
                    setting.AdaptiveEnhanceAllowed = false;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_CTAA), setting);
        }

        /// <summary>
        /// Fog is stored enabled for every preset, using the base quality type because no extra
        /// fields are set.
        /// </summary>
        private void SetGlobalFog(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting setting = new PostProcessQualitySetting();
            setting.Enabled = true;

            AddPostProcessSetting(typeof(PostProcessSetting_GlobalFog), setting);
        }

        /// <summary>
        /// ForceAdvancedVignetteOff is false in every case, so only AllowVignetteBlur varies: off
        /// for eOff, eLow and eMedium, on for the rest.
        /// </summary>
        private void SetLensAberrations(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_LensAberrations setting = new PostProcessQualitySetting_LensAberrations();
            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    setting.AllowVignetteBlur = false;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
                case QualityPresets.eLow:
                    setting.AllowVignetteBlur = false;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
                case QualityPresets.eMedium:
                    setting.AllowVignetteBlur = false;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
                case QualityPresets.eHigh:
                    setting.AllowVignetteBlur = true;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
                case QualityPresets.eUltra:
                    setting.AllowVignetteBlur = true;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    setting.AllowVignetteBlur = true;
                    setting.ForceAdvancedVignetteOff = false;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_LensAberrations), setting);
        }

        /// <summary>
        /// Grading and dithering start enabled; eOff only turns grading off and sets no precision,
        /// leaving the new object's default.
        /// </summary>
        private void SetTonemappingColourGrading(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_TonemappingColourGrading setting = new PostProcessQualitySetting_TonemappingColourGrading
                ();

            setting.ColorGradingEnabled = true;
            setting.ColourGradingUseDithering = true;

            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    setting.ColorGradingEnabled = false;
                    break;
                // Low and the console presets use normal precision; medium, high and ultra use
                // high.
                case QualityPresets.eLow:
                    setting.ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eNormal;
                    break;
                case QualityPresets.eMedium:
                    setting.ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eHigh;
                    break;
                case QualityPresets.eHigh:
                    setting.ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eHigh;
                    break;
                case QualityPresets.eUltra:
                    setting.ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eHigh;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    setting.ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eNormal;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_TonemappingColourGrading), setting);
        }

        /// <summary>
        /// Each case sets all five bloom fields, e.g. eMedium gives enabled, one blur iteration and
        /// no lens flare; only eUltra turns on high-quality bloom.
        /// </summary>
        private void SetBloom(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_Bloom setting = new PostProcessQualitySetting_Bloom();

            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    setting.Enabled = false;
                    setting.HighQualityBloom = false;
                    setting.BloomBlurIterations = 0;
                    setting.LensFlareIntensityEnabled = false;
                    setting.CinematicFlareBlurIterations = 0;
                    break;
                case QualityPresets.eLow:
                    setting.Enabled = true;
                    setting.HighQualityBloom = false;
                    setting.BloomBlurIterations = 0;
                    setting.LensFlareIntensityEnabled = false;
                    setting.CinematicFlareBlurIterations = 0;
                    break;
                case QualityPresets.eMedium:
                    setting.Enabled = true;
                    setting.HighQualityBloom = false;
                    setting.BloomBlurIterations = 1;
                    setting.LensFlareIntensityEnabled = false;
                    setting.CinematicFlareBlurIterations = 0;
                    break;
                case QualityPresets.eHigh:
                    setting.Enabled = true;
                    setting.HighQualityBloom = false;
                    setting.BloomBlurIterations = 2;
                    setting.LensFlareIntensityEnabled = true;
                    setting.CinematicFlareBlurIterations = 1;
                    break;
                case QualityPresets.eUltra:
                    setting.Enabled = true;
                    setting.HighQualityBloom = true;
                    setting.BloomBlurIterations = 2;
                    setting.LensFlareIntensityEnabled = true;
                    setting.CinematicFlareBlurIterations = 2;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    setting.Enabled = true;
                    setting.HighQualityBloom = false;
                    setting.BloomBlurIterations = 1;
                    setting.LensFlareIntensityEnabled = true;
                    setting.CinematicFlareBlurIterations = 1;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_Bloom), setting);
        }

        /// <summary>
        /// Enabled is set before the switch, so every preset except eOff keeps the effect on; eOff
        /// sets no other field.
        /// </summary>
        private void SetDepthOfField(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_DepthOfField setting = new PostProcessQualitySetting_DepthOfField();

            setting.Enabled = true;

            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                    setting.Enabled = false;
                    break;
                // Low is the most reduced enabled level: bokeh disabled and no prefilter,
                // near-blur dilation, high-quality upsampling or haloing prevention.
                case QualityPresets.eLow:
                    setting.MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eNone;
                    setting.DisableBokeh = true;
                    setting.PrefilterBlur = false;
                    setting.DilateNearBlur = false;
                    setting.HighQualityUpsampling = false;
                    setting.PreventHaloing = false;
                    setting.SimplifyCircleApertureBokeh = true;
                    break;
                case QualityPresets.eMedium:
                    setting.MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eNone;
                    setting.DisableBokeh = true;
                    setting.PrefilterBlur = true;
                    setting.DilateNearBlur = true;
                    setting.HighQualityUpsampling = false;
                    setting.PreventHaloing = false;
                    setting.SimplifyCircleApertureBokeh = true;
                    break;
                case QualityPresets.eHigh:
                    setting.MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eNormal;
                    setting.DisableBokeh = false;
                    setting.PrefilterBlur = true;
                    setting.DilateNearBlur = true;
                    setting.HighQualityUpsampling = true;
                    setting.PreventHaloing = false;
                    setting.SimplifyCircleApertureBokeh = true;
                    break;
                // Ultra is the only preset with the high median filter, haloing prevention and
                // unsimplified circle-aperture bokeh.
                case QualityPresets.eUltra:
                    setting.MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eHigh;
                    setting.DisableBokeh = false;
                    setting.PrefilterBlur = true;
                    setting.DilateNearBlur = true;
                    setting.HighQualityUpsampling = true;
                    setting.PreventHaloing = true;
                    setting.SimplifyCircleApertureBokeh = false;
                    break;
                // The console presets keep bokeh but skip the median filter and high-quality
                // upsampling.
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    setting.MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eNone;
                    setting.DisableBokeh = false;
                    setting.PrefilterBlur = true;
                    setting.DilateNearBlur = true;
                    setting.HighQualityUpsampling = false;
                    setting.PreventHaloing = false;
                    setting.SimplifyCircleApertureBokeh = true;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_DepthOfField), setting);
        }

        /// <summary>
        /// Off and low both store SSAO disabled; every preset downsamples, and the sample count
        /// rises from low for eMedium, to medium for eHigh and the consoles, to high for eUltra.
        /// </summary>
        private void SetSSAO(QualityPresets qualityPreset)
        {
            PostProcessQualitySetting_ScreenSpaceAmbientOcclusion setting = new PostProcessQualitySetting_ScreenSpaceAmbientOcclusion
                ();

            switch (qualityPreset)
            {
                case QualityPresets.eOff:
                case QualityPresets.eLow:
                    setting.Enabled = false;
                    setting.Downsampling = true;
                    setting.SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eLow;
                    break;
                case QualityPresets.eMedium:
                    setting.Enabled = true;
                    setting.Downsampling = true;
                    setting.SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eLow;
                    break;
                case QualityPresets.eHigh:
                    setting.Enabled = true;
                    setting.Downsampling = true;
                    setting.SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eMedium;
                    break;
                case QualityPresets.eUltra:
                    setting.Enabled = true;
                    setting.Downsampling = true;
                    setting.SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eHigh;
                    break;
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    setting.Enabled = true;
                    setting.Downsampling = true;
                    setting.SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eMedium;
                    break;
            }

            AddPostProcessSetting(typeof(PostProcessSetting_ScreenSpaceAmbientOcclusion), setting);
        }

        /// <summary>
        /// Sets the physics step and the frame-delta cap; the default branch covers every
        /// non-console preset and restores the values a console preset may have set.
        /// </summary>
        private void SetTimeSteps(QualityPresets qualityPreset)
        {
            switch (qualityPreset)
            {
                case QualityPresets.eXBoxOne:
                case QualityPresets.ePS4:
                    //30 fps on consoles
                    FixedTimestep = 0.0333333f;
                    // With the delta cap equal to the fixed step, a slow frame runs at most one
                    // physics step, 0.0333333 / 0.0333333 = 1, whereas the default allows about
                    // 0.5 / 0.016666 ≈ 30 catch-up steps.
                    MaximumAllowedTimeStep = 0.0333333f;
                    // The value is only stored here; nothing in this class reads it.
                    VehicleInterpolationEnabled = false;
                    break;

                default:
                    // 0.016666 s is one physics step per sixtieth of a second.
                    MaximumAllowedTimeStep = 0.5f;
                    FixedTimestep = 0.016666f;
                    VehicleInterpolationEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Overwrites single categories on top of whatever a preset filled in; fog, TAA, time steps
        /// and vsync are not read here and keep their preset values. The struct is passed by ref
        /// but only read.
        /// </summary>
        public void SetCustomSettings(ref CustomQualitySetting customQualitySetting)
        {
            // Set the bloom
            SetCustomBloom(customQualitySetting.BloomQuality);

            // Set the CTAA
            SetCustomCTAA(customQualitySetting.CTAAQuality);

            // Set the depth of field
            SetCustomDepthOfField(customQualitySetting.DepthOfFieldQuality);

            // Set the colour grading
            SetCustomColourGrading(customQualitySetting.ColourGradingQuality);

            // Set the vignette
            SetCustomVignette(customQualitySetting.VignetteQuality);

            // Set the SSAO
            SetCustomSSAO(customQualitySetting.SSAOQuality);

            // Set the lighting
            SetCustomLighting(customQualitySetting.LightingQuality);

            // Set the shadows
            SetCustomShadows(customQualitySetting.ShadowQuality);
        }

        /// <summary>
        /// Separate from SetCustomSettings, so vsync needs its own call; an unlisted value leaves
        /// VSyncCount unchanged.
        /// </summary>
        public void SetCustomVSync(VsyncQualityLevels vsyncQualityLevels)
        {
            switch (vsyncQualityLevels)
            {
                case VsyncQualityLevels.Off:
                    VSyncCount = 0;
                    break;
                case VsyncQualityLevels.On:
                    VSyncCount = 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Custom levels skip a preset: Medium uses eHigh and High uses eUltra, so the eMedium
        /// bloom values cannot be reached from here.
        /// </summary>
        private void SetCustomBloom(BloomQualityLevels bloomQualityLevel)
        {
            switch (bloomQualityLevel)
            {
                case BloomQualityLevels.Off:
                    SetBloom(QualityPresets.eOff);
                    break;
                case BloomQualityLevels.Low:
                    SetBloom(QualityPresets.eLow);
                    break;
                case BloomQualityLevels.Medium:
                    SetBloom(QualityPresets.eHigh);
                    break;
                case BloomQualityLevels.High:
                    SetBloom(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Low maps to eLow, which stores CTAA disabled just like Off; High maps to eUltra, which
        /// enables it with adaptive enhance.
        /// </summary>
        private void SetCustomCTAA(CTAAQualityLevels CTAAQualityLevel)
        {
            switch (CTAAQualityLevel)
            {
                case CTAAQualityLevels.Off:
                    SetCTAA(QualityPresets.eOff);
                    break;
                case CTAAQualityLevels.Low:
                    SetCTAA(QualityPresets.eLow);
                    break;
                case CTAAQualityLevels.High:
                    SetCTAA(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only Low, Medium and High are handled, so the effect stays enabled; High maps to eUltra,
        /// and any other value keeps the current setting.
        /// </summary>
        private void SetCustomDepthOfField(DepthOfFieldQualityLevels depthOfFieldQualityLevel)
        {
            switch (depthOfFieldQualityLevel)
            {
                case DepthOfFieldQualityLevels.Low:
                    SetDepthOfField(QualityPresets.eLow);
                    break;
                case DepthOfFieldQualityLevels.Medium:
                    SetDepthOfField(QualityPresets.eMedium);
                    break;
                case DepthOfFieldQualityLevels.High:
                    SetDepthOfField(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Normal, High and VeryHigh map to eMedium, eHigh and eUltra; all three keep grading and
        /// dithering enabled.
        /// </summary>
        private void SetCustomColourGrading(ColourGradingQualityLevels colourGradingQualityLevel)
        {
            switch (colourGradingQualityLevel)
            {
                case ColourGradingQualityLevels.Normal:
                    SetTonemappingColourGrading(QualityPresets.eMedium);
                    break;
                case ColourGradingQualityLevels.High:
                    SetTonemappingColourGrading(QualityPresets.eHigh);
                    break;
                case ColourGradingQualityLevels.VeryHigh:
                    SetTonemappingColourGrading(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Low maps to eLow, which disallows vignette blur; High maps to eUltra, which allows it.
        /// </summary>
        private void SetCustomVignette(VignetteQualityLevels vignetteQualityLevel)
        {
            switch (vignetteQualityLevel)
            {
                case VignetteQualityLevels.Low:
                    SetLensAberrations(QualityPresets.eLow);
                    break;
                case VignetteQualityLevels.High:
                    SetLensAberrations(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Low maps to eLow, which stores SSAO disabled like Off; Medium maps to eMedium with the
        /// low sample count, and High maps to eUltra with the high one.
        /// </summary>
        private void SetCustomSSAO(SSAOQualityLevels SSAOQualityLevel)
        {
            switch (SSAOQualityLevel)
            {
                case SSAOQualityLevels.Off:
                    SetSSAO(QualityPresets.eOff);
                    break;
                case SSAOQualityLevels.Low:
                    SetSSAO(QualityPresets.eLow);
                    break;
                case SSAOQualityLevels.Medium:
                    SetSSAO(QualityPresets.eMedium);
                    break;
                case SSAOQualityLevels.High:
                    SetSSAO(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Goes through SetLights, so under "PC Custom" a choice here also rewrites the global
        /// Unity values; High maps to eUltra, which gives 64 extra lights.
        /// </summary>
        private void SetCustomLighting(LightingQualityLevels lightingQualityLevel)
        {
            switch (lightingQualityLevel)
            {
                case LightingQualityLevels.Low:
                    SetLights(QualityPresets.eLow);
                    break;
                case LightingQualityLevels.Medium:
                    SetLights(QualityPresets.eMedium);
                    break;
                case LightingQualityLevels.High:
                    SetLights(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Also reaches the "PC Custom" branch, through SetShadows; High maps to eUltra, which
        /// allows 64 shadows, all of them soft.
        /// </summary>
        private void SetCustomShadows(ShadowQualityLevels shadowQualityLevel)
        {
            switch (shadowQualityLevel)
            {
                case ShadowQualityLevels.Low:
                    SetShadows(QualityPresets.eLow);
                    break;
                case ShadowQualityLevels.Medium:
                    SetShadows(QualityPresets.eMedium);
                    break;
                case ShadowQualityLevels.High:
                    SetShadows(QualityPresets.eUltra);
                    break;
                default:
                    break;
            }
        }



        ////////////////////////////////////////////////////////////////
        // ACTIONS
        ////////////////////////////////////////////////////////////////
        public void Apply(QualityManager.EThrottleMode throttleMode)
        {
            // Switches Unity to this profile's level only when it is not already active, then
            // pushes the time and vsync values; the throttle mode affects only the vsync step.
            Int32 currentQualityIndex = QualitySettings.GetQualityLevel();
            if (currentQualityIndex != UnityQualityIndex)
            {
                // Changing level replaces Unity's active quality settings with those stored for
                // UnityQualityIndex.
                QualitySettings.SetQualityLevel(UnityQualityIndex);
            }

            ApplyTimeSettings(throttleMode);
            ApplyVSyncSettings(throttleMode);
        }

        /// <summary>
        /// Ignores throttleMode and copies the profile's physics step and frame-delta cap into
        /// Unity's Time.
        /// </summary>
        public void ApplyTimeSettings(QualityManager.EThrottleMode throttleMode)
        {
            Time.fixedDeltaTime = FixedTimestep;
            Time.maximumDeltaTime = MaximumAllowedTimeStep;
        }

        public void ApplyVSyncSettings(QualityManager.EThrottleMode throttleMode)
        {
            // FE caps the frame rate at the monitor's refresh rate; the other two pass -1, so
            // pacing is left to vsync and the platform default. Any other mode leaves
            // targetFrameRate as it was.
            switch (throttleMode)
            {
                case QualityManager.EThrottleMode.FE:
                    Application.targetFrameRate = Screen.currentResolution.refreshRate;
                    break;
                case QualityManager.EThrottleMode.VehicleSelection:
                    Application.targetFrameRate = -1; // Use Vsync instead.
                    break;
                case QualityManager.EThrottleMode.Playing:
                    Application.targetFrameRate = -1; // Use Vsync instead.
                    break;
            }

            // Applied for every mode after the frame-rate target; on standalone platforms Unity
            // ignores targetFrameRate while vSyncCount is above zero.
            QualitySettings.vSyncCount = VSyncCount;
        }

        public void ApplyRenderScaleSettings(QualityManager.EThrottleMode throttleMode)
        {

        }
    }
}

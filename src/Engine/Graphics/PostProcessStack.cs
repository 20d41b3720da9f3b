/*
 * Gives a scene object its own bloom, depth of field, white-out, tone-mapping and lens-aberration
 * settings, plus an optional link to a shared asset that holds the anti-aliasing, reflection and
 * ambient-occlusion settings. Awake initialises only the five local settings. GetSettingsForType
 * then resolves a requested setting type to the instance that owns it, checking the local fields
 * first and the shared asset second.
 */
using UnityEngine;

namespace Engine.Graphics
{
    public class PostProcessStack : MonoBehaviour
    {
        public bool m_stackEnabled = false;
        /// <summary>
        /// When this is left null, only the five local setting types can be resolved and the four
        /// shared ones come back as null.
        /// </summary>
        public PostProcessStackGlobal m_globalSettings = null;

        public PostProcessSetting_Bloom Bloom = new PostProcessSetting_Bloom();
        public PostProcessSetting_DepthOfField DepthOfField = new PostProcessSetting_DepthOfField();
        public PostProcessSetting_WhiteOut WhiteOut = new PostProcessSetting_WhiteOut();
        public PostProcessSetting_TonemappingColourGrading ToneMapping = new PostProcessSetting_TonemappingColourGrading();
        public PostProcessSetting_LensAberrations LensAbberations = new PostProcessSetting_LensAberrations();

        private void Awake() 
        {
            Bloom.Initialise();
            DepthOfField.Initialise();
            WhiteOut.Initialise();
            ToneMapping.Initialise();
            LensAbberations.Initialise();
        }

        /// <summary>
        /// Types are matched exactly with ==, so a subclass of a listed setting type, or any
        /// unlisted type, falls through to null.
        /// </summary>
        public PostProcessSetting GetSettingsForType( System.Type type )
        {
            if ( type == typeof( PostProcessSetting_Bloom ) )
            {
                return Bloom;
            }
            if ( type == typeof( PostProcessSetting_DepthOfField ) )
            {
                return DepthOfField;
            }
            if ( type == typeof( PostProcessSetting_WhiteOut ) )
            {
                return WhiteOut;
            }
            if ( type == typeof( PostProcessSetting_TonemappingColourGrading ) )
            {
                return ToneMapping;
            }
            if ( type == typeof( PostProcessSetting_LensAberrations ) )
            {
                return LensAbberations;
            }

            // This check comes after the local types so that they still resolve when no shared
            // asset is assigned.
            if ( m_globalSettings == null )
            {
                return null;
            }

            if ( type == typeof( PostProcessSetting_TemporalAntiAliasing ) )
            {
                return m_globalSettings.TemporalAntiAliasing;
            }
            if ( type == typeof( PostProcessSetting_CTAA ) )
            {
                return m_globalSettings.CTAA;
            }
            if ( type == typeof( PostProcessSetting_ScreenSpaceReflection ) )
            {
                return m_globalSettings.ScreenSpaceReflection;
            }
            if ( type == typeof( PostProcessSetting_ScreenSpaceAmbientOcclusion ) )
            {
                return m_globalSettings.ScreenSpaceAO;
            }

            return null;
        }
    }
}

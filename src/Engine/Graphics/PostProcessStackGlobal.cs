/*
 * An asset that holds the four settings shared between stacks, which
 * PostProcessStack.GetSettingsForType reads through its m_globalSettings reference; its Awake
 * initialises each one when Unity creates or loads the asset.
 */
using UnityEngine;

namespace Engine.Graphics
{
    public class PostProcessStackGlobal : ScriptableObject
    {
        public PostProcessSetting_ScreenSpaceAmbientOcclusion ScreenSpaceAO = new PostProcessSetting_ScreenSpaceAmbientOcclusion();
        public PostProcessSetting_TemporalAntiAliasing TemporalAntiAliasing = new PostProcessSetting_TemporalAntiAliasing();
        public PostProcessSetting_CTAA CTAA = new PostProcessSetting_CTAA();
        public PostProcessSetting_ScreenSpaceReflection ScreenSpaceReflection = new PostProcessSetting_ScreenSpaceReflection();

        /// <summary>
        /// This runs once per asset instance, not per stack, so every stack that points at this
        /// asset sees the same initialised settings.
        /// </summary>
        private void Awake() 
        {
            ScreenSpaceAO.Initialise();
            TemporalAntiAliasing.Initialise();
            CTAA.Initialise();
            ScreenSpaceReflection.Initialise();
        }
    }
}

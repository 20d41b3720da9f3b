using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Lens distortion, chromatic aberration and vignette on the LDR frame, each only when its part
	/// of the setting is enabled. The quality level can forbid the vignette blur and the advanced
	/// vignette.
	/// </summary>
	public class PostProcessEffect_LensAberrations : PostProcessEffect
	{
		private Shader								m_lensShader					= null;
		private Material							m_lensMaterial					= null;

		public PostProcessEffect_LensAberrations()
		{}

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			if (!m_effectSupported)
				return;

			m_lensMaterial = new Material(m_lensShader);
			m_lensMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_lensShader = Shader.Find( "Hidden/CmPostProcess/LensAberrations" );
		}

		protected override bool IsEffectSupported_Extra()
		{
			return (m_lensShader != null && m_lensShader.isSupported);
		}

		public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			if (!base.IsRenderEffectActive(setting, ppQualitySetting, camera))
				return false;

			PostProcessSetting_LensAberrations lens = setting as PostProcessSetting_LensAberrations;
			// Any one of the three parts keeps the effect active, even with the other two off.
			return (lens.Distortion.Enabled || lens.Vignette.Enabled || lens.Chromatic.Enabled);
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessSetting_LensAberrations lens = setting as PostProcessSetting_LensAberrations;
			PostProcessQualitySetting_LensAberrations lensQuality = ppQualitySetting as PostProcessQualitySetting_LensAberrations;

			PostProcessSetting_LensAberrations.DistortionSettings distortion = lens.Distortion;
			m_lensMaterial.SetVector("_DistCenterScale", new Vector4(distortion.CentreX, distortion.CentreY, distortion.AmountX, distortion.AmountY));
			// A disabled distortion sends an amount of 0. y is the reciprocal of the scale: 0.8
			// gives 1.25, and 0 gives float infinity rather than an exception.
			m_lensMaterial.SetVector("_DistAmount", new Vector4(distortion.Enabled ? distortion.Amount : 0.0f, 1.0f / distortion.Scale, 0.0f, 0.0f));

			PostProcessSetting_LensAberrations.ChromaticSettings chromatic = lens.Chromatic;
			// A disabled chromatic aberration sends all zeros; w is 1 for advanced mode.
			m_lensMaterial.SetVector("_ChromaticAberration", chromatic.Enabled ? new Vector4(chromatic.Tangential, chromatic.Axial, chromatic.ContrastDependency, chromatic.AdvancedMode ? 1.0f : 0.0f) : Vector4.zero);

			PostProcessSetting_LensAberrations.VignetteSettings vignette = lens.Vignette;
			// The quality setting can only turn the advanced vignette off, never on.
			bool advanced = vignette.AdvancedMode && !lensQuality.ForceAdvancedVignetteOff;
			// Blur is zeroed when the quality level forbids it, whatever the setting asks.
			float blur = lensQuality.AllowVignetteBlur ? vignette.Blur : 0.0f;
			m_lensMaterial.SetColor("_VignetteColor", vignette.Colour);
			// A disabled vignette sends all zeros here, intensity included.
			m_lensMaterial.SetVector("_Vignette1", vignette.Enabled ? new Vector4(vignette.Intensity, vignette.Smoothness, blur, vignette.Desaturate) : Vector4.zero);
			// These are sent whether or not the vignette is enabled.
			m_lensMaterial.SetVector("_Vignette2", new Vector4(vignette.Radius, vignette.Spread, vignette.Falloff, vignette.Roundness));

			// Pass 0: standard vignette, 1: advanced (radius, spread, falloff, roundness).
			UnityEngine.Graphics.Blit(source, destination, m_lensMaterial, advanced ? 1 : 0);
		}
	}
}

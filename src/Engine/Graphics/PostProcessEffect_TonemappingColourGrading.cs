using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Maps the HDR frame to LDR by the setting's exposure, scaled by the player's brightness
	/// option, and grades it with the setting's lookup texture where the quality level allows.
	/// </summary>
	public class PostProcessEffect_TonemappingColourGrading : PostProcessEffect
	{
		public enum EColourGradingPrecision
		{
			eNormal,
			eHigh,
		}

		/// <summary>
		/// Player brightness, set from the video options; 1 leaves the exposure as it is.
		/// </summary>
		public static float							s_brightnessmultiplier			= 1.0f;

		private Shader								m_tonemappingShader				= null;
		private Material							m_tonemappingMaterial			= null;

		public PostProcessEffect_TonemappingColourGrading()
		{}

		public override bool RequiresHDRSupport()						{ return true; }

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			if (!m_effectSupported)
				return;

			m_tonemappingMaterial = new Material(m_tonemappingShader);
			m_tonemappingMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_tonemappingShader = Shader.Find( "Hidden/CmPostProcess/TonemappingColourGrading" );
		}

		protected override bool IsEffectSupported_Extra()
		{
			return (m_tonemappingShader != null && m_tonemappingShader.isSupported);
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessSetting_TonemappingColourGrading tonemapping = setting as PostProcessSetting_TonemappingColourGrading;
			PostProcessQualitySetting_TonemappingColourGrading tonemappingQuality = ppQualitySetting as PostProcessQualitySetting_TonemappingColourGrading;

			m_tonemappingMaterial.SetFloat("_Exposure", tonemapping.Exposure * s_brightnessmultiplier);

			bool grading = tonemappingQuality.ColorGradingEnabled && tonemapping.ColourGradingLut != null;
			if (grading)
			{
				m_tonemappingMaterial.SetTexture("_LutTex", tonemapping.ColourGradingLut);
				m_tonemappingMaterial.SetFloat("_Dithering", tonemappingQuality.ColourGradingUseDithering ? 1.0f : 0.0f);
			}

			// Pass 0: tonemapping only; 1 and 2 grade with the normal and high precision table.
			int pass = !grading ? 0 : (tonemappingQuality.ColourGradingPrecision == EColourGradingPrecision.eHigh ? 2 : 1);

			UnityEngine.Graphics.Blit(source, destination, m_tonemappingMaterial, pass);
		}
	}
}

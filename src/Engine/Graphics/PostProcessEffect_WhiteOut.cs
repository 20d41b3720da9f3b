/*
 * Full-screen effect that blits the source through a material built from the WhiteOut shader,
 * passing the setting's intensity as _Intensity. It needs no depth, HDR or compute support.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Engine.Graphics
{
	public class PostProcessEffect_WhiteOut : PostProcessEffect
	{
		private Shader								m_whiteOutShader				= null;
		private Material							m_whiteOutMaterial				= null;

		public PostProcessEffect_WhiteOut()
		{}

		public override bool RequiresDepthSupport()						{ return false; }
		public override bool RequiresHDRSupport()						{ return false; }
		public override bool RequiresComputeShaderSupport()				{ return false; }

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			// When unsupported, the material stays null. The manager's EffectSupported checks keep
			// RenderEffect from being reached in that case.
			if (!m_effectSupported)
				return;

			m_whiteOutMaterial = new Material(m_whiteOutShader);
			m_whiteOutMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_whiteOutShader	= Shader.Find( "Hidden/CmPostProcess/WhiteOut" );
		}

		/// <summary>
		/// Reports unsupported when Shader.Find found nothing or the GPU cannot run the shader.
		/// </summary>
		protected override bool IsEffectSupported_Extra()
		{
			if (m_whiteOutShader == null || !m_whiteOutShader.isSupported)
				return false;

			return true;
		}

		public override void Shutdown()
		{
			base.Shutdown();
		}

		public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			if (!base.IsRenderEffectActive(setting, ppQualitySetting, camera))
				return false;			

			return true;
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			// The setting is expected to be a PostProcessSetting_WhiteOut, which the ordering
			// table pairs with this effect.
			PostProcessSetting_WhiteOut ppsWhiteOut = setting as PostProcessSetting_WhiteOut;

    		m_whiteOutMaterial.SetTexture("_Src", source); 
      		m_whiteOutMaterial.SetFloat("_Intensity", ppsWhiteOut.intensity);

			UnityEngine.Graphics.Blit(source, destination, m_whiteOutMaterial, 0);
		}
	}
}

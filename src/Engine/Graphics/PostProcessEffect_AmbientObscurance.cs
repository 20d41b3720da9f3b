/*
 * Renders screen-space ambient obscurance as a post-process. Initialise builds one material from
 * the shader that CreateShaders looks up, and RenderEffect drives that material through several
 * passes. RenderEffect first loads camera projection data and the effect's settings into the
 * material. It then renders a term into a temporary target, at reduced size and scaled back when
 * the quality setting asks for it. It blurs that term for the configured number of iterations and
 * composites it with the source into the destination. Temporary targets come from the manager and
 * are handed back as each one is consumed.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	using Graphics = UnityEngine.Graphics;

	//! PostProcessEffect_AmbientObscurance.
	public class PostProcessEffect_AmbientObscurance : PostProcessEffect
	{
		//! Create a render target to match the size and format of the source RT
		private static readonly PostProcessTemporaryRenderTargetInfo c_matchingSourceInfo = new PostProcessTemporaryRenderTargetInfo(true);
		
		//! Create a half-res render target relative to the source RT
		private static readonly PostProcessTemporaryRenderTargetInfo c_quarterResInfo = new PostProcessTemporaryRenderTargetInfo(true, true, 0.5f, 0.5f);
		
		/// <summary>
		/// Filled by CreateShaders; it is null when Shader.Find finds nothing, and
		/// IsEffectSupported_Extra then reports the effect as unsupported.
		/// </summary>
		private Shader m_ambientObscuranceShader;
		/// <summary>
		/// Built in Initialise only when the effect is supported. RenderEffect writes every shader
		/// input onto this one material, so a value set for one pass is still set for the later
		/// passes.
		/// </summary>
		private Material m_ambientObscuranceMaterial;

		public override bool RequiresDepthSupport() {return false;}
		public override bool RequiresHDRSupport() {return false;}
		public override bool RequiresComputeShaderSupport() {return false;}
		
		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);
			
			if (!m_effectSupported)
			{
				return;
			}
			
			m_ambientObscuranceMaterial = new Material(m_ambientObscuranceShader);
			m_ambientObscuranceMaterial.hideFlags = HideFlags.DontSave;
		}
		
		protected override void CreateShaders()
		{
			m_ambientObscuranceShader = Shader.Find("Hidden/CmPostProcess/ScreenSpaceAmbientObscurance");
		}
		
		protected override bool IsEffectSupported_Extra()
		{
			// A missing shader and a shader the current hardware cannot run both make the effect
			// unsupported.
			if(m_ambientObscuranceShader == null || !m_ambientObscuranceShader.isSupported)
			{
				return false;
			}
			
			return true;
		}
		
		public override void Shutdown()
		{
			base.Shutdown();
		}

		public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			// Generic check.
			if (!base.IsRenderEffectActive(setting, ppQualitySetting, camera))
			{
				return false;
			}
			
			return true;
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessQualitySetting_AmbientObscurance aoQualitySetting = ppQualitySetting as PostProcessQualitySetting_AmbientObscurance;
			PostProcessSetting_AmbientObscurance aoSetting = setting as PostProcessSetting_AmbientObscurance;
			
			// _ProjInfo is built from the projection's x and y scale (P[0], P[5]) and its
			// off-centre terms (P[2], P[6]), using Screen dimensions rather than the source size.
			// For a symmetric projection P[2] and P[6] are 0, so z and w reduce to 1/P[0] and
			// 1/P[5]. With Screen.width 1920 and P[0] 1.0, x is -2/1920.
			Matrix4x4 P = camera.projectionMatrix;
			Matrix4x4 InvP = P.inverse;
			Vector4 projInfo = new Vector4(
				-2.0f / (Screen.width*P[0]),
				-2.0f / (Screen.height*P[5]),
				((1.0f - P[2]) / P[0]),
				((1.0f + P[6]) / P[5]));
			
			m_ambientObscuranceMaterial.SetVector("_ProjInfo", projInfo);
			m_ambientObscuranceMaterial.SetMatrix("_ProjectionInv", InvP);
			
			// Without an ambient obscurance setting, every input falls back to a neutral value: no
			// random-vector texture, and zero radius, intensity and blur distance.
			Texture2D normalTexture = aoSetting != null ? aoSetting.RandomVectorsTexture : null;
			m_ambientObscuranceMaterial.SetTexture("_Rand", normalTexture);
			
			float radius = aoSetting != null ? aoSetting.Radius : 0.0f;
			m_ambientObscuranceMaterial.SetFloat("_Radius", radius);
			// The squared radius is sent alongside the radius; the default radius of 0.2 gives
			// 0.04.
			m_ambientObscuranceMaterial.SetFloat("_Radius2", radius*radius);
			
			float intensity = aoSetting != null ? aoSetting.Intensity : 0.0f;
			m_ambientObscuranceMaterial.SetFloat("_Intensity", intensity);
			
			float blurFilterDistance = aoSetting != null ? aoSetting.BlurFilterDistance : 0.0f;
			m_ambientObscuranceMaterial.SetFloat("_BlurFilterDistance", blurFilterDistance);
			
			PostProcessTemporaryRenderTarget rt;
			// With Downsample set, pass 0 renders into a target at 0.5 of the source width and
			// height; otherwise it renders into a target matching the source.
			if (aoQualitySetting.Downsample)
			{
				rt = Manager.GetTemporaryRenderTarget(c_quarterResInfo, source);
			}
			else
			{
				rt = Manager.GetTemporaryRenderTarget(c_matchingSourceInfo, source);
			}
			Graphics.Blit(source, rt.m_renderTarget, m_ambientObscuranceMaterial, 0);
			
			if (aoQualitySetting.Downsample)
			{
				PostProcessTemporaryRenderTarget rt2 = Manager.GetTemporaryRenderTarget(c_matchingSourceInfo, source);
				// Pass 4 brings the reduced-size result back into a source-sized target, so the
				// blur and the composite below always work at full size.
				Graphics.Blit(rt.m_renderTarget, rt2.m_renderTarget, m_ambientObscuranceMaterial, 4);
				Manager.ReleaseTemporaryRenderTarget(ref rt);
				rt = rt2;
				
				rt2.m_renderTarget = null; // Prevent the release of this render target with the above swap.
			}
			
			// Each iteration runs pass 1 twice, first with _Axis (1,0) and then with (0,1). Each
			// run writes a fresh target and releases the one it read. BlurIterations of 0 skips
			// blurring, and the default of 1 gives two blits.
			for (int i=0; i<aoQualitySetting.BlurIterations; ++i)
			{
				// Horizontal
				m_ambientObscuranceMaterial.SetVector("_Axis", new Vector2(1.0f, 0.0f));
				PostProcessTemporaryRenderTarget rt2 = Manager.GetTemporaryRenderTarget(c_matchingSourceInfo, source);
				
				Graphics.Blit(rt.m_renderTarget, rt2.m_renderTarget, m_ambientObscuranceMaterial, 1);
				
				Manager.ReleaseTemporaryRenderTarget(ref rt);
				rt = rt2;
				
				rt2.m_renderTarget = null; // Prevent the release of this render target with the above swap.
				
				// Vertical
				m_ambientObscuranceMaterial.SetVector("_Axis", new Vector2(0.0f, 1.0f));
				rt2 = Manager.GetTemporaryRenderTarget(c_matchingSourceInfo, source);
				
				Graphics.Blit(rt.m_renderTarget, rt2.m_renderTarget, m_ambientObscuranceMaterial, 1);
				
				Manager.ReleaseTemporaryRenderTarget(ref rt);
				rt = rt2;
				
				rt2.m_renderTarget = null; // Prevent the release of this render target with the above swap.
			}
			
			// Pass 2 combines the source with the texture bound here as _AOTex to write the
			// destination, so the binding must precede the blit. rt is released only after the
			// blit has read it.
			m_ambientObscuranceMaterial.SetTexture("_AOTex", rt.m_renderTarget);
			Graphics.Blit(source, destination, m_ambientObscuranceMaterial, 2);
			
			Manager.ReleaseTemporaryRenderTarget(ref rt);
		}
	}
}

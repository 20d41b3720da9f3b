using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Distance and height fog from the depth buffer, coloured by the scene's fog settings.
	/// </summary>
	public class PostProcessEffect_GlobalFog : PostProcessEffect
	{
		private Shader								m_fogShader						= null;
		private Material							m_fogMaterial					= null;

		public PostProcessEffect_GlobalFog()
		{}

		/// <summary>
		/// The fog is computed from scene depth, so the camera must render a depth texture.
		/// </summary>
		public override bool RequiresDepthSupport()						{ return true; }

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			// Without support the material is never made and stays null.
			if (!m_effectSupported)
				return;

			m_fogMaterial = new Material(m_fogShader);
			// DontSave keeps this runtime material out of the scene and out of Unity's
			// unused-asset cleanup.
			m_fogMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_fogShader = Shader.Find( "Hidden/CmPostProcess/GlobalFog" );
		}

		protected override bool IsEffectSupported_Extra()
		{
			return (m_fogShader != null && m_fogShader.isSupported);
		}

		public override DepthTextureMode GetCameraDepthTextureMode( PostProcessQualitySetting ppQualitySetting )
		{
			return DepthTextureMode.Depth;
		}

		public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			if (!base.IsRenderEffectActive(setting, ppQualitySetting, camera))
				return false;

			PostProcessSetting_GlobalFog fog = setting as PostProcessSetting_GlobalFog;
			// Nothing to draw when both kinds of fog are off.
			return (fog.DistanceFog || fog.HeightFog);
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessSetting_GlobalFog fog = setting as PostProcessSetting_GlobalFog;

			// x is the fog plane height, y the camera's height above it (camera at 12, fog at 2
			// gives 10), w half the density.
			m_fogMaterial.SetVector("_HeightParams", new Vector4(fog.Height, camera.transform.position.y - fog.Height, 0.0f, fog.HeightDensity * 0.5f));
			// The start distance is negated after clamping at zero (30 gives -30, -5 gives 0); y
			// is 1 to exclude far pixels, 2 otherwise.
			m_fogMaterial.SetVector("_DistanceParams", new Vector4(-Mathf.Max(fog.StartDistance, 0.0f), fog.ExcludeFarPixels ? 1.0f : 2.0f, 0.0f, 0.0f));
			m_fogMaterial.SetColor("_FogColor", RenderSettings.fogColor);

			// Pass 0: distance and height, 1: distance only, 2: height only.
			int pass = (fog.DistanceFog && fog.HeightFog) ? 0 : (fog.DistanceFog ? 1 : 2);
			m_fogMaterial.SetFloat("_RadialDistance", fog.UseRadialDistance ? 1.0f : 0.0f);

			// The pass index follows the mapping above; IsRenderEffectActive keeps the case with
			// neither fog on from getting here.
			UnityEngine.Graphics.Blit(source, destination, m_fogMaterial, pass);
		}
	}
}

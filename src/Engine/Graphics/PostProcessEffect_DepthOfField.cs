using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Blurs by distance from the focus plane. The focus plane follows the setting's FocusTransform
	/// when OverrideFocusPlaneAtRunTime is on; the quality setting picks the filtering and whether
	/// bokeh shapes are drawn.
	/// </summary>
	public class PostProcessEffect_DepthOfField : PostProcessEffect
	{
		public enum EComplexity
		{
			eNormal,
			eHigh,
			eVeryHigh,
		}

		public enum EApertureShape
		{
			eCircular,
			eHexagonal,
			eOctagonal,
		}

		public enum EFilterQuality
		{
			eNone,
			eNormal,
			eHigh,
		}

		private Shader								m_dofShader						= null;
		private Material							m_dofMaterial					= null;

		public PostProcessEffect_DepthOfField()
		{}

		public override bool RequiresDepthSupport()						{ return true; }
		public override bool RequiresHDRSupport()						{ return true; }

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			if (!m_effectSupported)
				return;

			m_dofMaterial = new Material(m_dofShader);
			m_dofMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_dofShader = Shader.Find( "Hidden/CmPostProcess/DepthOfField" );
		}

		protected override bool IsEffectSupported_Extra()
		{
			return (m_dofShader != null && m_dofShader.isSupported);
		}

		public override DepthTextureMode GetCameraDepthTextureMode( PostProcessQualitySetting ppQualitySetting )
		{
			return DepthTextureMode.Depth;
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessSetting_DepthOfField dof = setting as PostProcessSetting_DepthOfField;
			PostProcessQualitySetting_DepthOfField dofQuality = ppQualitySetting as PostProcessQualitySetting_DepthOfField;

			// Focus plane as a 0..1 fraction of the clip range; the focus transform, when used,
			// replaces the stored value with its depth in front of the camera.
			float focusPlane = dof.FocusPlane;
			if (dof.OverrideFocusPlaneAtRunTime)
			{
				float depth = camera.transform.InverseTransformPoint(dof.FocusTransform.Position).z;
				focusPlane = Mathf.Clamp01((depth - camera.nearClipPlane) / (camera.farClipPlane - camera.nearClipPlane));
			}

			m_dofMaterial.SetVector("_FocusParams", new Vector4(focusPlane, dof.FocusRange, dof.NearPlane, dof.FarPlane));
			m_dofMaterial.SetVector("_BlurParams", new Vector4(dof.NearRadius, dof.FarRadius, dof.NearBoostAmount, dof.FarBoostAmount));
			m_dofMaterial.SetVector("_BoostParams", new Vector4(dof.BoostPoint, dof.FocusStops, dof.VisualiseBlurriness ? 1.0f : 0.0f, (float)dof.Complexity));
			m_dofMaterial.SetVector("_QualityParams", new Vector4((float)dofQuality.MedianFilter,
																	dofQuality.PrefilterBlur ? 1.0f : 0.0f,
																	dofQuality.DilateNearBlur ? 1.0f : 0.0f,
																	dofQuality.PreventHaloing ? 1.0f : 0.0f));

			// Bokeh shapes: the circle is drawn with the hexagonal pattern when the quality level
			// simplifies it, otherwise with the octagonal one.
			bool bokeh = !dofQuality.DisableBokeh;
			bool octagonal = (dof.ApertureShape == EApertureShape.eOctagonal) ||
							 (dof.ApertureShape == EApertureShape.eCircular && !dofQuality.SimplifyCircleApertureBokeh);
			if (bokeh && octagonal)
			{
				for (int i = 0; i < 4; ++i)
					m_dofMaterial.SetVector("_BokehDirection" + i, dof.GetBokehDirection_Octagonal(i));
			}
			else if (bokeh)
			{
				for (int i = 0; i < 3; ++i)
					m_dofMaterial.SetVector("_BokehDirection" + i, dof.GetBokehDirection_Hexagonal(i));
			}

			if (bokeh && dof.UseBokehTexture && dof.BokehTexture != null)
			{
				m_dofMaterial.SetTexture("_BokehTex", dof.BokehTexture);
				m_dofMaterial.SetVector("_BokehTexParams", new Vector4(dof.TextureBokehScale, dof.TextureBokehIntensity, dof.TextureBokehThreshold, dof.TextureBokehSpawnHeuristic));
			}

			// Pass 0: plain blur, 1: hexagonal bokeh, 2: octagonal bokeh; the high quality
			// upsample uses the pass after those three.
			int pass = !bokeh ? 0 : (octagonal ? 2 : 1);
			if (dofQuality.HighQualityUpsampling)
				pass += 3;

			UnityEngine.Graphics.Blit(source, destination, m_dofMaterial, pass);
		}
	}
}

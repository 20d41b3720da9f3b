/*
 * Adds film-style noise and grain by drawing a grid of screen quads, each sampling a random
 * texel-snapped patch of a noise texture. Initialise loads a standard shader and, on hardware with
 * shader level 50 and compute shaders, an SM5 shader, then builds a hidden material for each.
 * RenderEffect sets the shared material parameters and picks a path. If the quality setting asks
 * for SM5 grain and its material exists, RenderNoiseSM5 runs, driven by the frame count. Otherwise
 * RenderNoise runs with per-channel tiling. When Softness is above zero, noise is drawn into a
 * smaller temporary target and then blended over the source; otherwise it is drawn straight into
 * the destination.
 */
using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessEffect_NoiseAndGrain : PostProcessEffect
	{

		public override bool RequiresDepthSupport ()
		{
			return false;
		}

		public override bool RequiresHDRSupport ()
		{
			return false;
		}

		public override bool RequiresComputeShaderSupport ()
		{
			return false;
		}

		public override void Initialise (PostProcessManager postProcessManager)
		{
			// The base call loads the shaders and sets m_effectSupported, so the materials are
			// built only for supported hardware.
			base.Initialise (postProcessManager);

			if (!m_effectSupported) {
				return;
			}

			if (m_noiseAndGrainShader != null) {
				m_noiseAndGrainMaterial = new Material (m_noiseAndGrainShader);
				// HideAndDontSave keeps the runtime material out of the hierarchy and out of scene
				// saving.
				m_noiseAndGrainMaterial.hideFlags = HideFlags.HideAndDontSave;
			}

			if (m_noiseAndGrainSM5Shader != null) {
				m_noiseAndGrainSM5Material = new Material (m_noiseAndGrainSM5Shader);
				m_noiseAndGrainSM5Material.hideFlags = HideFlags.HideAndDontSave;
			}

		}

		#region Create Shaders
		int m_mainTexId;
		int m_noiseTexId;
		int m_noisePerChannelId;
		int m_midGreyId;
		int m_noiseAmountId;
		int m_noiseTilingPerChannelId;
		int m_DX11NoiseTimeId;

		Shader m_noiseAndGrainShader;
		Shader m_noiseAndGrainSM5Shader;

		Material m_noiseAndGrainMaterial;
		Material m_noiseAndGrainSM5Material;

		/// <summary>
		/// Target size in pixels of each grid quad, and the random UV range used when no noise
		/// texture is set.
		/// </summary>
		const int c_nominalQuadSize = 64;

		protected override void CreateShaders() 
		{
			m_noiseAndGrainShader = Shader.Find ("Hidden/CmPostProcess/NoiseAndGrain");

			// Same condition as SystemSupportsComputeShaders; on other hardware the SM5 shader
			// stays null and no SM5 material is made.
			if (SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders) {
				m_noiseAndGrainSM5Shader = Shader.Find ("Hidden/CmPostProcess/NoiseAndGrainSM5");
			}

			// Property IDs are cached here so the per-frame Set calls avoid string lookups.
			m_mainTexId = Shader.PropertyToID ("_MainTex");
			m_noiseTexId = Shader.PropertyToID ("_NoiseTex");
			m_noisePerChannelId = Shader.PropertyToID ("_NoisePerChannel");
			m_midGreyId = Shader.PropertyToID ("_MidGrey");
			m_noiseAmountId = Shader.PropertyToID ("_NoiseAmount");
			m_noiseTilingPerChannelId = Shader.PropertyToID ("_NoiseTilingPerChannel");
			m_DX11NoiseTimeId = Shader.PropertyToID ("_DX11NoiseTime");

		}
			
		protected override bool IsEffectSupported_Extra ()
		{
			if (m_noiseAndGrainShader == null || !m_noiseAndGrainShader.isSupported) {
				return false;
			}

			// On capable hardware a missing or unsupported SM5 shader rejects the whole effect,
			// not just the SM5 path.
			if (SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders) {
				if (m_noiseAndGrainSM5Shader == null || !m_noiseAndGrainSM5Shader.isSupported) {
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Create Render Passes

		public override void Shutdown ()
		{
			base.Shutdown ();
		}
			
		public override bool IsRenderEffectActive (PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			if (!base.IsRenderEffectActive (setting, ppQualitySetting, camera)) {
				return false;
			}

			return true;
		}

		public override void RenderEffect (PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessQualitySetting_NoiseAndGrain ppNoiseQuality = ppQualitySetting as PostProcessQualitySetting_NoiseAndGrain;
			PostProcessSetting_NoiseAndGrain ppNoiseSetting = setting as PostProcessSetting_NoiseAndGrain;

			// Without a noise-and-grain setting, these fall back to the same defaults the setting
			// class declares.
			bool monochrome = ppNoiseSetting != null ? ppNoiseSetting.Monochrome : true;
			Vector3 intensities = ppNoiseSetting != null ? ppNoiseSetting.Intensities : Vector3.one;
			float middleGrey = ppNoiseSetting != null ? ppNoiseSetting.MiddleGrey : 0.2f;
			float generalIntensity = ppNoiseSetting != null ? ppNoiseSetting.GeneralIntensity : 0.5f;
			float blackIntensity = ppNoiseSetting != null ? ppNoiseSetting.BlackIntensity : 1.0f;
			float whiteIntensity = ppNoiseSetting != null ? ppNoiseSetting.WhiteIntensity : 1.0f;
			float intensityMultiplierModifier = ppNoiseSetting != null ? ppNoiseSetting.IntesityMultiplier : 0.25f;
			Texture2D noiseTexture = ppNoiseSetting != null ? ppNoiseSetting.NoiseTexture : null;

			Material mat = m_noiseAndGrainMaterial;
			// The SM5 material exists only on hardware that passed the shader level and compute
			// check in CreateShaders.
			if (ppNoiseQuality.ShaderModel5Grain && m_noiseAndGrainSM5Material != null) {
				mat = m_noiseAndGrainSM5Material;
			}
			mat.SetTexture (m_noiseTexId, noiseTexture);
			// Monochrome ignores Intensities and weights every channel equally.
			mat.SetVector (m_noisePerChannelId, monochrome ? Vector3.one : intensities);

			// Example: MiddleGrey 0.2 gives (0.2, 1.25, -5), the grey point plus the reciprocals
			// the shader scales with.
			mat.SetVector (m_midGreyId, new Vector3 (middleGrey, 1.0f / (1.0f - middleGrey), -1.0f / middleGrey));
			// Example with the defaults: (0.5, 1, 1) * 0.25 = (0.125, 0.25, 0.25).
			mat.SetVector (m_noiseAmountId, new Vector3 (generalIntensity, blackIntensity, whiteIntensity) * intensityMultiplierModifier);

			float softness = ppNoiseSetting != null ? ppNoiseSetting.Softness : 0.0f;
			// The upper bound of 0.99 keeps the temporary target scale (1 - softness) at least
			// 0.01.
			softness = Mathf.Clamp (softness, 0.0f, 0.99f);

			bool sm3Support = false;
			sm3Support = SystemInfo.graphicsShaderLevel >= 50;

			if (sm3Support && ppNoiseQuality.ShaderModel5Grain && m_noiseAndGrainSM5Material != null) {
				RenderNoiseSM5 (monochrome, softness, noiseTexture, source, destination);
			} else {
				if (noiseTexture) {
					// Repeat wrapping lets quad UVs that start near the texture edge run past it;
					// this changes the shared texture asset itself.
					noiseTexture.wrapMode = TextureWrapMode.Repeat;
					noiseTexture.filterMode = ppNoiseQuality.TextureFilterMode;
				}
				float monoTiling = ppNoiseSetting != null ? ppNoiseSetting.MonochromeTiling : 64.0f;
				Vector3 tiling;
				if (monochrome) {
					// Monochrome uses one tiling value for all three channels.
					tiling = Vector3.one * monoTiling;
				} else {
					tiling = ppNoiseSetting != null ? ppNoiseSetting.Tiling : new Vector3 (64.0f, 64.0f, 64.0f);
				}

				RenderNoise (monochrome, softness, tiling, noiseTexture, source, destination);
			}
		}
			
		private void RenderNoise(bool monochrome, float softness, Vector3 tiling, Texture2D noiseTexture, RenderTexture source, RenderTexture destination)
		{
			// Only the standard path sets tiling; the SM5 path uses the frame count instead.
			m_noiseAndGrainMaterial.SetVector (m_noiseTilingPerChannelId, tiling);

			if (softness > Mathf.Epsilon) {
				// Example: softness 0.5 draws the noise into a target half the source size in each
				// axis, which softens it when the target is blended back.
				PostProcessTemporaryRenderTargetInfo targetInfo = new PostProcessTemporaryRenderTargetInfo (false, true, 1.0f - softness, 1.0f - softness);
				PostProcessTemporaryRenderTarget tempRT = Manager.GetTemporaryRenderTarget (targetInfo, source);
				// Pass 2 draws noise into the temporary target; pass 1 then blends source with
				// that target, bound as _NoiseTex, into the destination.
				DrawNoiseQuadGrid (source, tempRT.m_renderTarget, m_noiseAndGrainMaterial, noiseTexture, 2);
				m_noiseAndGrainMaterial.SetTexture (m_noiseTexId, tempRT.m_renderTarget);
				UnityEngine.Graphics.Blit (source, destination, m_noiseAndGrainMaterial, 1);
				// Released after the blit, so the temporary target is never held across frames.
				Manager.ReleaseTemporaryRenderTarget (ref tempRT);
			} else {
				DrawNoiseQuadGrid (source, destination, m_noiseAndGrainMaterial, noiseTexture, 0);
			}
		}

		private void RenderNoiseSM5(bool monochrome, float softness, Texture2D noiseTexture, RenderTexture source, RenderTexture destination)
		{	
			// The frame count changes the SM5 noise every frame.
			m_noiseAndGrainSM5Material.SetFloat (m_DX11NoiseTimeId, (float)Time.frameCount);

			if (softness > Mathf.Epsilon) {
				PostProcessTemporaryRenderTargetInfo targetInfo = new PostProcessTemporaryRenderTargetInfo (false, true, 1.0f - softness, 1.0f - softness);
				PostProcessTemporaryRenderTarget tempRT = Manager.GetTemporaryRenderTarget (targetInfo, source);
				// Passes 3 and 2 write monochrome or colour noise to the temporary target, and
				// pass 4 composites it.
				DrawNoiseQuadGrid (source, tempRT.m_renderTarget, m_noiseAndGrainSM5Material, noiseTexture, (monochrome ? 3 : 2));
				m_noiseAndGrainSM5Material.SetTexture (m_noiseTexId, tempRT.m_renderTarget);
				UnityEngine.Graphics.Blit (source, destination, m_noiseAndGrainSM5Material, 4);
				Manager.ReleaseTemporaryRenderTarget (ref tempRT);
			} else {
				DrawNoiseQuadGrid (source, destination, m_noiseAndGrainSM5Material, noiseTexture, (monochrome ? 1 : 0) /* MonochromeNoisePassDirectToTarget : NoisePassDirectToTarget */ );
			}
		}
		#endregion

		#region Utils
		private enum EPassId
		{
			NoisePassDirectToTarget,
			TempToDirect,
			NoisePassToTemp
		}

		private void DrawNoiseQuadGrid(RenderTexture source, RenderTexture dest, Material material, Texture2D noiseTexture, int passId)
		{
			// Binds dest as the GL render target for the immediate-mode quads drawn below.
			RenderTexture.active = dest;

			// A 256-wide noise texture gives 256 possible texel-aligned offsets per axis; without
			// a texture, 64 is used.
			float randomRange = noiseTexture != null ? (float)noiseTexture.width : c_nominalQuadSize;
			float oneOverBaseSize = 1.0f * source.width / c_nominalQuadSize;

			material.SetTexture (m_mainTexId, source);
			GL.PushMatrix ();
			GL.LoadOrtho (); // Note: z value of vertices don't make a difference because we are using orthographic camera projection

			// Example: a 1920x1080 source gives oneOverBaseSizeX = 1/30 and squareSizeX ≈ 0.0593,
			// so about 30 by 17 quads, each close to 64x64 pixels.
			float squareSize = (1.0f * source.width) / (1.0f * source.height);
			float oneOverBaseSizeX = 1.0f / oneOverBaseSize;
			float squareSizeX = oneOverBaseSizeX * squareSize;

			// Draw quad grid
			material.SetPass (passId);
			// SetPass must come before GL.Begin so the quads draw with the chosen pass.
			GL.Begin (GL.QUADS);

			// The grid may overshoot 1.0 on the last row or column; those quads extend beyond the
			// viewport.
			for (float x = 0.0f; x < 1.0f; x += oneOverBaseSizeX) {
				for (float y = 0.0f; y < 1.0f; y += squareSizeX) {

					// Use random uv coordinates to sample the noise texture.
					float grainUVX = Random.Range (0.0f, 1.0f);
					float grainUVY = Random.Range (0.0f, 1.0f);

					// Snap the uv coordinates to whole texels.
					grainUVX = (Mathf.Floor (grainUVX * randomRange)) / randomRange;
					grainUVY = (Mathf.Floor (grainUVY * randomRange)) / randomRange;

					// Texel offset
					float randomTexelSize = 1.0f / randomRange;

					// Emit UV coords, with offset applied
					GL.MultiTexCoord2 (0, grainUVX, grainUVY);
					// UV set 0 spans exactly one texel of the noise texture from the snapped
					// offset, while UV set 1 runs 0 to 1 across the quad.
					GL.MultiTexCoord2 (1, 0.0f, 0.0f);
					GL.Vertex3 (x, y, 0.1f);

					GL.MultiTexCoord2 (0, grainUVX + randomTexelSize, grainUVY);
					GL.MultiTexCoord2 (1, 1.0f, 0.0f);
					GL.Vertex3 (x + oneOverBaseSizeX, y, 0.1f);

					GL.MultiTexCoord2 (0, grainUVX + randomTexelSize, grainUVY + randomTexelSize);
					GL.MultiTexCoord2 (1, 1.0f, 1.0f);
					GL.Vertex3 (x + oneOverBaseSizeX, y + squareSizeX, 0.1f);

					GL.MultiTexCoord2 (0, grainUVX, grainUVY + randomTexelSize);
					GL.MultiTexCoord2 (1, 0.0f, 1.0f);
					GL.Vertex3 (x, y + squareSizeX, 0.1f);
				}
			}

			GL.End ();
			// Restores the projection pushed before LoadOrtho.
			GL.PopMatrix ();
		}

		#endregion
	}
}

/*
 * Renders bloom with optional lens flares as a post-process, using four materials built from
 * shaders looked up by name. RenderEffect shrinks the source into a quarter-size target, filters
 * out bright areas and blurs them over several iterations. It can then add a ghosting or a
 * stretched flare before blending the result with the source into the destination. The
 * high-quality setting adds a two-step downsample, accumulates each blur iteration into a separate
 * target and upsamples through a half-size target at the end. The private helpers AddTo,
 * BlendFlares and Vignette write onto existing targets and share materials with RenderEffect, so
 * the order in which material values are set matters.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	using Graphics = UnityEngine.Graphics;

	//! PostProcessEffect_Bloom.
	public class PostProcessEffect_Bloom : PostProcessEffect
	{
		/// <summary>
		/// RenderEffect takes the ghosting path only for eGhosting. eAnamorphic and eCombined share
		/// the stretched-flare path, and eCombined also vignettes the flare and blends the four
		/// flare colours before adding it.
		/// </summary>
		public enum ELensFlareStyle
		{
			eGhosting = 0,
			eAnamorphic,
			eCombined
		}
		
		//! Create a half-res render target relative to the source RT
		private static readonly PostProcessTemporaryRenderTargetInfo c_halfResSourceInfo = new PostProcessTemporaryRenderTargetInfo(true, true, 0.5f, 0.5f);
		
		//! Create a quarter-res render target relative to the source RT
		private static readonly PostProcessTemporaryRenderTargetInfo c_quarterResSourceInfo = new PostProcessTemporaryRenderTargetInfo(true, true, 0.25f, 0.25f);
		
		/// <summary>
		/// Each shader is found by CreateShaders and paired with a material that Initialise builds
		/// and Shutdown destroys.
		/// </summary>
		private Shader m_lensFlareShader;
		private Material m_lensFlareMaterial;
		
		private Shader m_screenBlendShader;
		private Material m_screenBlendMaterial;
		
		private Shader m_blurAndFlaresShader;
		private Material m_blurAndFlaresMaterial;
		
		private Shader m_brightPassFilterShader;
		private Material m_brightPassFilterMaterial;
		
		public override bool RequiresDepthSupport() {return false;}
		public override bool RequiresHDRSupport() {return false;}
		public override bool RequiresComputeShaderSupport() {return false;}
		
		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);
			
			// The materials are created only when base.Initialise leaves m_effectSupported set;
			// otherwise all four stay null.
			if (!m_effectSupported)
			{
				return;
			}
			
			m_lensFlareMaterial = new Material(m_lensFlareShader);
			m_lensFlareMaterial.hideFlags = HideFlags.DontSave;
			
			m_screenBlendMaterial = new Material(m_screenBlendShader);
			m_screenBlendMaterial.hideFlags = HideFlags.DontSave;
			
			m_blurAndFlaresMaterial = new Material(m_blurAndFlaresShader);
			m_blurAndFlaresMaterial.hideFlags = HideFlags.DontSave;
			
			m_brightPassFilterMaterial = new Material(m_brightPassFilterShader);
			m_brightPassFilterMaterial.hideFlags = HideFlags.DontSave;
		}
		
		protected override void CreateShaders()
		{
			m_lensFlareShader = Shader.Find("Hidden/CmPostProcess/LensFlareCreate");
			m_screenBlendShader = Shader.Find("Hidden/CmPostProcess/BlendForBloom");
			m_blurAndFlaresShader = Shader.Find("Hidden/CmPostProcess/BlurAndFlares");
			m_brightPassFilterShader = Shader.Find("Hidden/CmPostProcess/BrightPassFilter");
		}
		
		protected override bool IsEffectSupported_Extra()
		{
			// All four shaders must exist and be supported, so a single missing shader disables
			// the whole effect.
			if(m_lensFlareShader == null || !m_lensFlareShader.isSupported)
			{
				return false;
			}
			
			if(m_screenBlendShader == null || !m_screenBlendShader.isSupported)
			{
				return false;
			}
			
			if(m_blurAndFlaresShader == null || !m_blurAndFlaresShader.isSupported)
			{
				return false;
			}
			
			if(m_brightPassFilterShader == null || !m_brightPassFilterShader.isSupported)
			{
				return false;
			}
			
			return true;
		}
		
		public override void Shutdown()
		{
			// The null checks cover an Initialise that returned early without building materials.
			// Clearing each field afterwards means a repeated Shutdown won't destroy a material
			// twice.
			if (m_brightPassFilterMaterial != null)
			{
				Object.DestroyImmediate(m_brightPassFilterMaterial);
			}
			m_brightPassFilterMaterial = null;
			
			if (m_blurAndFlaresMaterial != null)
			{
				Object.DestroyImmediate(m_blurAndFlaresMaterial);
			}
			m_blurAndFlaresMaterial = null;
			
			if (m_screenBlendMaterial != null)
			{
				Object.DestroyImmediate(m_screenBlendMaterial);
			}
			m_screenBlendMaterial = null;
			
			if (m_lensFlareMaterial != null)
			{
				Object.DestroyImmediate(m_lensFlareMaterial);
			}
			m_lensFlareMaterial = null;
			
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
			PostProcessQualitySetting_Bloom bloomQualitySetting = ppQualitySetting as PostProcessQualitySetting_Bloom;
			PostProcessSetting_Bloom bloomSetting = setting as PostProcessSetting_Bloom;
			
			// This aspect ratio narrows horizontal offsets; a 1920x1080 source gives about 1.78.
			float widthOverHeight = (1.0f * source.width) / (1.0f * source.height);
			// Blur and stretch offsets are scaled by 1/512, so a spread of 2.5 becomes about
			// 0.0049 in texture coordinates.
			float oneOverBaseSize = 1.0f / 512.0f;
			
			// quarterRtA lives for the whole call. It first holds the downsampled image, in high
			// quality later the accumulated blur, and then scratch space for the flares; it is
			// released at the end.
			PostProcessTemporaryRenderTarget quarterRtA = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
			
			// High quality reaches quarter size in steps: pass 2 takes the source to half size,
			// pass 2 again takes that to a quarter-size scratch target, and pass 6 writes into
			// quarterRtA. The fast path runs pass 6 straight from the source.
			if (bloomQualitySetting.HighQualityBloom)
			{
				PostProcessTemporaryRenderTarget halfRtA = Manager.GetTemporaryRenderTarget(c_halfResSourceInfo, source);
				Graphics.Blit(source, halfRtA.m_renderTarget, m_screenBlendMaterial, 2);
				
				PostProcessTemporaryRenderTarget quarterRtB = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
				Graphics.Blit(halfRtA.m_renderTarget, quarterRtB.m_renderTarget, m_screenBlendMaterial, 2);
				
				Graphics.Blit(quarterRtB.m_renderTarget, quarterRtA.m_renderTarget, m_screenBlendMaterial, 6);
				
				Manager.ReleaseTemporaryRenderTarget(ref quarterRtB);
				Manager.ReleaseTemporaryRenderTarget(ref halfRtA);
			}
			else
			{
				Graphics.Blit(source, quarterRtA.m_renderTarget, m_screenBlendMaterial, 6);
			}
			
			
			// Bright-pass filter.
			float threshold = bloomSetting != null ? bloomSetting.BloomThreshold : 0.0f;
			Color thresholdColour = bloomSetting != null ? bloomSetting.BloomThresholdColour : Color.white;
			
			// Color times float scales all four channels, so the default threshold of 0.5 with
			// white gives (0.5, 0.5, 0.5, 0.5). Without a setting the threshold is zero.
			m_brightPassFilterMaterial.SetVector("_Threshhold", threshold * thresholdColour);
			
			PostProcessTemporaryRenderTarget brightRt = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
			// brightRt now holds the filtered quarter-size image that the rest of the method
			// builds on.
			Graphics.Blit(quarterRtA.m_renderTarget, brightRt.m_renderTarget, m_brightPassFilterMaterial, 1);
			
			// Blurred highlights
			{
				float blurSpread = bloomSetting != null ? bloomSetting.SeparableBlurSpread : 0.0f;
				
				for (int i = 0; i < bloomQualitySetting.BloomBlurIterations; i++)
				{
					// The spread grows by a quarter each iteration: with a spread of 2.5,
					// iteration 0 uses 2.5 and iteration 1 uses 3.125, before the 1/512 scale is
					// applied.
					float iterationOffset = (1.0f + (i * 0.25f)) * blurSpread;
					
					// Each direction blurs into a fresh temporary and releases the old brightRt.
					// brightRt therefore always names the latest result, and only one extra target
					// is held at a time.
					PostProcessTemporaryRenderTarget quarterRtTemp = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
					m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(0.0f, iterationOffset * oneOverBaseSize, 0.0f, 0.0f));
					Graphics.Blit(brightRt.m_renderTarget, quarterRtTemp.m_renderTarget, m_blurAndFlaresMaterial, 4);
					Manager.ReleaseTemporaryRenderTarget(ref brightRt);
					
					brightRt = quarterRtTemp;
					
					quarterRtTemp = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
					// The horizontal offset is divided by the aspect ratio. At 16:9 with a spread
					// of 2.5 it is about 0.0027, against 0.0049 vertically.
					m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4((iterationOffset / widthOverHeight) * oneOverBaseSize, 0.0f, 0.0f, 0.0f));
					Graphics.Blit(brightRt.m_renderTarget, quarterRtTemp.m_renderTarget, m_blurAndFlaresMaterial, 4);
					Manager.ReleaseTemporaryRenderTarget(ref brightRt);
					
					brightRt = quarterRtTemp;
					
					// High quality keeps a running sum in quarterRtA. The first iteration clears
					// it and copies the blur in, overwriting the downsampled image; later
					// iterations blend on top with pass 10.
					if (bloomQualitySetting.HighQualityBloom)
					{
						if (i == 0)
						{
							Graphics.SetRenderTarget(quarterRtA.m_renderTarget);
							GL.Clear(false, true, Color.black);
							
							Graphics.Blit(brightRt.m_renderTarget, quarterRtA.m_renderTarget);
						}
						else
						{
							// Pass 10 blends onto the target's existing contents, so Unity is told
							// that keeping those contents is intended.
							quarterRtA.m_renderTarget.MarkRestoreExpected();
							Graphics.Blit(brightRt.m_renderTarget, quarterRtA.m_renderTarget, m_screenBlendMaterial, 10);
						}
					}
				}
			}
			
			// The accumulated sum replaces brightRt's contents via pass 6. With zero blur
			// iterations, quarterRtA still holds the downsampled image from the start, so that
			// image lands in brightRt.
			if (bloomQualitySetting.HighQualityBloom)
			{
				Graphics.SetRenderTarget(brightRt.m_renderTarget);
				GL.Clear(false, true, Color.black);
				
				Graphics.Blit(quarterRtA.m_renderTarget, brightRt.m_renderTarget, m_screenBlendMaterial, 6);
			}
			
			// Lens flare.
			float lensFlareIntensity = bloomSetting != null ? bloomSetting.LensFlareIntensity : 0.0f;
			
			// Flares run only when the quality setting enables them and the intensity exceeds
			// Mathf.Epsilon; the default intensity of 0 skips this block.
			if (bloomQualitySetting.LensFlareIntensityEnabled && lensFlareIntensity > Mathf.Epsilon)
			{
				// quarterRtC is the ping-pong partner for quarterRtA, which can be reused here
				// because its earlier contents have already been read.
				PostProcessTemporaryRenderTarget quarterRtC = Manager.GetTemporaryRenderTarget(c_quarterResSourceInfo, source);
				
				// Without a setting, the fallbacks are the anamorphic style, a zero threshold, no
				// mask and transparent black flare colours.
				ELensFlareStyle lensFlareStyle = bloomSetting != null ? bloomSetting.LensFlareStyle : ELensFlareStyle.eAnamorphic;
				float lensFlareThreshold = bloomSetting != null ? bloomSetting.LensFlareThreshold : 0.0f;
				Texture2D lensFlareVignetteMask = bloomSetting != null ? bloomSetting.LensFlareVignetteMask : null;
				Color flareColourA = bloomSetting != null ? bloomSetting.FlareColourA : Color.clear;
				Color flareColourB = bloomSetting != null ? bloomSetting.FlareColourB : Color.clear;
				Color flareColourC = bloomSetting != null ? bloomSetting.FlareColourC : Color.clear;
				Color flareColourD = bloomSetting != null ? bloomSetting.FlareColourD : Color.clear;
				
				if (lensFlareStyle == ELensFlareStyle.eGhosting)
				{
					// Ghosting thresholds brightRt again with one flat value on all four channels,
					// using pass 0 of the bright-pass material.
					m_brightPassFilterMaterial.SetVector("_Threshhold", new Vector4(lensFlareThreshold, lensFlareThreshold, lensFlareThreshold, lensFlareThreshold));
					Graphics.Blit(brightRt.m_renderTarget, quarterRtC.m_renderTarget, m_brightPassFilterMaterial, 0);
					
					if (bloomQualitySetting.HighQualityBloom)
					{
						// The high-quality blur steps by 1.5 texels: for a quarter-size target 270
						// pixels tall, the vertical offset is 1.5/270, about 0.0056. The vertical
						// pass goes into quarterRtA and the horizontal pass lands back in
						// quarterRtC, and each target is cleared first.
						m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(0.0f, (1.5f / (1.0f * quarterRtA.m_renderTarget.height)), 0.0f, 0.0f));
						Graphics.SetRenderTarget(quarterRtA.m_renderTarget);
						GL.Clear(false, true, Color.black);
						Graphics.Blit(quarterRtC.m_renderTarget, quarterRtA.m_renderTarget, m_blurAndFlaresMaterial, 4);
						
						m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4((1.5f / (1.0f * quarterRtA.m_renderTarget.width)), 0.0f, 0.0f, 0.0f));
						Graphics.SetRenderTarget(quarterRtC.m_renderTarget);
						GL.Clear(false, true, Color.black);
						Graphics.Blit(quarterRtA.m_renderTarget, quarterRtC.m_renderTarget, m_blurAndFlaresMaterial, 4);
					}
					
					// Source and target are the same here, so without a mask this call leaves
					// quarterRtC unchanged.
					Vignette(0.975f, lensFlareVignetteMask, quarterRtC, quarterRtC);
					
					// The ghost flare is blended onto brightRt, so it is carried into the final
					// blend with the source.
					BlendFlares(quarterRtC, brightRt, flareColourA, flareColourB, flareColourC, flareColourD, lensFlareIntensity);
				}
				else // Anamorphic or combined.
				{
					float lensFlareRotation = bloomSetting != null ? bloomSetting.FlareRotation : 0.0f;
					
					// The rotation becomes a unit direction; a rotation of 0 gives (1, 0).
					float flareXRot = 1.0f * Mathf.Cos(lensFlareRotation);
					float flareYRot = 1.0f * Mathf.Sin(lensFlareRotation);
					
					float stretchWidth = bloomSetting != null ? bloomSetting.CinematicStretchWidth : 0.0f;
					// hstretch scales the stretch width by the inverse aspect and by 1/512: a
					// width of 2.5 at 16:9 gives about 0.0027.
					float hstretch = stretchWidth * 1.0f / widthOverHeight * oneOverBaseSize;
					float lensFlareSaturation = bloomSetting != null ? bloomSetting.LensFlareSaturation : 0.0f;
					
					m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(flareXRot, flareYRot, 0.0f, 0.0f));
					m_blurAndFlaresMaterial.SetVector("_Threshhold", new Vector4(lensFlareThreshold, 1.0f, 0.0f, 0.0f));
					// The tint is colour A scaled by its own alpha and by the flare intensity. The
					// default colour A at intensity 1 gives (0.3, 0.3, 0.6, 0.5625).
					m_blurAndFlaresMaterial.SetVector("_TintColor", new Vector4(flareColourA.r, flareColourA.g, flareColourA.b, flareColourA.a) * flareColourA.a * lensFlareIntensity);
					m_blurAndFlaresMaterial.SetFloat("_Saturation", lensFlareSaturation);
					
					// Passes 2 and 3 carry brightRt through quarterRtA into quarterRtC. The three
					// pass-1 steps then alternate between C and A with _StretchWidth at 1x, 2x and
					// 4x the setting, leaving the result in quarterRtA.
					Graphics.Blit(brightRt.m_renderTarget, quarterRtA.m_renderTarget, m_blurAndFlaresMaterial, 2);
					Graphics.Blit(quarterRtA.m_renderTarget, quarterRtC.m_renderTarget, m_blurAndFlaresMaterial, 3);
					
					m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(flareXRot * hstretch, flareYRot * hstretch, 0.0f, 0.0f));
					m_blurAndFlaresMaterial.SetFloat("_StretchWidth", stretchWidth);
					
					Graphics.Blit(quarterRtC.m_renderTarget, quarterRtA.m_renderTarget, m_blurAndFlaresMaterial, 1);
					m_blurAndFlaresMaterial.SetFloat("_StretchWidth", stretchWidth * 2.0f);
					
					Graphics.Blit(quarterRtA.m_renderTarget, quarterRtC.m_renderTarget, m_blurAndFlaresMaterial, 1);
					m_blurAndFlaresMaterial.SetFloat("_StretchWidth", stretchWidth * 4.0f);
					
					Graphics.Blit(quarterRtC.m_renderTarget, quarterRtA.m_renderTarget, m_blurAndFlaresMaterial, 1);
					
					// Each iteration blurs A into C and back with pass 4, at twice the earlier
					// stretch, so the result stays in quarterRtA; zero iterations skip this loop.
					for (int i = 0; i < bloomQualitySetting.CinematicFlareBlurIterations; i++)
					{
						hstretch = stretchWidth * 2.0f / widthOverHeight * oneOverBaseSize;
						
						m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(hstretch * flareXRot, hstretch * flareYRot, 0.0f, 0.0f));
						Graphics.Blit(quarterRtA.m_renderTarget, quarterRtC.m_renderTarget, m_blurAndFlaresMaterial, 4);
						
						m_blurAndFlaresMaterial.SetVector("_Offsets", new Vector4(hstretch * flareXRot, hstretch * flareYRot, 0.0f, 0.0f));
						Graphics.Blit(quarterRtC.m_renderTarget, quarterRtA.m_renderTarget, m_blurAndFlaresMaterial, 4);
					}
					
					// Anamorphic adds quarterRtA straight onto brightRt at intensity 1.
					if (lensFlareStyle == ELensFlareStyle.eAnamorphic)
					{
						AddTo(1.0f, quarterRtA, brightRt);
					}
					else // ELensFlareStyle.eCombined
					{
						// Combined vignettes the stretched flare into quarterRtC, blends the four
						// flare colours from there onto quarterRtA, and then adds quarterRtA onto
						// brightRt.
						Vignette(1.0f, lensFlareVignetteMask, quarterRtA, quarterRtC);
						BlendFlares(quarterRtC, quarterRtA, flareColourA, flareColourB, flareColourC, flareColourD, lensFlareIntensity);
						AddTo(1f, quarterRtA, brightRt);
					}
				}
				
				Manager.ReleaseTemporaryRenderTarget(ref quarterRtC);
			}
			
			// Screen blend with original image
			float bloomIntensity = bloomSetting != null ? bloomSetting.BloomIntensity : 0.0f;
			// Both values are set only after the flare stage, because AddTo and Vignette overwrite
			// _Intensity and _ColorBuffer on this shared material.
			m_screenBlendMaterial.SetFloat("_Intensity", bloomIntensity);
			m_screenBlendMaterial.SetTexture("_ColorBuffer", source);
			
			// High quality copies brightRt up to half size before pass 1 blends it with the
			// source; otherwise pass 1 reads the quarter-size target directly.
			if (bloomQualitySetting.HighQualityBloom)
			{
				PostProcessTemporaryRenderTarget halfRtA = Manager.GetTemporaryRenderTarget(c_halfResSourceInfo, source);
				
				Graphics.Blit(brightRt.m_renderTarget, halfRtA.m_renderTarget);
				Graphics.Blit(halfRtA.m_renderTarget, destination, m_screenBlendMaterial, 1);
				
				Manager.ReleaseTemporaryRenderTarget(ref halfRtA);
			}
			else
			{
				Graphics.Blit(brightRt.m_renderTarget, destination, m_screenBlendMaterial, 1);
			}
			
			// Both long-lived targets are returned only after the final blit has read brightRt.
			Manager.ReleaseTemporaryRenderTarget(ref quarterRtA);
			Manager.ReleaseTemporaryRenderTarget(ref brightRt);
		}
		
		/// <summary>
		/// Blends one target onto another with pass 9 at the given intensity, keeping what the
		/// destination already holds. It leaves _Intensity changed on the shared screen-blend
		/// material.
		/// </summary>
		private void AddTo(float intensity, PostProcessTemporaryRenderTarget from, PostProcessTemporaryRenderTarget to)
		{
			m_screenBlendMaterial.SetFloat("_Intensity", intensity);
			
			to.m_renderTarget.MarkRestoreExpected();
			
			Graphics.Blit(from.m_renderTarget, to.m_renderTarget, m_screenBlendMaterial, 9);
		}
		
		/// <summary>
		/// Scales each of the four colours by the flare intensity, not by their alpha, so the
		/// default colour B at intensity 2 becomes (0.8, 1.6, 1.6, 1.5). It then blits with the
		/// lens-flare material, with no pass index, onto the target's existing contents.
		/// </summary>
		private void BlendFlares(PostProcessTemporaryRenderTarget from, PostProcessTemporaryRenderTarget to, Color flareColourA, Color flareColourB, Color flareColourC, Color flareColourD, float lensFlareIntensity)
		{
			m_lensFlareMaterial.SetVector("colorA", new Vector4(flareColourA.r, flareColourA.g, flareColourA.b, flareColourA.a) * lensFlareIntensity);
			m_lensFlareMaterial.SetVector("colorB", new Vector4(flareColourB.r, flareColourB.g, flareColourB.b, flareColourB.a) * lensFlareIntensity);
			m_lensFlareMaterial.SetVector("colorC", new Vector4(flareColourC.r, flareColourC.g, flareColourC.b, flareColourC.a) * lensFlareIntensity);
			m_lensFlareMaterial.SetVector("colorD", new Vector4(flareColourD.r, flareColourD.g, flareColourD.b, flareColourD.a) * lensFlareIntensity);
			
			to.m_renderTarget.MarkRestoreExpected();
			Graphics.Blit(from.m_renderTarget, to.m_renderTarget, m_lensFlareMaterial);
		}
		
		/// <summary>
		/// With a mask, it binds the mask as _ColorBuffer and renders pass 7 in place, with a null
		/// source, when both targets match, or pass 3 when they differ. Without a mask it clears
		/// and copies between distinct targets, and does nothing when they match.
		/// </summary>
		private void Vignette(float amount, Texture2D lensFlareVignetteMask, PostProcessTemporaryRenderTarget from, PostProcessTemporaryRenderTarget to)
		{
			bool mutualRenderTargets = from.m_renderTarget == to.m_renderTarget;
			
			// This is Unity's object truth test, which is false when no mask is assigned.
			if(lensFlareVignetteMask)
			{
				m_screenBlendMaterial.SetTexture("_ColorBuffer", lensFlareVignetteMask);
				
				to.m_renderTarget.MarkRestoreExpected();
				Graphics.Blit(mutualRenderTargets ? null : from.m_renderTarget, to.m_renderTarget, m_screenBlendMaterial, mutualRenderTargets ? 7 : 3);
			}
			else if (!mutualRenderTargets)
			{
				Graphics.SetRenderTarget(to.m_renderTarget);
				GL.Clear(false, true, Color.black);
				
				Graphics.Blit(from.m_renderTarget, to.m_renderTarget);
			}
		}
	}
}

/*
 * Runs the staged post-process pipeline for cameras. Initialise creates one effect instance per
 * ordering-table entry for each of the two stages and publishes itself as the static instance. The
 * per-camera hooks then walk a stage's effects in table order, skipping null placeholders and
 * effects lacking support or a quality setting. OnCameraPreRender also builds each camera's depth
 * texture mode, carrying the pre-transparent result over to the post-transparent call through a
 * small list. RenderEffects chains active effects through two pooled temporary targets so only the
 * last writes to the real destination, then releases both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessManager : GameModule
	{
		/// <summary>
		/// Two slots are enough because a middle effect reads only the previous output and writes
		/// into the other slot.
		/// </summary>
		private const int							c_cachedPPTempCount									= 2;
		private const int							c_maxSimultaneousExpectedCamera						= 8;

		/// <summary>
		/// Depth texture mode gathered for a camera in the pre-transparent stage, held until that
		/// camera's post-transparent call.
		/// </summary>
		struct CameraWithDepthTextureMode
		{
			public Camera														m_camera;
			public DepthTextureMode												m_depthTextureMode;

			public CameraWithDepthTextureMode(Camera camera, DepthTextureMode depthTextureMode)
			{
				m_camera													= camera;
				m_depthTextureMode											= depthTextureMode;
			}
		};

		static PostProcessManager					s_instance											= null;

		int											m_screenWidth;
		int											m_screenHeight;
		Rect										m_fullScreenViewport;

		/// <summary>
		/// Indexed by (int)EStage. Each list has one entry per ordering-table index, null where the
		/// type is not a PostProcessEffect.
		/// </summary>
		List<PostProcessEffect>[]					m_postProcessEffects								= new List<PostProcessEffect>[2];
		
		PostProcessTemporaryRenderTargetInfo		m_cachedPPTempRenderTargetInfo						= new PostProcessTemporaryRenderTargetInfo(true);
		PostProcessTemporaryRenderTarget[]			m_cachedPPTempRenderTarget							= new PostProcessTemporaryRenderTarget[c_cachedPPTempCount];

		List<CameraWithDepthTextureMode>			m_cameraWithDepthTextureModeTempStore				= new List<CameraWithDepthTextureMode>(c_maxSimultaneousExpectedCamera);

		public static PostProcessManager Instance()
		{
			return s_instance;
		}

		/// <summary>
		/// Always false, so the AllDisabled tests in the camera hooks never skip a stage by
		/// themselves.
		/// </summary>
		public static bool AllDisabled
		{
			get { return false; }
		}

		/// <summary>
		/// Must run before any camera hook, since the per-stage lists are created here and the
		/// hooks index them directly.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();

			s_instance												= this;

			for (int stageIndex = 0; stageIndex < m_postProcessEffects.Length; ++stageIndex)
			{
				m_postProcessEffects[stageIndex]					= new List<PostProcessEffect>();

				EStage effectStage									= (EStage)stageIndex;

				int effectCount										= PostProcessOrdering.GetStageEffectCount(effectStage);
				for (int effectOrderIndex = 0; effectOrderIndex < effectCount; ++effectOrderIndex)
				{
					CreatePostProcessEffect(effectStage, PostProcessOrdering.GetStageEffectTypeByIndex(effectStage, effectOrderIndex));
				}
			}

			// The screen size is stored alongside so RenderEffects can detect a resize and
			// recompute this viewport.
			m_fullScreenViewport									= CameraManager.CalculateFullScreenViewport();
			
			m_screenWidth											= Screen.width;
			m_screenHeight											= Screen.height;
		}

		public void OnEditorShutdown()
		{
			OnGameManagerDestroy();
		}
			
		/// <summary>
		/// Shuts down every non-null effect and clears the instance. A list that was never created,
		/// as before Initialise, is skipped.
		/// </summary>
		public override void OnGameManagerDestroy()
		{  
			for (int stageIndex = 0; stageIndex < m_postProcessEffects.Length; ++stageIndex)
			{
				List<PostProcessEffect> currentList					= m_postProcessEffects[stageIndex];

				if (currentList != null)
				{
					int listCount									= currentList.Count;
					for (int effectIndex = 0; effectIndex < listCount; ++effectIndex)
					{
						if (currentList[effectIndex] != null)
						{
							currentList[effectIndex].Shutdown();
						}
					}
				}
			}

			s_instance												= null;
		}

		/// <summary>
		/// Width and height are computed only for source-relative targets, as a fraction of the
		/// source texture, or of the main display's rendering size when source is null. For
		/// example, a 1920x1080 source with m_width and m_height of 0.5 gives 960x540 after
		/// flooring.
		/// </summary>
		public PostProcessTemporaryRenderTarget GetTemporaryRenderTarget(PostProcessTemporaryRenderTargetInfo targetInfo, RenderTexture sourceInfo)
		{
			int width												= 0;
			int height												= 0;

			if (targetInfo.m_isSourceRelativeSize)
			{
				if (sourceInfo == null)
				{
					width											= Mathf.FloorToInt(Display.main.renderingWidth * targetInfo.m_width);
					height											= Mathf.FloorToInt(Display.main.renderingHeight * targetInfo.m_height);
				}
				else
				{
					width											= Mathf.FloorToInt(sourceInfo.width * targetInfo.m_width);
					height											= Mathf.FloorToInt(sourceInfo.height * targetInfo.m_height);
				}
			}

			RenderTextureFormat format								= RenderTextureFormat.ARGB32;

			// With m_isSourceFormat the target copies the source's format, falling back to
			// RenderTextureFormat.Default with no source; otherwise the info's own format is used.
			if (targetInfo.m_isSourceFormat)
			{
				if (sourceInfo == null)
				{
					format											= RenderTextureFormat.Default;
				}
				else
				{
					format											= sourceInfo.format;
				}
			}
			else
			{
				format												= targetInfo.m_format;
			}
			
			RenderTexture renderTargetTexture						= RenderTexture.GetTemporary(	width, 
																									height, 
																									targetInfo.m_depthBuffer,
																									format,
																									targetInfo.m_readWriteMode);

			renderTargetTexture.filterMode							= targetInfo.m_filterMode;
			// Clamp keeps samples past the edge on the border texels instead of wrapping to the
			// opposite side.
			renderTargetTexture.wrapMode							= TextureWrapMode.Clamp;
			renderTargetTexture.name								= "PostProcessTemporaryRenderTexture";

			PostProcessTemporaryRenderTarget temporaryTarget		= new PostProcessTemporaryRenderTarget();
			temporaryTarget.m_targetInfo							= targetInfo;
			temporaryTarget.m_renderTarget							= renderTargetTexture;

			return temporaryTarget;
		}

		/// <summary>
		/// Takes the target by reference so the caller's slot ends with m_renderTarget set to null,
		/// which RenderEffects checks to know a slot needs a new texture. On an already empty slot
		/// it only sets null again.
		/// </summary>
		public void ReleaseTemporaryRenderTarget(ref PostProcessTemporaryRenderTarget temporaryTarget)
		{
			if (temporaryTarget.m_renderTarget != null)
			{
				RenderTexture.ReleaseTemporary(temporaryTarget.m_renderTarget);
			}

			temporaryTarget.m_renderTarget							= null;
		}
			
		/// <summary>
		/// Loops to the ordering-table count for the stage, which matches the list length built in
		/// Initialise.
		/// </summary>
		public void OnCameraDestroy(EStage effectStage, Camera camera)
		{
			int effectCount											= PostProcessOrdering.GetStageEffectCount(effectStage);

			for (int i = 0; i < effectCount; ++i)
			{
				PostProcessEffect effect							= m_postProcessEffects[(int)effectStage][i];
				// Null placeholders are skipped, as in the other per-stage loops.
				if (effect != null)
				{
					effect.OnCameraDestroy(camera);
				}
			}
		}

		/// <summary>
		/// An effect gets its pre-cull call only when it exists and is supported, its quality
		/// setting is enabled, and the stack holds an enabled setting of its type.
		/// </summary>
		public void OnCameraPreCull(EStage effectStage, PostProcessStack ppStack, QualityProfile qualityProfile, Camera camera)
		{
			int effectCount												= PostProcessOrdering.GetStageEffectCount(effectStage);

			// Forcing the count to 0 skips the loop, which also keeps a null qualityProfile from
			// being dereferenced.
			if (AllDisabled == true ||
				ppStack.m_stackEnabled == false ||
				qualityProfile == null)
			{
				effectCount												= 0;
			}

			for (int effectOrderIndex = 0; effectOrderIndex < effectCount; ++effectOrderIndex)
			{
				PostProcessEffect effect									= m_postProcessEffects[(int)effectStage][effectOrderIndex];

				System.Type	effectSettingType								= PostProcessOrdering.GetStageSettingTypeByIndex(effectStage, effectOrderIndex);
				
				PostProcessQualitySetting	ppQualitySetting				= qualityProfile.GetPostProcessQualitySetting(effectSettingType);

				if (	effect != null &&
						ppQualitySetting != null &&
						effect.EffectSupported == true &&
						ppQualitySetting.Enabled == true	)
				{
					PostProcessSetting	setting								= ppStack.GetSettingsForType(effectSettingType);

					if (	setting != null &&
							setting.m_settingEnabled == true)
					{
						effect.OnCameraPreCull(camera, setting, ppQualitySetting);
					}
				}
			}
		}

		public void OnCameraPreRender(EStage effectStage, PostProcessStack ppStack, QualityProfile qualityProfile, Camera camera)
		{
			int effectCount												= PostProcessOrdering.GetStageEffectCount(effectStage);

			if (AllDisabled == true ||
				ppStack.m_stackEnabled == false ||
				qualityProfile == null)
			{
				effectCount												= 0;
			}

			// The count on entry is used below to decide whether the store is full before adding.
			int prevCamCount											= m_cameraWithDepthTextureModeTempStore.Count;
			DepthTextureMode currentCamDepthTextureMode1				= 0;

			// The post-transparent call picks up the mode saved for this camera by its
			// pre-transparent call and removes that entry; only the first match is used.
			if( effectStage == EStage.ePostTransparent)
			{
				for(int camIndex = 0; camIndex < prevCamCount; ++camIndex)
				{
					if(m_cameraWithDepthTextureModeTempStore[camIndex].m_camera == camera)
					{
						currentCamDepthTextureMode1			       		|= m_cameraWithDepthTextureModeTempStore[camIndex].m_depthTextureMode;
						m_cameraWithDepthTextureModeTempStore.RemoveAt(camIndex);
						break;
					}
				}
			}

			for (int effectOrderIndex = 0; effectOrderIndex < effectCount; ++effectOrderIndex)
			{
				PostProcessEffect effect									= m_postProcessEffects[(int)effectStage][effectOrderIndex];

				System.Type	effectSettingType								= PostProcessOrdering.GetStageSettingTypeByIndex(effectStage, effectOrderIndex);
				
				PostProcessQualitySetting	ppQualitySetting				= qualityProfile.GetPostProcessQualitySetting(effectSettingType);

				if (	effect != null &&
						ppQualitySetting != null)
				{
					// Depth mode is OR-ed in before the EffectSupported check, and this line does
					// not test Enabled. For example, one effect asking for Depth and another for
					// DepthNormals gives Depth | DepthNormals.
					currentCamDepthTextureMode1						|= effect.GetCameraDepthTextureMode(ppQualitySetting);

					if (effect.EffectSupported == true)
					{
						effect.OnCameraPreRender(camera, ppStack.GetSettingsForType(effectSettingType), ppQualitySetting);
					}
				}
			}

			// The pre-transparent stage only stores its result for the later stage, while any
			// other stage writes the combined mode to the camera.
			if(effectStage == EStage.ePreTransparent)
			{
				// Doubles capacity when full; for example, 8 stored cameras grow the store to 16
				// before this Add.
				if (prevCamCount == m_cameraWithDepthTextureModeTempStore.Capacity )
					m_cameraWithDepthTextureModeTempStore.Capacity			= 2 * m_cameraWithDepthTextureModeTempStore.Capacity;

				m_cameraWithDepthTextureModeTempStore.Add(new CameraWithDepthTextureMode(camera, currentCamDepthTextureMode1));
			}
			else
			{
				camera.depthTextureMode = currentCamDepthTextureMode1;
			}
		}

		/// <summary>
		/// Uses the same gate as pre-cull, except the stack setting is passed on without a null or
		/// enabled check.
		/// </summary>
		public void OnCameraPostRender(EStage effectStage, PostProcessStack ppStack, QualityProfile qualityProfile, Camera camera, VFXCameraAttachment vfxAttachment)
		{
			int effectCount												= PostProcessOrdering.GetStageEffectCount(effectStage);

			if (AllDisabled == true ||
				ppStack.m_stackEnabled == false ||
				qualityProfile == null)
			{
				effectCount												= 0;
			}

			for (int effectOrderIndex = 0; effectOrderIndex < effectCount; ++effectOrderIndex)
			{
				PostProcessEffect effect									= m_postProcessEffects[(int)effectStage][effectOrderIndex];

				System.Type	effectSettingType								= PostProcessOrdering.GetStageSettingTypeByIndex(effectStage, effectOrderIndex);
				
				PostProcessQualitySetting	ppQualitySetting				= qualityProfile.GetPostProcessQualitySetting(effectSettingType);
					
				if (	effect != null &&
						effect.EffectSupported == true &&
						ppQualitySetting != null &&
						ppQualitySetting.Enabled == true)
				{
					effect.OnCameraPostRender(camera, ppStack.GetSettingsForType(effectSettingType), ppQualitySetting, vfxAttachment);
				}
			}
		}

		/// <summary>
		/// Makes two passes over the stage. The first counts effects that are supported and
		/// quality-enabled, have a setting and report IsRenderEffectActive. The second renders
		/// them, so each one knows whether it is first, middle or last.
		/// </summary>
		public void RenderEffects(EStage effectStage, PostProcessStack ppStack, QualityProfile qualityProfile, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			if (AllDisabled == true ||
				ppStack.m_stackEnabled == false ||
				qualityProfile == null)
			{
				OnNoRenderEffectFallback(source, destination);
				return;
			}

			// First count the effects active in this stage
			int totalEffectCount										= PostProcessOrdering.GetStageEffectCount(effectStage);
			int cached_numActive										= 0;
			for (int effectOrderIndex = 0; effectOrderIndex < totalEffectCount; ++effectOrderIndex)
			{
				PostProcessEffect effect									= m_postProcessEffects[(int)effectStage][effectOrderIndex];

				System.Type	effectSettingType								= PostProcessOrdering.GetStageSettingTypeByIndex(effectStage, effectOrderIndex);
				
				PostProcessQualitySetting	ppQualitySetting				= qualityProfile.GetPostProcessQualitySetting(effectSettingType);

				if (	effect != null &&
						effect.EffectSupported == true &&
						ppQualitySetting != null &&
						ppQualitySetting.Enabled == true)
				{
					PostProcessSetting ppSettings								= ppStack.GetSettingsForType(effectSettingType);

					if( ppSettings != null &&
						effect.IsRenderEffectActive(ppSettings, ppQualitySetting, camera) == true)
					{
						++cached_numActive;
					}
				}
			}

			if(cached_numActive == 0 ) // No active effects, pass the image straight through
			{
				OnNoRenderEffectFallback(source, destination);
				return;
			}

			// With three active effects, the first writes source into slot 0. The second reads
			// slot 0, writes slot 1 and swaps the indices, and the third reads slot 1 and writes
			// destination. With one active effect the last-effect branch wins and it renders
			// source straight to destination.
			int active_numb												= 0;
			RenderTexture effectSource									= source;
			RenderTexture effectDestination								= null;
			EFormatMapping previousFormatMapping						= EFormatMapping.eUndefined;
			int currentTempIndex										= 0;
			int nextTempIndex											= 1;

			for (int effectOrderIndex = 0; effectOrderIndex < totalEffectCount; ++effectOrderIndex)
			{
				PostProcessEffect effect									= m_postProcessEffects[(int)effectStage][effectOrderIndex];

				System.Type	effectSettingType								= PostProcessOrdering.GetStageSettingTypeByIndex(effectStage, effectOrderIndex);
			
				PostProcessQualitySetting	ppQualitySetting				= qualityProfile.GetPostProcessQualitySetting(effectSettingType);

				if (	effect != null &&
						effect.EffectSupported == true &&
						ppQualitySetting != null &&
						ppQualitySetting.Enabled == true)
				{
					EFormatMapping	effectFormatMapping						= PostProcessOrdering.GetStageEffectFormatMappingByIndex(effectStage, effectOrderIndex);

					PostProcessSetting ppSettings								= ppStack.GetSettingsForType(effectSettingType);

					if( ppSettings != null &&
						effect.IsRenderEffectActive( ppSettings, ppQualitySetting, camera) == true )
					{
						bool forceCameraRectToScreenSize = false;
						// Saved so the rect can be restored after the last effect renders with the
						// full-screen viewport.
						Rect cameraRectOld								= camera.rect;

						// Inherit input from the previous effect
						if(active_numb > 0)
						{
							effectSource								= effectDestination;
						}

						if( active_numb == cached_numActive - 1) // Last effect outputs to the final destination
						{
							effectDestination							= destination;

							// Avoids lens effects creating black bars
							forceCameraRectToScreenSize					= true;

							// Refresh the viewport if the screen size has changed
							if(m_screenWidth != Screen.width || m_screenHeight != Screen.height)
							{
								m_fullScreenViewport					= CameraManager.CalculateFullScreenViewport();
								m_screenWidth							= Screen.width;
								m_screenHeight							= Screen.height;
							}

							camera.rect									= m_fullScreenViewport;
						}
						else if (active_numb == 0) // First effect renders into a new temporary target
						{
							// Only an HDR-to-HDR first effect asks for an HDR temporary target.
							bool forceHDR				      			= effectFormatMapping == EFormatMapping.eHDRtoHDR;
						
							m_cachedPPTempRenderTargetInfo				= new PostProcessTemporaryRenderTargetInfo(forceHDR);

							m_cachedPPTempRenderTarget[currentTempIndex]	= GetTemporaryRenderTarget(m_cachedPPTempRenderTargetInfo, source);
							effectDestination							= m_cachedPPTempRenderTarget[currentTempIndex].m_renderTarget;
						}
						else // Middle effects alternate between the cached temporary targets
						{
							// A matching mapping reuses the slot if it still holds a texture. A
							// different mapping always releases it and allocates a target built
							// with forceHDR false.
							if(effectFormatMapping == previousFormatMapping)
							{
								if(m_cachedPPTempRenderTarget[nextTempIndex].m_renderTarget == null)
								{
									bool forceHDR =  effectFormatMapping == EFormatMapping.eHDRtoHDR;
									m_cachedPPTempRenderTargetInfo						= new PostProcessTemporaryRenderTargetInfo(forceHDR);
									m_cachedPPTempRenderTarget[nextTempIndex]			= GetTemporaryRenderTarget(m_cachedPPTempRenderTargetInfo, source);
								}
							}
							else
							{
								ReleaseTemporaryRenderTarget(ref m_cachedPPTempRenderTarget[nextTempIndex]);

								m_cachedPPTempRenderTargetInfo							= new PostProcessTemporaryRenderTargetInfo(false);
								
								m_cachedPPTempRenderTarget[nextTempIndex]				= GetTemporaryRenderTarget(m_cachedPPTempRenderTargetInfo, source);
							}

							effectDestination											= m_cachedPPTempRenderTarget[nextTempIndex].m_renderTarget;

							// Swapping makes this output the next effect's source slot and frees
							// the other slot for the next write.
							GenericUtils.Swap<int>(ref currentTempIndex, ref nextTempIndex);
						}

						effect.RenderEffect( ppSettings, ppQualitySetting, camera, vfxAttachment, effectSource, effectDestination );

						++active_numb;

						// Updated only for rendered effects, so a skipped effect does not count as
						// a format change.
						previousFormatMapping					= effectFormatMapping;

						if (forceCameraRectToScreenSize == true)
						{
							camera.rect							= cameraRectOld;
						}
					}
				}
			}

			// Release all cached temporary targets
			for (int tempIndex = 0; tempIndex < c_cachedPPTempCount; ++tempIndex)
			{
				ReleaseTemporaryRenderTarget(ref m_cachedPPTempRenderTarget[tempIndex]);
			}
		}

		/// <summary>
		/// Copies source to destination unchanged when no effect renders in the stage.
		/// </summary>
		void OnNoRenderEffectFallback( RenderTexture source, RenderTexture destination)
		{
			UnityEngine.Graphics.Blit(source, destination);
		}

		/// <summary>
		/// A type that is not a PostProcessEffect, including null, gets a null entry so list
		/// indices keep matching the ordering table. Real effects are created through their
		/// parameterless constructor and initialised with this manager before being added.
		/// </summary>
		void CreatePostProcessEffect(EStage effectStage, System.Type effectType)
		{
			if (!typeof(PostProcessEffect).IsAssignableFrom(effectType))
			{
				m_postProcessEffects[(int)effectStage].Add(null);

				return;
			}

			PostProcessEffect newEffect					= (System.Activator.CreateInstance(effectType) as PostProcessEffect);
			newEffect.Initialise(this);

			m_postProcessEffects[(int)effectStage].Add(newEffect);
		}
	}
}

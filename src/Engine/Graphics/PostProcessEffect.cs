/*
 * Base class for post-process effects: Initialise stores the manager, loads the subclass's
 * shaders, decides once whether the hardware supports the effect, and then builds the per-camera
 * cache lists. The support check runs after CreateShaders so that IsEffectSupported_Extra can
 * inspect the shaders just loaded. Before each camera renders, OnCameraPreRender uses the
 * command-buffer cache list to create, rebuild and update that camera's buffer, or to destroy it
 * when the effect is off. OnCameraDestroy and Shutdown empty the same shared cache lists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine.Graphics
{
	// Abstract base class for the PostProcess effects. Handles the loading of shaders and creation of
	// materials. It also provides functionality for graceful shutdown of the effect, releasing its resources.
	public abstract class PostProcessEffect
	{		
		/// <summary>
		/// False until Initialise runs; it is then set once from IsEffectSupported and gates
		/// rendering and command-buffer creation.
		/// </summary>
		protected bool m_effectSupported;	
		private PostProcessManager m_postProcessManager;

		/// <summary>
		/// Called last in IsEffectSupported, after CreateShaders, so subclasses can reject hardware
		/// on which their loaded shaders do not run.
		/// </summary>
		protected abstract bool IsEffectSupported_Extra ();
		protected abstract void CreateShaders ();
		public abstract void RenderEffect (PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination);

		public bool EffectSupported
		{
			get
			{
				return m_effectSupported;
			}
		}


		protected PostProcessManager Manager
		{
			get
			{
				return m_postProcessManager;
			}
		}

		protected List<PostProcessEffectCacheList> ImmediateCache { get { return m_immediateCache; } }

		/// <summary>
		/// One list per cache type; CreateEffectCaches fills it and Shutdown empties it, so lookups
		/// by CacheType find nothing after shutdown.
		/// </summary>
		private List<PostProcessEffectCacheList> m_immediateCache = new List<PostProcessEffectCacheList> ();

		protected PostProcessEffect ()
		{

		}

		/// <summary>
		/// Each Requires* override that returns true adds the matching SystemSupports* check to
		/// IsEffectSupported.
		/// </summary>
		public virtual bool RequiresDepthSupport()
		{
			return false;
		}

		public virtual bool RequiresHDRSupport()
		{
			return false;
		}

		public virtual bool RequiresComputeShaderSupport()
		{
			return false;
		}

		public virtual bool RequiresMotionVectorsSupport()
		{
			return false;
		}

		public virtual bool RequiresCameraDepth()
		{
			return false;
		}

		/// <summary>
		/// Checks run in order and the first unmet requirement returns false; only if all pass does
		/// the subclass's own test decide.
		/// </summary>
		private bool IsEffectSupported ()
		{
			if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
			{
				return false;
			}

			if (RequiresDepthSupport () && !SystemSupportsDepth()) {
				return false;
			}

			if (RequiresHDRSupport () && !SystemSupportsHDR()) {
				return false;
			}

			if (RequiresComputeShaderSupport () && !SystemSupportsComputeShaders()) {
				return false;
			}

			if (RequiresMotionVectorsSupport () && !SystemSupportsMotionVectors()) {
				return false;
			}

			return IsEffectSupported_Extra ();
		}

		public static bool SystemSupportsDepth()
		{
			return SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.Depth);
		}

		public static bool SystemSupportsHDR()
		{
			return SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGBHalf);
		}

		public static bool SystemSupportsComputeShaders()
		{
			// Needs shader level 50 or above as well as compute shader support.
			return (SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders);
		}

		public static bool SystemSupportsMotionVectors()
		{
			return SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RGHalf);
		}

		#region RenderPipeline
		/// <summary>
		/// With the default false, OnCameraPreRender destroys any command buffer a camera already
		/// has.
		/// </summary>
		protected virtual bool IsUsingCommandBuffers(Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting) {
			return false;
		}
		#endregion

		/// <summary>
		/// Order matters: the support flag depends on the shaders created just before, and caches
		/// are built last.
		/// </summary>
		public virtual void Initialise(PostProcessManager postProcessManager)
		{
			m_postProcessManager = postProcessManager;
			CreateShaders ();
			m_effectSupported = IsEffectSupported ();
			CreateEffectCaches ();
		}

		public virtual void Shutdown()
		{
			// Clears each per-type list before clearing the outer list.
			for (int i=0, imax=m_immediateCache.Count; i<imax; ++i) {
				m_immediateCache [i].Clear ();
			}
			m_immediateCache.Clear ();
		}

		public virtual DepthTextureMode GetCameraDepthTextureMode( PostProcessQualitySetting ppQualitySetting )
		{
			return DepthTextureMode.None;
		}

		public virtual void OnCameraDestroy( Camera camera )
		{
			for (int i=0, imax=m_immediateCache.Count; i<imax; ++i) {
				m_immediateCache [i].RemoveIfExtant (camera);
			}
		}

		public virtual void OnCameraPreCull( Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting )
		{

		}

		/// <summary>
		/// Runs per camera: it finds the list holding PostProcessCommandBuffer caches and the entry
		/// for this camera, if any.
		/// </summary>
		public virtual void OnCameraPreRender( Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting )
		{
			// Retrieve the cache list for PostProcessCommandBuffers
			PostProcessEffectCacheList cacheList = null;
			PostProcessCommandBuffer commandBuffer = null;

			for (int i=0, imax=m_immediateCache.Count; i<imax ; ++i) {
				if (m_immediateCache [i].CacheType == typeof(PostProcessCommandBuffer)) {
					cacheList = m_immediateCache [i];
					commandBuffer = m_immediateCache [i].GetAppropriateCache (camera) as PostProcessCommandBuffer;
					break;
				}
			}

			// No such list exists after Shutdown or when an override of CreateEffectCaches did not
			// add one.
			if (cacheList == null) {
				return;
			}

			if (IsUsingCommandBuffers (camera, setting, ppQualitySetting) && m_effectSupported && IsVisible (setting)) {
				// The first frame that needs a buffer creates it through the subclass's
				// CreateCommandBuffer and registers it.
				if (commandBuffer == null) {
					commandBuffer = CreateCommandBuffer (camera);
					cacheList.AddCache (commandBuffer);
				}
				// The rebuild and update delegates are the ones registered in CreateEffectCaches.
				commandBuffer.RebuildCacheIfAppropriate (cacheList.RebuildCacheDelegate, setting, ppQualitySetting);
				commandBuffer.UpdateCache (cacheList.UpdateCacheDelegate, setting, ppQualitySetting);
			}
			else if (commandBuffer != null) {								
				commandBuffer.Destroy ();
				cacheList.RemoveCache (commandBuffer);
			}
		}

		public virtual void OnCameraPostRender( Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, VFXCameraAttachment vfxAttachment )
		{
		}

		public virtual void OnGUI(PostProcessSetting ppSetting, PostProcessQualitySetting ppQualitySetting)
		{

		}

		/// <summary>
		/// The effect is active only if hardware support, the setting's enabled flag and the
		/// quality level's Enabled flag are all true.
		/// </summary>
		public virtual bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
		{
			if (!m_effectSupported) {
				return false;
			}

			if (!setting.m_settingEnabled) {
				return false;
			}

			if (!ppQualitySetting.Enabled) {
				return false;
			}

			return true;
		}
			
		#region PostProcessCommandBuffer
		protected virtual PostProcessCommandBuffer CreateCommandBuffer(Camera camera)
		{
			return null;
		}
		#endregion

		#region Cache
		protected virtual void CreateEffectCaches()
		{
			// Registers the command-buffer cache list that OnCameraPreRender looks up, wired to
			// the two virtual hooks below.
			m_immediateCache.Add (new PostProcessEffectCacheList (typeof(PostProcessCommandBuffer) , BuildCommandsForCommandBuffer, UpdateMaterialForCommandBuffer ));
		}

		protected virtual void BuildCommandsForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
		{
		}

		protected virtual void UpdateMaterialForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
		{
		}
		#endregion

		#region Utility
		/// <summary>
		/// Returns true for every setting.
		/// </summary>
		private static bool IsVisible( PostProcessSetting setting )
		{
			return true;
		}
		#endregion
	}
}

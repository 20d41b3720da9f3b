/*
 * Two camera components feed OnRenderImage into the shared OnRenderImageInternal, each reporting
 * its own stage. The pre-transparent binding is marked to run before transparent geometry, and the
 * post-transparent binding as converting to LDR.
 */
using UnityEngine;
using Engine.Graphics.PostProcessing;

namespace Engine.Graphics
{
	[ExecuteInEditMode]
	public class PostProcessCameraBinding_PostTransparent : PostProcessCameraBinding
	{
		protected override EStage GetEffectStage()
		{
			return EStage.ePostTransparent;
		}
		
		[ImageEffectTransformsToLDR]
		void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			OnRenderImageInternal(src, dest);
		}
	}

	[ExecuteInEditMode]
	public class PostProcessCameraBinding_PreTransparent : PostProcessCameraBinding
	{
		protected override EStage GetEffectStage()
		{
			return EStage.ePreTransparent;
		}
		
		[ImageEffectOpaque]
		void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			OnRenderImageInternal(src, dest);
		}
	}
}

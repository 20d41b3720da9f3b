/*
 * Two quality-level flags for lens aberrations: force the advanced vignette off (default false)
 * and allow vignette blur (default true).
 */
using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessQualitySetting_LensAberrations : PostProcessQualitySetting
	{
		public bool ForceAdvancedVignetteOff = false;
		public bool AllowVignetteBlur = true;
	}

}

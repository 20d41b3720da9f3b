/*
 * Serializable setting for the white-out effect, whose intensity RenderEffect passes to the shader
 * as _Intensity.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Engine.Graphics
{
	[Serializable]
	public class PostProcessSetting_WhiteOut : PostProcessSetting
	{
		public float				intensity;

		public PostProcessSetting_WhiteOut()
		{}

		public override void Initialise()
		{
		}
	}
}

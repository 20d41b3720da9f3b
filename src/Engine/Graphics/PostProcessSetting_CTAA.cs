using System;
using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Temporal anti-aliasing that blends each frame with its history. AdaptiveEnhance sharpens
	/// the result and applies only where the quality level allows it.
	/// </summary>
	[Serializable]
	public class PostProcessSetting_CTAA : PostProcessSetting
	{
		[Range(0, 1)]
		public float TemporalStability = 0.9f;
		[Range(0, 1)]
		public float AdaptiveEnhance = 0.2f;

		public PostProcessSetting_CTAA()
		{}

		public override void Initialise()
		{
		}
	}
}

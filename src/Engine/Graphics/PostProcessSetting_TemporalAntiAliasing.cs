using System;

namespace Engine.Graphics
{
	/// <summary>
	/// Jitter and history blending of the temporal pass. motionAmplification is multiplied by 100
	/// before it reaches the shader.
	/// </summary>
	[Serializable]
	public class PostProcessSetting_TemporalAntiAliasing : PostProcessSetting
	{
		public float		sharpen = 0;
		public float		jitterSpread = 0.7f;
		public float		stationaryBlending = 0.98f;
		public float		motionBlending = 0.80f;
		public float		motionAmplification = 30.0f;

		public PostProcessSetting_TemporalAntiAliasing()
		{}

		public override void Initialise()
		{
		}
	}
}

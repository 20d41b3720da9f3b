using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessQualitySetting_NoiseAndGrain :  PostProcessQualitySetting
	{
		/// <summary>
		/// It also needs shader level 50 and a created SM5 material.
		/// </summary>
		public bool ShaderModel5Grain = false;
		public FilterMode TextureFilterMode = FilterMode.Bilinear; // Visual Studio indicates these are unused but they are used by Noise and Grain Effects
	}
}

using System;
using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Exposure of the HDR-to-LDR tonemapping and the lookup texture used for colour grading. With
	/// no lookup texture only the tonemapping runs.
	/// </summary>
	[Serializable]
	public class PostProcessSetting_TonemappingColourGrading : PostProcessSetting
	{
		public float Exposure = 1.0f;
		public Texture2D ColourGradingLut;

		public PostProcessSetting_TonemappingColourGrading()
		{}

		public override void Initialise()
		{
		}
	}
}

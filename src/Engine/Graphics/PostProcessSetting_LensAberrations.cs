/*
 * Serializable lens aberration settings grouped into three nested classes: distortion, vignette
 * and chromatic aberration. Each group has its own Enabled flag, default false, and inspector
 * ranges for its values. The outer class creates one instance of each group, and Initialise does
 * no work.
 */
using System;
using UnityEngine;


namespace Engine.Graphics
{

	[Serializable]
	public class PostProcessSetting_LensAberrations : PostProcessSetting
	{


		// Effect Settings
		//---------------------------------------------------------------


		[Serializable]
		public class DistortionSettings
		{
			public bool Enabled = false;
			/// <summary>
			/// Signed, so the slider covers distortion in either direction from zero.
			/// </summary>
			[Range(-100.0f, 100.0f)]
			public float Amount = 0.0f;
			[Range(0.0f, 1.0f)]
			public float CentreX = 0.5f;
			[Range(0.0f, 1.0f)]
			public float CentreY = 0.5f;
			/// <summary>
			/// Per-axis multipliers of Amount; 1 leaves that axis unchanged.
			/// </summary>
			[Range(0.0f, 2.0f)]
			public float AmountX = 1.0f;
			[Range(0.0f, 2.0f)]
			public float AmountY = 1.0f;
			[Range(0.5f, 2.0f)]
			public float Scale = 1.0f;
		}


		//===============================================================


		[Serializable]
		public class VignetteSettings
		{
			public bool Enabled = false;
			/// <summary>
			/// Defaults to off. The quality flag ForceAdvancedVignetteOff exists alongside it.
			/// </summary>
			public bool AdvancedMode = false;
			[Range(0.0f, 3.0f)]
			public float Intensity = 1.2f;
			[Range(0.1f, 3.0f)]
			public float Smoothness = 1.5f;
			[Range(0.0f, 1.0f)]
			public float Blur = 0.0f;
			[Range(0.0f, 1.0f)]
			public float Desaturate = 0.0f;
			/// <summary>
			/// Default black; combined with Intensity 1.2 and Smoothness 1.5 when enabled.
			/// </summary>
			public Color Colour = Color.black;
			[Range(0.0f, 1.0f)]
			public float Radius = 0.7f;
			[Range(0.0f, 1.0f)]
			public float Spread = 0.4f;
			[Range(0.0f, 1.0f)]
			public float Falloff = 0.5f;
			[Range(0.0f, 1.0f)]
			public float Roundness = 1.0f;
		}


		//===============================================================


		[Serializable]
		public class ChromaticSettings
		{
			public bool Enabled = false;
			public bool AdvancedMode;
			[Range(-2.0f, 2.0f)]
			public float Tangential = 0.0f;
			[Range(0.0f, 2.0f)]
			public float Axial = 0.0f;
			[Range(0.0f, 2.0f)]
			public float ContrastDependency = 0.0f;
		}


		//===============================================================


		public DistortionSettings Distortion = new DistortionSettings();
		public VignetteSettings Vignette = new VignetteSettings();
		public ChromaticSettings Chromatic = new ChromaticSettings();


		//===============================================================


		// Shared Interface
		//---------------------------------------------------------------


		public override void Initialise()
		{

		}


		//===============================================================

	}

}

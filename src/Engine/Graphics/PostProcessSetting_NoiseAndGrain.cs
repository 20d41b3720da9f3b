/*
 * Serializable noise-and-grain settings read by the noise-and-grain effect, whose fallbacks for a
 * missing setting use these same defaults.
 */
using System;
using UnityEngine;

namespace Engine.Graphics
{
	[System.Serializable]
	public class PostProcessSetting_NoiseAndGrain : PostProcessSetting
	{
		[Range(0.0f, 1.0f)]
		public float Softness = 0.0f;
		public Texture2D NoiseTexture;
		[Range(0.0f, 1.0f)]
		public float IntesityMultiplier = 0.25f;
		[Range(0.0f, 1.0f)]
		public float GeneralIntensity = 0.5f;
		[Range(0.0f, 1.0f)]
		public float BlackIntensity = 1.0f;
		[Range(0.0f, 1.0f)]
		public float WhiteIntensity = 1.0f;
		[Range(0.0f, 1.0f)]
		public float MiddleGrey = 0.2f;
		/// <summary>
		/// When true, Intensities and Tiling are ignored in favour of equal weights and
		/// MonochromeTiling.
		/// </summary>
		public bool Monochrome = true;
		public Vector3 Intensities = new Vector3 (1.0f, 1.0f, 1.0f);
		public Vector3 Tiling = new Vector3 (64.0f, 64.0f, 64.0f);
		public float MonochromeTiling = 64.0f;

		public override void Initialise ()
		{

		}
	}
}

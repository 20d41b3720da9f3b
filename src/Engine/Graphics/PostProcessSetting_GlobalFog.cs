/*
 * Serializable global fog settings. They cover distance fog, with a start distance, a radial
 * distance option and exclusion of far pixels, and height fog, with a height and a density.
 * Initialise does nothing, so the fields are used exactly as set.
 */
using System;
using UnityEngine;


namespace Engine.Graphics
{

	[Serializable]
	public class PostProcessSetting_GlobalFog : PostProcessSetting
	{

		// Settings
		//---------------------------------------------------------------


		public bool UseRadialDistance;
		public float StartDistance;
		public bool DistanceFog = true;
		public bool ExcludeFarPixels = true;
		public bool HeightFog = true;
		public float Height = 1.0f;
		/// <summary>
		/// Clamped to at least 0.001 in the inspector, so the density slider cannot reach zero.
		/// </summary>
		[Range(0.001f, 10f)]
		public float HeightDensity = 2.0f;


		//===============================================================


		// Shared Interface
		//---------------------------------------------------------------


		public override void Initialise() { }


		//===============================================================

	}

}

/*
 * Quality options read by the bloom effect: the high-quality path, the blur iteration counts and
 * whether lens flares may run.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	//! PostProcessQualitySetting_Bloom
	public class PostProcessQualitySetting_Bloom : PostProcessQualitySetting
	{
		//! Settings.
		public bool HighQualityBloom = true;
		public int BloomBlurIterations = 2;
		public bool LensFlareIntensityEnabled = true;
		public int CinematicFlareBlurIterations = 2;
	}
}

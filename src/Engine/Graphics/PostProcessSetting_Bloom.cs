/*
 * Serialised bloom and lens-flare values that RenderEffect reads each frame; every value has a
 * fallback when no setting is supplied. Initialise does nothing.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	//! Post process settings save class for the Bloom effect
	[System.Serializable]
	public class PostProcessSetting_Bloom : PostProcessSetting
	{
		public float SeparableBlurSpread = 2.5f;
		
		public float BloomIntensity = 0.5f;
		
		/// <summary>
		/// The threshold is multiplied by BloomThresholdColour, so tinting the colour raises or
		/// lowers the threshold per channel.
		/// </summary>
		public float BloomThreshold = 0.5f;
		public Color BloomThresholdColour = Color.white;
		
		/// <summary>
		/// Any style other than eGhosting takes the stretched-flare path.
		/// </summary>
		public PostProcessEffect_Bloom.ELensFlareStyle LensFlareStyle = PostProcessEffect_Bloom.ELensFlareStyle.eAnamorphic;
		/// <summary>
		/// At 0, flares are skipped until this value rises above Mathf.Epsilon.
		/// </summary>
		public float LensFlareIntensity = 0f;
		public Texture2D LensFlareVignetteMask;
		[Range(0f, 360f)]
		public float FlareRotation = 0f;
		
		public float CinematicStretchWidth = 2.5f;
		public float LensFlareThreshold = 0.3f;
		public float LensFlareSaturation = 0.75f;
		/// <summary>
		/// Colour A also tints the stretched flare, scaled by its own alpha.
		/// </summary>
		public Color FlareColourA = new Color(0.4f, 0.4f, 0.8f, 0.75f);
		public Color FlareColourB = new Color(0.4f, 0.8f, 0.8f, 0.75f);
		public Color FlareColourC = new Color(0.8f, 0.4f, 0.8f, 0.75f);
		public Color FlareColourD = new Color(0.8f, 0.4f, 0.0f, 0.75f);
		
		public override void Initialise()
		{
		}
	}
}

/*
 * Serialised ambient obscurance values that RenderEffect copies onto its material each frame.
 * Initialise does nothing.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	//! Post process settings save class for the AmbientObscurance effect
	[System.Serializable]
	public class PostProcessSetting_AmbientObscurance : PostProcessSetting
	{
		public Texture2D RandomVectorsTexture;
		
		[Range(0.0f, 3.0f)]
		public float Intensity = 0.5f;
		
		/// <summary>
		/// The radius is also sent to the shader as its square.
		/// </summary>
		[Range(0.1f, 3.0f)]
		public float Radius = 0.2f;
		
		[Range(0.0f, 5.0f)]
		public float BlurFilterDistance = 1.25f;
		
		public override void Initialise()
		{
		}
	}
}

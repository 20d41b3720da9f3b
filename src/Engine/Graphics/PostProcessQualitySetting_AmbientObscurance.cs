/*
 * Quality options for ambient obscurance: whether to render at reduced size, and how many two-axis
 * blur iterations run.
 */
using UnityEngine;
using Engine;

namespace Engine.Graphics
{
	//! PostProcessQualitySetting_AmbientObscurance
	public class PostProcessQualitySetting_AmbientObscurance : PostProcessQualitySetting
	{
		//! Settings.
		public bool Downsample = false;
		public int BlurIterations = 1;
	}
}

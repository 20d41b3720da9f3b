namespace Engine.Graphics
{
	/// <summary>
	/// With ColorGradingEnabled false only the tonemapping runs. The precision picks the size of
	/// the grading lookup table.
	/// </summary>
	public class PostProcessQualitySetting_TonemappingColourGrading : PostProcessQualitySetting
	{
		public bool ColorGradingEnabled = true;
		public bool ColourGradingUseDithering = true;
		public PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision ColourGradingPrecision = PostProcessEffect_TonemappingColourGrading.EColourGradingPrecision.eNormal;

		public PostProcessQualitySetting_TonemappingColourGrading()
		{}
	}
}

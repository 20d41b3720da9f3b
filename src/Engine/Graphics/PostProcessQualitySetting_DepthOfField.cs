namespace Engine.Graphics
{
	/// <summary>
	/// Cost switches for depth of field. DisableBokeh drops the bokeh shapes and blurs plainly;
	/// SimplifyCircleApertureBokeh draws a circular aperture with the cheaper hexagonal pattern.
	/// </summary>
	public class PostProcessQualitySetting_DepthOfField : PostProcessQualitySetting
	{
		public PostProcessEffect_DepthOfField.EFilterQuality MedianFilter = PostProcessEffect_DepthOfField.EFilterQuality.eNone;
		public bool DisableBokeh = false;
		public bool PrefilterBlur = true;
		public bool DilateNearBlur = true;
		public bool HighQualityUpsampling = false;
		public bool PreventHaloing = false;
		public bool SimplifyCircleApertureBokeh = true;

		public PostProcessQualitySetting_DepthOfField()
		{}
	}
}

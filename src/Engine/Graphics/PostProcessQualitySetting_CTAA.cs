namespace Engine.Graphics
{
	/// <summary>
	/// AdaptiveEnhanceAllowed lets the effect apply the setting's adaptive sharpening; when false
	/// the frame is only blended with its history.
	/// </summary>
	public class PostProcessQualitySetting_CTAA : PostProcessQualitySetting
	{
		public bool AdaptiveEnhanceAllowed = false;

		public PostProcessQualitySetting_CTAA()
		{}
	}
}

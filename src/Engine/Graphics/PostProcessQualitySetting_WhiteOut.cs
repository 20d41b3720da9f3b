/*
 * Empty quality setting type for the white-out effect, adding nothing to its base.
 */
namespace Engine.Graphics
{
	public class PostProcessQualitySetting_WhiteOut : PostProcessQualitySetting
	{
		public PostProcessQualitySetting_WhiteOut() 
		{}
	}
}

namespace Engine.Graphics
{
	/// <summary>
	/// What a quality level allows of one effect. QualityProfile keeps one per setting type; the
	/// manager runs the effect only while Enabled. Effects with more options subclass it.
	/// </summary>
	public class PostProcessQualitySetting
	{
		public bool Enabled = true;

		public PostProcessQualitySetting()
		{}
	}
}

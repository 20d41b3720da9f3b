/*
 * Stops each UI audio event named in the base class's hash list. It looks each one up in the UI
 * audio event cache asset. Hashes with no matching sound event are skipped.
 */
using Engine;
using Engine.Audio;
using UI;


namespace GameDesign
{
	public class GDActionStopUiAudio : GDActionUiAudioBase
	{
		public override void Execute(ref GDContext context)
		{
			UiAudioEventCache uiAudioEvents = GameAssetSystem.GetAsset<UiAudioEventCache>();
			// The hash array is null outside OnEnable/OnDisable, and a null array gives a count of
			// 0 so the loop does nothing.
			int eventCount = null == m_eventNameHashes ? 0 : m_eventNameHashes.Length;
			int eventIdx;
			for(eventIdx = 0; eventIdx < eventCount; ++eventIdx)
			{
				SoundEvent soundEvent = uiAudioEvents.GetSoundEvent(m_eventNameHashes[eventIdx]);
				if(null != soundEvent)
				{
					soundEvent.Stop(true);
				}
			}
		}
	}
}

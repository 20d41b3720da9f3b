/*
 * Looks up each event hash held by the base class in the UI audio event cache, and plays each
 * sound event it finds, skipping hashes with no match.
 */
using Engine.Audio;
using UI;
using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Plays UI audio
    /// </summary>
    public class GDActionPlayUiAudio : GDActionUiAudioBase
    {
        public override void Execute(ref GDContext context)
        {
            UiAudioEventCache cache = GameAssetSystem.GetAsset<UiAudioEventCache>();
            // A null hash array gives a count of zero, so nothing plays.
            for (int count = m_eventNameHashes != null ? m_eventNameHashes.Length : 0, i = 0; i < count; ++i)
            {
                SoundEvent asset = cache.GetSoundEvent(m_eventNameHashes[i]);
                if (asset != null)
                {
                    asset.Play();
                }
            }
        }
    }
}

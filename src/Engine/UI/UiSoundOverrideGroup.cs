/*
 * Lets a UI object supply per-event sound overrides, which UiSoundOverride.Initialise finds by
 * walking up the hierarchy from an element.
 */
using Engine.Audio;
using System;
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAudioOverrides : EnumeratedProperties<UiAudio.ESoundEvent, UiSoundOverride>
    {
        /// <summary>
        /// Creates each slot bound to its enum index, so slot i always describes event i.
        /// </summary>
        protected override UiSoundOverride CreateInstance(int enumIndex)
        {
            return new UiSoundOverride((UiAudio.ESoundEvent)enumIndex);
        }
    }

    public class UiSoundOverrideGroup : MonoBehaviour
    {
        [SerializeField]
        public UiAudioOverrides Overrides;

        public virtual void Awake()
        {
            int enumCount = EnumUtils.Count<UiAudio.ESoundEvent>();
            for(int i = 0; i < enumCount; ++i)
            {
                UiAudio.ESoundEvent enumValue = (UiAudio.ESoundEvent)i;
                UiSoundOverride soundOverride = Overrides[(int)enumValue];
                if(soundOverride.Active && !soundOverride.Value.IsValid())
                {
                }
            }
        }
    }
}

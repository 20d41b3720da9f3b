/*
 * Holds the default UI sound for each ESoundEvent value, and creates UI sound events and
 * parameters linked to audio objects taken from the audio system's UI category. Initialise builds
 * one list entry per configured event, keeping indexes aligned with the enum, and then initialises
 * the UI audio event cache. GetSoundEvent reads entries back by enum value, and the static
 * factories are also called from UiSoundOverride.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine.Audio;
using UI;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAudioEvents : EnumeratedProperties<UiAudio.ESoundEvent, SoundEventDescription>
    {
    }

    public class UiAudio : MonoBehaviour
    {
        /// <summary>
        /// The values double as list indexes into m_soundEvents, so None at 0 still keeps its own
        /// slot.
        /// </summary>
        public enum ESoundEvent
        {
            None = 0,
            PageOpen,
            PageClose,
            ButtonPress,
            ButtonHighlight,
            ButtonToggle,
            MenuBack,
            Deny,
        }

        [SerializeField]
        public UiAudioEvents m_defaultEvents;

        protected List<SoundEvent>          m_soundEvents = new List<SoundEvent>();

        /// <summary>
        /// Adds a null entry when a description is missing or invalid, or when the audio system is
        /// not ready, so every event keeps the index of its enum value.
        /// </summary>
        public virtual void Initialise()
        {
            for (int i = 0, count = m_defaultEvents.Count; i < count; ++i)
            {
                SoundEvent soundEvent = null;
                if (m_defaultEvents[i] != null && m_defaultEvents[i].IsValid())
                {
                    soundEvent = CreateUISoundEvent(m_defaultEvents[i]);
                }

                m_soundEvents.Add(soundEvent);
            }

            UiAudioEventCache eventCache = GameAssetSystem.GetAsset<UiAudioEventCache>();
            eventCache.Initialise();
        }

        /// <summary>
        /// Returns null for an index past the end of the list, including before Initialise has run.
        /// </summary>
        public SoundEvent GetSoundEvent(ESoundEvent soundEventType)
        {
            SoundEvent soundEvent = null;
            int soundEventIndex = (int)soundEventType;
            if (m_soundEvents != null && m_soundEvents.Count > soundEventIndex)
            {
                soundEvent = m_soundEvents[soundEventIndex];
            }
            return soundEvent;
        }

        /// <summary>
        /// Returns null if the audio system is missing or not initialised; otherwise it links a new
        /// event to a UI audio object.
        /// </summary>
        public static SoundEvent CreateUISoundEvent(SoundEventDescription description)
        {
            SoundEvent soundEvent = null;
            AudioSystem audioSystem = AudioSystem.Instance();
            if(audioSystem != null && audioSystem.Initialised)
            {
                AudioObject audioObject = audioSystem.m_audioObjectManager.UseObject(AudioObjectCategory.Ui);
                soundEvent = new SoundEvent(description);
                soundEvent.Link(audioObject);
            }

            return soundEvent;
        }

        public static SoundParameter CreateUISoundParameter(SoundParameterId description)
        {
            SoundParameter soundParameter = null;
            AudioSystem audioSystem = AudioSystem.Instance();
            if(audioSystem != null && audioSystem.Initialised)
            {
                AudioObject audioObject = audioSystem.m_audioObjectManager.UseObject(AudioObjectCategory.Ui);
                soundParameter = new SoundParameter(description);
                soundParameter.Link(audioObject);
            }

            return soundParameter;
        }
    }
}

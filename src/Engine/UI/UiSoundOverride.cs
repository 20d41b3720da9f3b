/*
 * Chooses which sound a UI element plays for one event type and owns the resulting event.
 * Initialise picks, in this order, the element's own active description, an active override on a
 * UiSoundOverrideGroup found on the object or its ancestors, or the shared default from the UI
 * audio module. Play then plays the chosen sound, and Shutdown releases it.
 */
using Engine.Audio;
using System;
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiSoundOverride
    {
        [SerializeField]
        private bool                    m_active        = false;
        [SerializeField]
        private UiAudio.ESoundEvent     m_eventType     = UiAudio.ESoundEvent.None;
        [SerializeField]
        private SoundEventDescription   m_value         = null;

        [SerializeField]
        protected bool                  m_fixedEventType = false;

        protected bool                  m_requiresUnlink = false;
        protected SoundEvent            m_soundEvent = null;

        public bool Active { get { return m_active; } }
        public UiAudio.ESoundEvent EventType { get { return m_eventType; } }
        public SoundEventDescription Value { get { return m_value; } }

        public UiSoundOverride()
        {

        }

        /// <summary>
        /// Used by the group's factory, so each slot is bound to its enum value.
        /// </summary>
        public UiSoundOverride(UiAudio.ESoundEvent eventType)
        {
            m_fixedEventType = true;
            m_eventType = eventType;
        }

        public void Initialise(GameObject gameObject)
        {
            // Events created here are linked to their own audio object and must be unlinked on
            // Shutdown; the shared default is not, so the flag is cleared when falling back to it.
            m_requiresUnlink = true;
            SoundEvent soundEvent = null;
            if (m_active && m_value.IsValid())
            {
                soundEvent = UiAudio.CreateUISoundEvent(m_value);
            }
            else if (m_eventType != UiAudio.ESoundEvent.None)
            {
                // The walk continues up to the root, so when several ancestors have an active
                // override for this event, the one highest in the hierarchy is kept.
                for (GameObject go = gameObject; go != null; go = go.transform.parent == null ? null : go.transform.parent.gameObject)
                {
                    
                    UiSoundOverrideGroup soundGroup = go.GetComponent<UiSoundOverrideGroup>();
                    if (soundGroup != null)
                    {
                        UiSoundOverride soundOverride = soundGroup.Overrides[(int)m_eventType];
                        if (soundOverride != null && soundOverride.Active)
                        {
                            soundEvent = UiAudio.CreateUISoundEvent(soundOverride.Value);
                        }
                    }

                }
                if(soundEvent == null)
                {
                    m_requiresUnlink = false;
                    soundEvent = EngineUiModule.Instance().UiAudioWrapper.GetSoundEvent(m_eventType);
                }
            }

            m_soundEvent = soundEvent;
        }

        /// <summary>
        /// Unlinks only events that this instance created, and forgets the event in either case.
        /// </summary>
        public void Shutdown()
        {
            if(m_soundEvent != null)
            {
                if (m_requiresUnlink)
                {
                    m_soundEvent.Unlink();
                }

                m_soundEvent = null;
            }
        }

        /// <summary>
        /// Plays nothing when no event was resolved or when its description is invalid.
        /// </summary>
        public virtual void Play()
        {
            if (m_soundEvent != null && m_soundEvent.Description.IsValid())
            {
                m_soundEvent.Play();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace Engine.Audio
{
    /// <summary>
    /// Wraps a Wwise event posted on a linked AudioObject and tracks its live playing ids.
    /// </summary>
    [Serializable]
    [DebugLogOptions(13196206, typeof(SoundEvent), ShowLog = DebugEntryManager.ShowLogMode.On,
                     ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    public class SoundEvent
    {
        public static int s_callbackIncrementalId = 0;

        [SerializeField]
        private SoundEventDescription m_soundEventDescription = new SoundEventDescription();
        public AkCallbackManager.EventCallbackPackage m_eventCallbackPackage;    // AK Callback data (necessary if we want Callback informations)
        private List<uint> m_playbackIds = new List<uint>();    // We store the various playback ids to know how many runs at once
        private uint m_flags = (uint)AkCallbackType.AK_EndOfEvent; // The callback types (AkCallbackType) that need to be used
        private AudioObject m_audioObject;
        /// <summary>
        /// A non-zero value means a loop is running, and Play refuses to post again while it is
        /// set.
        /// </summary>
        private uint m_loopCorePlaybackId;		// In case this sound event will handle music sync tags, but we
                                                // should adapt not to have this special core playback id
        private CustomCallbackDelegate m_customCallbackDelegate;

        public delegate void CustomCallbackDelegate(SoundEvent soundEvent, AkCallbackType type);
        public event CustomCallbackDelegate CustomCallback { add { m_customCallbackDelegate += value; } remove { m_customCallbackDelegate -= value; } }

        public static uint s_concurrentCounter = 0;
        private static readonly object s_playbackLock = new object();   // Guards s_concurrentCounter and playback id lists

        public SoundEvent()
        {
            InitialiseCallback();            
        }
        
        public SoundEvent(SoundEventDescription soundEventDescription)
        {
            m_soundEventDescription = soundEventDescription;
            InitialiseCallback();            
        }

        // Callback
        public void InitialiseCallback()
        {
            m_eventCallbackPackage = new AkCallbackManager.EventCallbackPackage();
            m_eventCallbackPackage.m_Callback = new AkCallbackManager.EventCallback(Callback);
            m_eventCallbackPackage.m_Cookie = null; // We won't need a cookie, as we can refer directly
            m_eventCallbackPackage.m_bNotifyEndOfEvent = true;  // Notify only once when event reaches its end
                                                                // Mandatory at the moment to track the ids of that sound event
        }

        /// <summary>
        /// When this event's play id matches the stop id of a registered loop, it acts as a toggle
        /// and stops that loop instead. Loops are registered even when the category or loop gates
        /// block posting, so they can be replayed later.
        /// </summary>
        public void Play()
        {
            if (!PlayEventId.IsValid()) return;
            if (IsLoopPlaying()) return; // Do not play if a loop is playing
            if (m_audioObject == null) return;
            m_audioObject.LinkToObjectList(null);
            LoopData loopData = m_audioObject.LoopData;
            // If stop event is running, stop it instead of playing
            SoundEvent loopedSoundEvent = loopData.FindEventWithStop(PlayEventId);
            if (loopedSoundEvent != null)
            {
                loopedSoundEvent.Stop();
                return;
            }
            if (IsALoop && !loopData.Contains(this)) loopData.Add(this);
            if (TestCategory() && TestLoopActive())
            {
                uint playingId = m_audioObject.PostEvent(PlayEventId, m_flags, m_eventCallbackPackage);
                if (playingId != AkSoundEngine.AK_INVALID_PLAYING_ID)
                {
                    if (IsALoop) m_loopCorePlaybackId = playingId; // Store it as soon as possible
                    // Hands on the controls for post mortem debug
                    lock (s_playbackLock)
                    {
                        ++s_concurrentCounter;
                        m_playbackIds.Add(playingId);
                    }
                }
                else
                    if (m_customCallbackDelegate != null) m_customCallbackDelegate( this, AkCallbackType.AK_EndOfEvent );
            }
        }

        /// <summary>
        /// With removeFromLoops false, the stop is posted regardless of the gates and the loop
        /// stays registered.
        /// </summary>
        public void Stop(bool removeFromLoops=true)
        {
            if (!StopEventId.IsValid()) return;
            if (!IsLoopPlaying()) return;
            if (m_audioObject == null) return;
            m_audioObject.LinkToObjectList(null);
            LoopData loopData = m_audioObject.LoopData;
            if (removeFromLoops) loopData.Remove(this);
            if (!removeFromLoops || (TestCategory() && TestLoopActive()) )
            {
                m_loopCorePlaybackId = 0;
                uint playingId = m_audioObject.PostEvent(StopEventId, m_flags, m_eventCallbackPackage);
                if (playingId != AkSoundEngine.AK_INVALID_PLAYING_ID)
                {
                    // Hands on the controls for post mortem debug
                    lock (s_playbackLock)
                    {
                        ++s_concurrentCounter;
                        m_playbackIds.Add(playingId);
                    }
                }
                else
                    if (m_customCallbackDelegate != null) m_customCallbackDelegate( this, AkCallbackType.AK_EndOfEvent );
            }
        }

        public bool IsLoopPlaying() { return m_loopCorePlaybackId != 0; }
        public bool IsEventPlaying() { return m_playbackIds.Count > 0; }

        /// <summary>
        /// Runs on the Wwise callback thread.
        /// </summary>
        private void Callback(object in_cookie, AkCallbackType in_type, object in_info)
        {
            // We test for AkEndOfEvent, but can be tested for other events depending on the flags we set
            if (in_type == AkCallbackType.AK_EndOfEvent)
            {
                AkCallbackManager.AkEventCallbackInfo eventInfo = (AkCallbackManager.AkEventCallbackInfo)in_info;
                lock (s_playbackLock)
                {
                    --s_concurrentCounter;
                    m_playbackIds.Remove(eventInfo.playingID);
                }
            }
            if (m_customCallbackDelegate != null) m_customCallbackDelegate( this, in_type );
        }
        
        public void ResetCustomCallbacks()
        {
            m_customCallbackDelegate = null;
        }
        
        public bool TestCategory()
        {
            return AudioSystem.IsInitialised() && AudioSystem.Instance().m_categoryManager.isAllowed(this.CategoryType, this.CategoryLevel);
        }
        
        public bool TestLoopActive()
        {
            if (!Description.IsALoop) return true;
            return AudioSystem.IsInitialised() && AudioSystem.Instance().m_loopManager.areLoopsActive();
        }
        
        public void Unlink() { Link(null); }
        // Link to an audio proxy, if changed, the event will stop
        public void Link(AudioObject audioProxy)
        {
            if(audioProxy == m_audioObject)
                return;

            if( m_audioObject != null )
            {
                Stop();
                m_audioObject.Unlink(this);
            }
            m_audioObject = audioProxy;
            if(m_audioObject != null)
            {
                m_audioObject.Link(this);
            }
        }

        // Accessors
        public uint Flags { get { return m_flags; } set { m_flags = value; } }
        public SoundEventDescription Description { get { return m_soundEventDescription; } set { m_soundEventDescription = value; } }
        public AudioObject AudioObject { get { return m_audioObject; } }
        public SoundEventId StopEventId { get { return m_soundEventDescription.StopEventId; } }
        public SoundEventId PlayEventId { get { return m_soundEventDescription.PlayEventId; } }
        public CategoryType CategoryType { get { return m_soundEventDescription.CategoryType; } }
        public CategoryLevel CategoryLevel { get { return m_soundEventDescription.CategoryLevel; } }
        public List<uint> PlaybackIds { get { return m_playbackIds; } }
        public bool IsALoop { get { return m_soundEventDescription.IsALoop; } }
    }
}

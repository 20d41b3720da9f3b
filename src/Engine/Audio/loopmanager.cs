/*
 * LoopData holds the looping sound events registered on one audio object, and LoopManager switches
 * loop playback on and off across all used audio objects. LoopManager is a three-state machine.
 * RequestPlay moves it from Inactive to RequestActive, and Update moves it to Active once the bank
 * manager is idle, replaying every stored loop. Stop moves Active back to Inactive and stops loops
 * without removing them, so a later request replays the same loops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace Engine.Audio
{
    public class LoopData
    {
        /// <summary>
        /// SoundEvent.Play appends itself here whenever its description is a loop and it is not
        /// already listed.
        /// </summary>
        private List<SoundEvent> m_loops;
        public LoopData()
        {
            m_loops = new List<SoundEvent>();
        }
        
        public void Add(SoundEvent soundEvent) { m_loops.Add(soundEvent); }
        public bool Contains(SoundEvent soundEvent) { return m_loops.Contains(soundEvent); }
        
        public void Remove(SoundEvent soundEvent)
        {
            // Removal goes by stop id, not by reference, so the first loop sharing this stop event
            // is removed. When nothing matches, Remove(null) leaves the list unchanged.
            SoundEvent soundEventToRemove = FindEventWithStop(soundEvent.StopEventId);
            m_loops.Remove(soundEventToRemove);
        }
        
        /// <summary>
        /// SoundEvent.Play passes its play id here, so playing an event whose play id equals a
        /// loop's stop id stops that loop instead.
        /// </summary>
        public SoundEvent FindEventWithStop(SoundEventId eventId)
        {
            int loopCount = m_loops.Count;
            for (int i=0; i<loopCount; i++)
            {
                if (m_loops[i].StopEventId == eventId)
                {
                    return m_loops[i];
                }
            }
            return null;
        }
        
        public void Play()
        {
            int numLoops = m_loops.Count;
            for (int i=0; i<numLoops; i++)
            {
                m_loops[i].Play();
            }
        }
        
        public void Stop(bool removeFromLoops)
        {
            // Iterates a copy because SoundEvent.Stop with removeFromLoops true calls Remove on
            // this list, which would shift indices mid-loop.
            List<SoundEvent> copyList = new List<SoundEvent>(m_loops);
            int numLoops = copyList.Count;
            for (int i=0; i<numLoops; i++)
            {
                copyList[i].Stop(removeFromLoops);
            }
        }
        
        public List<SoundEvent> Loops
        {
            get
            {
                return m_loops;
            }
        }
    }

    [DebugLogOptions(13196206, typeof(LoopManager), ShowLog = DebugEntryManager.ShowLogMode.On,
                     ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class LoopManager
    {
        private LoopState m_loopState;
        
        public LoopManager()
        {
            m_loopState = LoopState.eLoopState_Inactive;
        }
        
        public bool areLoopsActive() { return m_loopState == LoopState.eLoopState_Active; }
        
        public void  Initialise()
        {
            RequestPlay();
        }

        public void Update()
        {
            // Activation waits until banks are not busy, so loops are not posted while banks are
            // still loading.
            if (m_loopState == LoopState.eLoopState_RequestActive && !AudioSystem.Instance().m_bankManager.isBusy())
            {
                // The state is set to Active before replaying because SoundEvent.Play checks
                // TestLoopActive, which only passes once loops are active.
                m_loopState = LoopState.eLoopState_Active;
                AudioObjectList[] lists = AudioSystem.Instance().m_audioObjectManager.GetListOfAudioObjectList();
                // Expects the returned array to hold one list per AudioObjectCategory value.
                int numCategories = EnumUtils.Count<AudioObjectCategory>();
                for (int i=0; i<numCategories; i++)
                {
                    AudioObjectList audioObjectList = lists[i];
                    List<AudioObject> usedObjects = audioObjectList.GetUsedObjects();
                    int numUsedObjects = usedObjects.Count;
                    for(int j=0; j<numUsedObjects; j++)
                    {
                        usedObjects[j].LoopData.Play();
                    }
                }
            }
        }
        
        public void RequestPlay()
        {
            // Requests made while a request is pending or loops are active are ignored.
            if (m_loopState == LoopState.eLoopState_Inactive)
            {
                m_loopState = LoopState.eLoopState_RequestActive;
            }
        }
        
        public void Stop()
        {
            // Only active loops are stopped; a pending request is left as is.
            if (m_loopState == LoopState.eLoopState_Active)
            {
                m_loopState = LoopState.eLoopState_Inactive;
                AudioObjectList[] lists = AudioSystem.Instance().m_audioObjectManager.GetListOfAudioObjectList();
                int numCategories = EnumUtils.Count<AudioObjectCategory>();
                for (int i=0; i<numCategories; i++)
                {
                    AudioObjectList audioObjectList = lists[i];
                    List<AudioObject> usedObjects = audioObjectList.GetUsedObjects();
                    int numUsedObjects = usedObjects.Count;
                    for(int j=0; j<numUsedObjects; j++)
                    {
                        // Passing false keeps loops registered for the next RequestPlay, and makes
                        // SoundEvent.Stop post the stop event without its category and loop-active
                        // checks.
                        usedObjects[j].LoopData.Stop(false);
                    }
                }
            }
        }
    }
}

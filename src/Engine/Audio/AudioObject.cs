/*
 * Wraps one Unity GameObject as an emitter in AkSoundEngine. Each call that posts an event or sets
 * an RTPC value, switch or position first tries to register the GameObject with the engine if it
 * is not yet registered, so callers need no setup step. It keeps lists of linked events,
 * parameters and switches, plus a back-pointer to the AudioObjectList that owns it. Free drops
 * every link, hands the object back to that list and fires the OnFree listeners once. OnDestroy
 * frees the object and then unregisters it from the engine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;
using GameDesign;

namespace Engine.Audio
{
    [DebugLogOptions(13196206, typeof(AudioObject), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    public class AudioObject
    {
        private GameObject m_gameObject;
        private List<SoundEvent> m_linkedSoundEvents = new List<SoundEvent>();
        private List<SoundParameter> m_linkedSoundParameters = new List<SoundParameter>();
        private List<SoundSwitch> m_linkedSoundSwitches = new List<SoundSwitch>();
        private AudioObjectList m_linkedAudioObjectList = null;
        /// <summary>
        /// Only the low eight bits of listenerMask reach the engine; for example 0x103 is
        /// registered as 0x03.
        /// </summary>
        private const int ALL_LISTENER_MASK = 0xFF;
        private bool m_registered = false;
        /// <summary>
        /// Read only in RegisterGameObj, so a change made after registration is not passed to the
        /// engine by this class.
        /// </summary>
        public int listenerMask = 1;
        private LoopData m_loops = new LoopData();
        /// <summary>
        /// Last position and forward sent to the engine. SetPosition compares against them to skip
        /// repeated sends, and GetPosition returns the stored position.
        /// </summary>
        private Vector3 m_previousPosition = Vector3.zero;
        private Vector3 m_previousForward = Vector3.forward;

        public event OnFreeDelegate OnFree
        {
            add { m_onFree += value; }
            remove { m_onFree -= value; }
        }

        /// <summary>
        /// Cleared right after it fires in Free, so each listener added through OnFree runs at most
        /// once.
        /// </summary>
        private OnFreeDelegate m_onFree;                

        public AudioObject(GameObject gameObject)
        {
            m_gameObject = gameObject;
        }

        public GameObject GameObject
        {
            get { return m_gameObject; }
        }

        public LoopData LoopData
        {
            get { return m_loops; }
        }

        public List<SoundEvent> LinkedSoundEvents
        {
            get { return m_linkedSoundEvents; }
        }

        public List<SoundParameter> LinkedSoundParameters
        {
            get { return m_linkedSoundParameters; }
        }

        public List<SoundSwitch> LinkedSoundSwitches
        {
            get { return m_linkedSoundSwitches; }
        }

        /// <summary>
        /// The event id is passed in its string form. The static counter on SoundEvent is handed
        /// over and then incremented, so each post gets the next value.
        /// </summary>
        public uint PostEvent(SoundEventId eventName, uint in_flags, AkCallbackManager.EventCallbackPackage in_eventPackage)
        {
            if (!Registered)
            {
                RegisterGameObj();
            }
            return AkSoundEngine.PostEvent((string)eventName, m_gameObject, in_flags, in_eventPackage, SoundEvent.s_callbackIncrementalId++);               
        }

        public void SetParameter(SoundParameter param)
        {
            if (!Registered)
            {
                RegisterGameObj();
            }
            AkSoundEngine.SetRTPCValue(param.Uid, param.Value, m_gameObject);            
        }

        public void SetSwitch(SoundSwitch soundSwitch)
        {
            if (!Registered)
            {
                RegisterGameObj();
            }
            AkSoundEngine.SetSwitch((string)soundSwitch.Description, (string)soundSwitch.Value, m_gameObject);            
        }

        public void ResetParameter(SoundParameter param)
        {
            if (!Registered)
            {
                RegisterGameObj();
            }

            AkSoundEngine.ResetRTPCValue(param.Uid, m_gameObject);
        }

        /// <summary>
        /// Sends to the engine only when position or forward differs from the last values sent; a
        /// change of up alone is not sent. For example, two calls with the same position and
        /// forward make one engine call.
        /// </summary>
        public void SetPosition(Vector3 position, Vector3 forward, Vector3 up)
        {
            if (!Registered)
            {
                RegisterGameObj();
            }

            if (position != m_previousPosition || forward != m_previousForward)
            {
                m_previousPosition = position;
                m_previousForward = forward;
                AkSoundEngine.SetObjectPosition(m_gameObject, position.x, position.y, position.z, forward.x, forward.y, forward.z, up.x, up.y, up.z);
            }                        
        }
        /// <summary>
        /// Only the loops tracked in LoopData are stopped; links and registration are left as they
        /// are.
        /// </summary>
        public void StopAll()
        {            
            m_loops.Stop(true);
        }

        /// <summary>
        /// Link and Unlink only keep the lists here and tell the engine nothing. Link accepts
        /// duplicates, and Unlink removes one occurrence.
        /// </summary>
        public void Link(SoundEvent soundEvent)
        {
            m_linkedSoundEvents.Add(soundEvent);
        }

        public void Unlink(SoundEvent soundEvent)
        {
            m_linkedSoundEvents.Remove(soundEvent);
        }

        public void Link(SoundParameter soundParameter)
        {
            m_linkedSoundParameters.Add(soundParameter);
        }

        public void Unlink(SoundParameter soundParameter)
        {
            m_linkedSoundParameters.Remove(soundParameter);
        }

        public void Link(SoundSwitch soundSwitch)
        {
            m_linkedSoundSwitches.Add(soundSwitch);
        }

        public void Unlink(SoundSwitch soundSwitch)
        {
            m_linkedSoundSwitches.Remove(soundSwitch);
        }

        /// <summary>
        /// With a list argument, stores it as the owner. Without one, joins the Managed list only
        /// when no owner is set and the audio system is initialised; that list's AddObject calls
        /// back here with itself, which sets the owner.
        /// </summary>
        public void LinkToObjectList(AudioObjectList audioObjectList = null)
        {
            if (audioObjectList != null)
            {
                m_linkedAudioObjectList = audioObjectList;
            }
            else if (m_linkedAudioObjectList == null && AudioSystem.IsInitialised())
            {
                AudioSystem.Instance().m_audioObjectManager.GetAudioObjectList(AudioObjectCategory.Managed).AddObject(this);
            }
        }

        /// <summary>
        /// Each loop ends only when the entry's Unlink removes it from this object's list. The
        /// order is parameters, events, switches, then the return to the owning list, then the
        /// OnFree listeners.
        /// </summary>
        public void Free()
        {
            while (m_linkedSoundParameters.Count > 0)
            {
                m_linkedSoundParameters[0].Unlink();
            }
            while (m_linkedSoundEvents.Count > 0)
            {
                m_linkedSoundEvents[0].Unlink();
            }
            while (m_linkedSoundSwitches.Count > 0)
            {
                m_linkedSoundSwitches[0].Unlink();
            }

            if (m_linkedAudioObjectList != null)
            {
                m_linkedAudioObjectList.FreeObject(this);
            }

            if (m_onFree != null)
            {
                m_onFree(this);
                m_onFree = null;
            }
        }

        /// <summary>
        /// Walks up from this GameObject, itself included, to the first one whose GDAudioComponent
        /// has an Object, and prefixes that Object's name. For example, Emitter under a parent
        /// whose component Object is Door gives Door.Emitter. With no such ancestor, the result is
        /// the GameObject's own name.
        /// </summary>
        public string ComputeDebugName()
        {
            GameObject currentGameObject = m_gameObject;

            string result = currentGameObject.name;

            while (true)
            {
                GDAudioComponent audioComponent = currentGameObject.GetComponent<GDAudioComponent>();

                if (audioComponent != null && audioComponent.Object != null)
                {
                    result = audioComponent.Object.name + "." + result;
                    break;
                }
                else if (currentGameObject.transform.parent != null)
                {
                    currentGameObject = currentGameObject.transform.parent.gameObject;
                }
                else
                {
                    break;
                }
            }
            return result;
        }

        public bool Registered
        {
            get { return m_registered; }
        }

        /// <summary>
        /// On failure Registered stays false, so the next call that needs the engine tries again.
        /// On success the cached position is sent at once.
        /// </summary>
        public void RegisterGameObj()
        {
            AKRESULT result = AkSoundEngine.RegisterGameObj(m_gameObject, ComputeDebugName(), (uint)(listenerMask&ALL_LISTENER_MASK));
            if (result == AKRESULT.AK_Success)
            {
                m_registered = true;
                UpdatePosition();
            }
        }

        public void OnDestroy()
        {
            Free();
            // Unregisters only while the engine is still initialised, and only after Free has
            // dropped the links and returned the object to its list.
            if (AkSoundEngine.IsInitialized() && Registered)
            {
                AkSoundEngine.UnregisterGameObj(m_gameObject);
                m_registered = false;
            }
        }

        /// <summary>
        /// Sends the cached position with the transform's current forward and up. SetPosition skips
        /// the send when position and forward match the cache.
        /// </summary>
        private void UpdatePosition()
        {
            Vector3 position = GetPosition();
            Vector3 forward = m_gameObject.transform.forward;
            Vector3 up = m_gameObject.transform.up;
            SetPosition(position, forward, up);
        }

        public Vector3 GetPosition()
        {
            return m_previousPosition;
        }

        public delegate void OnFreeDelegate(AudioObject audioObject);
    }
}

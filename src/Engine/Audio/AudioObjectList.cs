/*
 * Pools AudioObjects for one category in two lists: m_used holds objects handed out or added, and
 * m_free holds shared objects returned for reuse. Initialise must run before any other call
 * because it creates both lists. UseObject reuses a free object, takes the oldest used one when
 * the pool is full, or creates a new object under the audio system's global object.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace Engine.Audio
{
    [DebugLogOptions(13196206, typeof(AudioObjectList), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    public class AudioObjectList
    {
        List<AudioObject> m_used;
        List<AudioObject> m_free;
        int m_maxNumberOfObjects;
        int m_internalCounter;
        string m_name;
        /// <summary>
        /// An unshared list returns null from UseObject and never keeps returned objects in m_free.
        /// </summary>
        bool m_shared;
        /// <summary>
        /// True when the pool size is above 1. A full pool then frees its oldest object before
        /// reusing it; otherwise the oldest object is reused as is, without Free.
        /// </summary>
        bool m_exclusive;

        public List<AudioObject> GetUsedObjects()
        {
            return m_used;
        }

        public AudioObject UseObject()
        {
            int freeCount = m_free.Count;
            int usedCount = m_used.Count;
            int allCount = freeCount + usedCount;
            AudioObject returnObject = null;
            if (m_shared == false)
            {
                return (null);
            }
            if (freeCount > 0)
            {
                returnObject = m_free[0];
                m_free.Remove(returnObject);
            }
            else if (allCount >= m_maxNumberOfObjects)
            {
                returnObject = m_used[0];
                if (m_exclusive)
                {
                    returnObject.Free();
                    returnObject = m_free[0];
                    m_free.Remove(returnObject);
                }
                else
                {
                    m_used.Remove(returnObject);
                }

            }

            // Free list empty and pool below its size: the new object is named from the list name
            // and a counter, as name_0, name_1, and AddObject puts it in m_used and makes this
            // list its owner.
            if (returnObject == null)
            {
                returnObject = CreateSharedAudioObject(m_name + "_" + (m_internalCounter++));
                AddObject(returnObject);
                return (returnObject);
            }

            m_used.Add(returnObject);

            return (returnObject);
        }

        /// <summary>
        /// Objects not in m_used are ignored. On an unshared list, a freed object is only dropped
        /// from tracking.
        /// </summary>
        public void FreeObject(AudioObject audioObject)
        {
            if (m_used.Remove(audioObject) && m_shared)
            {
                m_free.Add(audioObject);
            }
        }

        /// <summary>
        /// Repeat adds are ignored. An object already in m_free moves straight back to m_used; a
        /// new one also gets this list as its owner through LinkToObjectList.
        /// </summary>
        public void AddObject(AudioObject audioObject)
        {
            if (m_used.Contains(audioObject))
            {
                return;
            }
            if (m_free.Contains(audioObject))
            {
                m_free.Remove(audioObject);                
                m_used.Add(audioObject);
            }
            else
            {
                m_used.Add(audioObject);                
                audioObject.LinkToObjectList(this);
            }
        }

        public void Initialise(string name, int numberOfObjects, bool shared)
        {
            m_used = new List<AudioObject>();
            m_free = new List<AudioObject>();
            m_maxNumberOfObjects = numberOfObjects;
            m_name = name;
            m_shared = shared;
            m_exclusive = (numberOfObjects > 1);
        }

        public AudioObject CreateSharedAudioObject(string name)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(AudioSystem.Instance().WWiseGlobal.transform, false);
            AudioObject newEmitter = new AudioObject(gameObject);
            return (newEmitter);
        }
    }
}

/*
 * Holds one AudioObjectList per AudioObjectCategory and routes use and free requests to the list
 * of the given category. Initialise reads each category's pool size from the AudioProperties asset
 * and must run before the other calls, which index the array it creates.
 */
using UnityEngine;
using System;

namespace Engine.Audio
{
    public class AudioObjectManager
    {
        AudioObjectList[] m_lists;

        public AudioObjectList[] GetListOfAudioObjectList()
        {
            return m_lists;
        }

        public AudioObjectList GetAudioObjectList(AudioObjectCategory category)
        {
            // Indexes by the enum's integer value, so category values must run from zero without
            // gaps to match the array that Initialise builds.
            return m_lists[(int)category];   
        }

        public void Initialise()
        {
            int nbCategories = EnumUtils.Count<AudioObjectCategory>();
            m_lists = new AudioObjectList[nbCategories];
            ObjectCategoryPropertiesArray objectCategoryProperties = GameAssetSystem.GetAsset<AudioProperties>().ObjectCategoryProperties;
            for(int i = 0 ; i < nbCategories ; i++)
            {
                ObjectCategoryProperties categoryProperties = objectCategoryProperties[i];
                AudioObjectList newObjectList = new AudioObjectList();
                // Every category except Managed is shared.
                newObjectList.Initialise(((AudioObjectCategory)i).ToString(), (int)categoryProperties.PoolSize, (i != (int)AudioObjectCategory.Managed));
                m_lists[i] = newObjectList;
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// A given delegate is attached after the list hands the object out, so it fires on that
        /// object's next Free.
        /// </summary>
        public AudioObject UseObject(AudioObjectCategory category, AudioObject.OnFreeDelegate freeDelegate = null)
        {         
            // Can return null for the non-shared Managed list, where adding the handler would
            // throw.
            AudioObject audioObject = m_lists[(int)category].UseObject();
            if (freeDelegate != null)
            {
                audioObject.OnFree += freeDelegate;
            }
            return(audioObject);
        }

        public void FreeObject(AudioObjectCategory category, AudioObject audioObject)
        {            
            m_lists[(int)category].FreeObject(audioObject);            
        }     

	}


    [Serializable]
    public class ObjectCategoryProperties
    {
        [SerializeField]
        [Engine.GVDB.GVDBRange(0, 1024)]
        private Engine.GVDB.GVDBType_Int m_poolSize = 32;
        
        public Engine.GVDB.GVDBType_Int PoolSize{ get { return m_poolSize; } }
    }

    [Serializable]
    public class ObjectCategoryPropertiesArray : EnumeratedProperties<AudioObjectCategory, ObjectCategoryProperties>
    {
    }
}

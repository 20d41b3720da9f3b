/*
 * Base for the per-mode spawn rules. It keeps the list of registered VehicleSpawnGroups and by
 * default passes Initialise and Shutdown to each group in registration order, while Update does
 * nothing unless a subclass overrides it. SpawnPointSystem fills the list before calling
 * Initialise and calls Shutdown before emptying it.
 */
using Gameplay;
using GameDesign;
using UnityEngine;
using System.Collections.Generic;

namespace Gameplay
{
    // Spawn logic base class.
    public abstract class SpawnSystemLogic
    {
        //===========================================================================
        // Public methods:
        //===========================================================================
        public List<VehicleSpawnGroup> SpawnGroups { get { return m_spawnGroups; } }

        //===========================================================================
        // Public virtual methods:
        //===========================================================================
        public virtual void RegisterSpawnGroup(VehicleSpawnGroup spawnGroup)
        {
            if (m_spawnGroups != null)
            {
                bool validInsert = true;
                
                // If valid then add it to the list.
                if (validInsert)
                {
                    // No duplicate check is made, so a group registered twice is stored twice, and
                    // the default Initialise and Shutdown then run on it twice.
                    m_spawnGroups.Add(spawnGroup);
                }
            }
        }
        
        public virtual void UnregisterSpawnGroup(VehicleSpawnGroup spawnGroup)
        {
            if (m_spawnGroups != null)
            {
                // Find the spawn group in the list.
                int foundIndex = -1;
                for (int i = 0, numSpawnGroups = m_spawnGroups.Count; i < numSpawnGroups; ++i)
                {
                    // Only the first match is removed. A group registered twice keeps one entry,
                    // and a group that was never registered leaves the list unchanged.
                    if (m_spawnGroups[i] == spawnGroup)
                    {
                        foundIndex = i;
                        break;
                    }
                }
                
                // If it is then remove it from the arrray.
                if (foundIndex >= 0)
                {
                    m_spawnGroups.RemoveAt(foundIndex);
                }
            }
        }
        
        public virtual void Initialise()
        {
            // Assumes every registered group is non-null, which holds because SpawnPointSystem
            // only registers components it found.
            for (int spawnGroupIndex = 0, numSpawnGroups = m_spawnGroups.Count; spawnGroupIndex < numSpawnGroups; ++spawnGroupIndex)
            {
                m_spawnGroups[spawnGroupIndex].Initialise();
            }
        }
        
        public virtual void Shutdown()
        {
            for (int spawnGroupIndex = 0, numSpawnGroups = m_spawnGroups.Count; spawnGroupIndex < numSpawnGroups; ++spawnGroupIndex)
            {
                m_spawnGroups[spawnGroupIndex].Shutdown();
            }
        }
                
        /// <summary>
        /// Empty by default and called once per frame by SpawnPointSystem; subclasses override it
        /// to run per-frame logic.
        /// </summary>
        public virtual void Update()
        {
           
        }
        
        //===========================================================================
        // Protected data:
        //===========================================================================
        protected List<VehicleSpawnGroup> m_spawnGroups = new List<VehicleSpawnGroup>();
    }
}

using Gameplay;
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
    /// <summary>
    /// Each frame, records which entrants' weapons are aiming at which objects. Other systems read
    /// the result through GetTargetingInfo.
    /// </summary>
    public class TargetTrackingSubsystem : GameSubsystem
    {
        //===========================================================================
        // Public types:
        //===========================================================================
        // A dictionary of all the GDWeaponComponents targeting this GDTargetableObject.
        public class TargetingEntry : Dictionary<GDEntrantObject, HashSet<GDWeaponComponent>>
        {
        }
    
        //===========================================================================
        // Public methods:
        //===========================================================================
        public TargetTrackingSubsystem()
        {
            // The most recently constructed subsystem becomes the instance until OnDestroy clears
            // it.
            s_instance = this;
        }
        
        new public static TargetTrackingSubsystem Instance()
        {
            return s_instance;   
        }
        
        public override void OnDestroy()
        {
            // After this, GetTargetingInfo returns null for every object.
            m_targetedObjects.Clear();
            
            s_instance = null;
        }

        /// <summary>
        /// The weapon sets are emptied rather than removed, so dictionary entries persist across
        /// frames. An object targeted in an earlier frame still has an entry, but its sets may be
        /// empty. Callers must check set contents, not just whether an entry exists.
        /// </summary>
        public override void Update()
        {
            // Reset frame specific members.
            for (int i = 0, count = m_hashSetsQuickReference.Count; i < count; ++i)
            {
                // Clearing keeps the same set instances in place, and AddEntry refills them later.
                m_hashSetsQuickReference[i].Clear();
            }
            
            // For each vehicle in the scene...
            EntrantSystem entrantSystems = EntrantSystem.Instance();
            if (entrantSystems != null)
            {
                for (int entrantIndex = 0, entrantCount = entrantSystems.GetEntrantCount(); entrantIndex < entrantCount; ++entrantIndex)
                {
                    GDEntrantObject entrant = entrantSystems.GetEntrant(entrantIndex);
                    // Missing, invalid or destroyed vehicles are skipped, so their weapons record
                    // no target this frame.
                    if (entrant && entrant.Vehicle != null && entrant.Vehicle.IsValid && !entrant.Vehicle.IsDestroyed)
                    {
                        // If valid then process it.
                        ProcessVehicle(entrant.Vehicle);   
                    } 
                }
            }
        }
        
        public override GDUpdateType GetRequiredUpdates()
        {
            return GDUpdateType.Update;
        }
        
        /// <summary>
        /// Returns null only for an object that has never been targeted. Otherwise the data
        /// reflects the most recent Update.
        /// </summary>
        public TargetingEntry GetTargetingInfo(GDObject targetedObject)
        {
            TargetingEntry targetingEntry = null;
            
            m_targetedObjects.TryGetValue(targetedObject, out targetingEntry);
            
            return targetingEntry;
        }
        //===========================================================================
        // Private methods:
        //===========================================================================
        private void ProcessVehicle(GDVehicleObject vehicle)
        {
            // A vehicle with no weapon array contributes nothing. Null weapons inside the array
            // are handled by GetTargettedObject.
            if (vehicle != null && vehicle.Weapons != null)
            {
                // For each weapon...
                int numWeapons = vehicle.Weapons.Length;
                for (int weaponIndex = 0; weaponIndex < numWeapons; ++weaponIndex)
                {
                    GDWeaponComponent weapon = vehicle.Weapons[weaponIndex];

                    // Get it's targeted GDTargetableObject.
                    GDObject targetedObject = GetTargettedObject(weapon);
                                    
                    // Add an entry in the dictionary to indicate the two are connected.
                    if (targetedObject != null)
                    {
                        AddEntry(targetedObject, vehicle.Entrant, weapon);
                    }
                }
            }
        }
        
        /// <summary>
        /// Only weapons that can activate, or are already active, report a target. Every other
        /// activatability yields null, so those weapons are not recorded.
        /// </summary>
        private GDObject GetTargettedObject(GDWeaponComponent weapon)
        {
            GDObject targettedObject = null;
            
            // Ask the GDWeaponComponent what instance it is targetting.
            if (weapon != null)
            {
                GDWeaponComponent.EActivatability weaponActivatability = weapon.Activatability;
                switch (weaponActivatability)
                {
                    case GDWeaponComponent.EActivatability.CanActivate:
                    case GDWeaponComponent.EActivatability.CantActivateAlreadyActive:
                        {
                            GDTargettingInstance targettingInstance = weapon.Targetting;
                            if (targettingInstance != null)
                            {
                                targettedObject = targettingInstance.CurrentTarget;
                            }
                            break;
                        }

                    default:
                        break;
                }
            }
            
            return targettedObject;
        }
        
        /// <summary>
        /// Entries and sets are created on first sight and never removed here. The dictionaries
        /// grow with each new object/entrant pair seen.
        /// </summary>
        private void AddEntry(GDObject targetedObject, GDEntrantObject targetingObject, GDWeaponComponent targetingWeapon)
        {
            // Get the targeting entry for this target's object.
            TargetingEntry targetingEntry = null;
            if (!m_targetedObjects.TryGetValue(targetedObject, out targetingEntry))
            {
                // If don't have a targeting entry for this target then create one.
                targetingEntry = new TargetingEntry();
                m_targetedObjects.Add(targetedObject, targetingEntry);                
            }
            
            // See if this is the first weapon on the targeting object that is targeting
            // the target.
            HashSet<GDWeaponComponent> weaponSet = null;
            if (!targetingEntry.TryGetValue(targetingObject, out weaponSet))
            {
                // If it is then add it.
                weaponSet = new HashSet<GDWeaponComponent>();
                // Each new set is also listed for clearing, so the next Update empties it.
                targetingEntry.Add(targetingObject, weaponSet);
                
                // It is also stored here for quick per frame resets.
                m_hashSetsQuickReference.Add(weaponSet);
            }
            
            // Add the weapon to the specific weapon set (hash set so we won't add duplicate weapons).
            if (weaponSet != null)
            {
                // The same weapon reported twice in one frame is stored once.
                weaponSet.Add(targetingWeapon);
            }
        }        
    
        //===========================================================================
        // Private data:
        //===========================================================================
        private static TargetTrackingSubsystem s_instance = null;
        
        /// <summary>
        /// Initial capacity only. The list grows past 32 sets if needed.
        /// </summary>
        private const int s_numQuickReferenceSetters = 32;
        
        // For each GDTargetableObject in the scene store what TargetingEntries are
        // activated on it this frame.
        private Dictionary<GDObject, TargetingEntry> m_targetedObjects = new Dictionary<GDObject, TargetingEntry>();
        
        // We want to call clear on the hash sets we stored at the start of this frame.
        // We can't Clear the entire TargetingEntries dictionary as we would lose data between the frames.
        private List<HashSet<GDWeaponComponent>> m_hashSetsQuickReference = new List<HashSet<GDWeaponComponent>>(s_numQuickReferenceSetters);
    }
}

/*
 * Keeps a player's per-vehicle customisation choices and selected title in two forms:
 * cloud-authored lists and ids, and network-shared serialised structs and a title index. The
 * instance with authority turns cloud data into the serialised form after reads and before writes.
 * Other instances rebuild the readable form from what the network delivered. Vehicle lookups
 * create missing entries and, when given an unlocks object, swap in default parts that are
 * unavailable or not owned.
 */
using Engine;
using Engine.DataAccessSystem;
using System.Collections.Generic;
using UI;
using UnityEngine;
using Gameplay;
using Gameplay.Progression;
using Progression;
using System;
using System.Xml.Serialization;

namespace Player
{
    [DebugLogOptions(16755801, typeof(DAOPlayerCustomisation), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    public class DAOPlayerCustomisation : DataAccessObject
    {
        /// <summary>
        /// One entry per vehicle, matched by name; the serialised list mirrors it entry for entry
        /// and in the same order.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, null)]
        public List<VehicleChoice> VehicleCustomisations;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, "")] 
        public string SelectedTitleUnlockId;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkShared, null)]
        public List<VehicleChoiceSerialized> VehicleCustomisationsSerialized = null;
        
        /// <summary>
        /// Network form of the selected title, derived from SelectedTitleUnlockId; it is 0 when the
        /// id matches no unlock.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.NetworkShared | DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, (short)0)]
        public short SelectedTitleUnlockIndex;

        public UnlockDescription GetTitleUnlockDescription()
        {
            // Looks the title up by id. If nothing matches, the default title is selected through
            // this object's data manager and the lookup is repeated, which can still give null.
            UnlockDescription titleUnlock = ProgressionSystem.Instance().GetUnlockDescriptionFromId(SelectedTitleUnlockId);
            if (titleUnlock == null)
            {
                CustomisationSystem.Instance().SelectDefaultTitle(DataManager);
                titleUnlock = ProgressionSystem.Instance().GetUnlockDescriptionFromId(SelectedTitleUnlockId);
            }
            return titleUnlock;
        }

        public string GetTitleLoctag()
        {
            UnlockDescription titleUnlock = GetTitleUnlockDescription();
            if (titleUnlock != null)
            {
                // Only a PlayerTitleDescription carries a loc tag; any other unlock type, or no
                // unlock at all, gives null.
                PlayerTitleDescription titleDescription = titleUnlock as PlayerTitleDescription;
                if (titleDescription != null)
                {
                    return titleDescription.m_titleLocTag;
                }
            }
            return null;
        }

        public override void Reset(DataAccessPropertyFlags flags)
        {
            base.Reset(flags);

            // A cloud reset rebuilds defaults. Every vehicle marked available in master gets a
            // customisation forced to default parts, and then both serialised forms are refreshed
            // so the network data matches.
            if ((flags & DataAccessPropertyFlags.CloudAuthored) != 0)
            {
                VehicleLoaderModule vehicleLoaderInstance = VehicleLoaderModule.Instance();
                int numVehicles = vehicleLoaderInstance.GetVehicleCount();
                for (int v = 0; v < numVehicles; ++v)
                {
                    VehicleProperties vehicleProperties = vehicleLoaderInstance.GetVehicleProperties(v);
                    if (vehicleProperties.AvailableInMaster == true)
                    {
                        // With no unlocks object, the validity and ownership tests are switched
                        // off, but forceToDefault still resets every customisation type to its
                        // default.
                        GetVehicleCustomisation(vehicleProperties, null, true);
                    }
                }
                UpdateVehicleCustomisationsToSerialized();

                UpdateTitleToSerialized();
            }
        }

        public override void Read(DataAccessPropertyFlags flags)
        {
            base.Read(flags);

            // The authority turns freshly read cloud data into network form. Other instances turn
            // received network data back into the vehicle list and title id.
            if (DataManager.GetAuthority() == true)
            {
                if ((flags & DataAccessPropertyFlags.CloudAuthored) != 0)
                {
                    UpdateVehicleCustomisationsToSerialized();

                    UpdateTitleToSerialized();
                }
            }
            else
            {
                if ((flags & DataAccessPropertyFlags.NetworkShared) != 0)
                {
                    UpdateVehicleCustomisationsFromSerialized();

                    UpdateTitleFromSerialized();
                }                
            }

            // A front-end info signal carries the title index, so instances without authority
            // refresh the title id from it even when no shared data was read.
            if (DataManager.GetAuthority() == false)
            {
                if ((flags & DataAccessPropertyFlags.NetworkSignal_FrontEndInfo) != 0)
                {
                    UpdateTitleFromSerialized();
                }
            }
        }

        public override void Write(DataAccessPropertyFlags flags)
        {
            // Serialised fields are refreshed before base.Write so that the written values reflect
            // the current choices; running base.Write first would send the previous values.
            if (DataManager.GetAuthority() == true)
            {
                if ((flags & DataAccessPropertyFlags.NetworkShared) != 0)
                {
                    UpdateVehicleCustomisationsToSerialized();

                    UpdateTitleToSerialized();
                }

                if ((flags & DataAccessPropertyFlags.NetworkSignal_FrontEndInfo) != 0)
                {
                    UpdateTitleToSerialized();
                }
            }

            base.Write(flags);
        }

        public void UpdateTitleToSerialized()
        {
            //Update the DAO title selected id into the networked index
            UnlockDescription gameTitleUnlock = ProgressionSystem.Instance().GetUnlockDescriptionFromId(SelectedTitleUnlockId);
            if (gameTitleUnlock != null)
            {
                // The unlock's index is narrowed to short to fit the networked field.
                SelectedTitleUnlockIndex = (short)gameTitleUnlock.Index;
            }
            else
            {
                SelectedTitleUnlockIndex = 0;
            }
        }
        public void UpdateTitleFromSerialized()
        {
            //Update from networked index into networked id selected
            UnlockDescription gameTitleUnlock = ProgressionSystem.Instance().GetUnlockDescriptionFromIndex(SelectedTitleUnlockIndex);
            if (gameTitleUnlock != null)
            {
                SelectedTitleUnlockId = gameTitleUnlock.name;
            }
            else
            {
                // An index with no matching unlock clears the id to an empty string.
                SelectedTitleUnlockId = string.Empty;
            }
        }
        public void UpdateVehicleCustomisationsToSerialized()
        {
            int numVehicles = VehicleCustomisations.Count;
            // The list is cleared and rebuilt, so the serialised list ends with the same count and
            // order as VehicleCustomisations. Both lists must already exist.
            VehicleCustomisationsSerialized.Clear();
            for (int v = 0; v < numVehicles; ++v)
            {
                VehicleCustomisationsSerialized.Add(VehicleCustomisations[v].ToSerializedStruct());
            }
        }
        public void UpdateVehicleCustomisationsFromSerialized()
        {
            if (VehicleCustomisationsSerialized == null)
            {
                return;
            }

            // Entries are matched by position. If the local list is shorter, new choices are
            // appended first: with 2 local and 3 received entries, one is added and all three are
            // filled. Local entries beyond the received count are left unchanged.
            int numVehicles = VehicleCustomisationsSerialized.Count;
            for (int v = 0; v < numVehicles; ++v)
            {
                if (VehicleCustomisations.Count <= v)
                {
                    VehicleChoice choice = new VehicleChoice();
                    VehicleCustomisations.Add(choice);
                }
                VehicleCustomisations[v].Fill(VehicleCustomisationsSerialized[v]);
            }
        }

        /// <summary>
        /// Passes both the validity and the ownership tests on to the internal lookup, which then
        /// keeps each test only when its own conditions hold.
        /// </summary>
        public VehicleChoice GetVehicleCustomisation(VehicleProperties vehicleReference, DAOPlayerUnlocks daoPlayerUnlocks, bool forceToDefault = false)
        {
            //Quick accessor (without validity and ownership tests)
            return GetVehicleCustomisationInternal(vehicleReference, true, true, daoPlayerUnlocks, forceToDefault);
        }
        private VehicleChoice GetVehicleCustomisationInternal(VehicleProperties vehicleReference, bool testValidity, bool testOwnership, DAOPlayerUnlocks daoPlayerUnlocks, bool forceToDefault)
        {
            VehicleChoice customisation = null;

            // Linear search for a stored entry whose name equals the vehicle's name; the first
            // match wins.
            int numVehicles = VehicleCustomisations.Count;

            // Check if the player has customisations saved for the vehicle and select that.
            for (int v = 0; v < numVehicles; ++v)
            {
                VehicleChoice curCustomisation = VehicleCustomisations[v];

                if (curCustomisation.m_vehicleName == vehicleReference.VehicleName)
                {
                    customisation = curCustomisation;
                    break;
                }
            }
            // If the player does not have customisations saved for the vehicle, create a customisations set.
            if (customisation == null)
            {
                // A new entry has no parts chosen yet, so the validity test is forced on for it.
                customisation = new VehicleChoice();
                customisation.m_vehicleName = vehicleReference.name;
                VehicleCustomisations.Add(customisation);

                testValidity = true;
            }

            if (testOwnership)
            {
                // Ownership is checked only when an unlocks object is given and this instance has
                // authority.
                testOwnership = daoPlayerUnlocks != null && DataManager.GetAuthority() == true;
            }

            if (testValidity)
            {
                // Validity needs the unlocks object too; without it only forceToDefault can
                // trigger the part checks.
                testValidity = daoPlayerUnlocks != null;
            }

            // Check if the selected parts are valid and still owned. If not switch to the default unlock part.
            if (testValidity || testOwnership || forceToDefault)
            {
                CustomisationSystem customisationSystem = CustomisationSystem.Instance();
                // Walks every customisation type by integer, which treats the enum as running from
                // 0 to its count minus one.
                int numTypes = EnumUtils.Count<EVehicleCustomisationType>();
                for (int t = 0; t < numTypes; ++t)
                {
                    UnlockDescription unlockDescription = customisation.GetSelectedUnlockDescription((EVehicleCustomisationType)t);
                    // A missing selection, or a forced reset, takes the default part for that type
                    // and skips the remaining checks for it.
                    if ((unlockDescription == null) || forceToDefault == true)
                    {
                        customisationSystem.SelectDefault(DataManager, (EVehicleCustomisationType)t, vehicleReference);
                        continue;
                    }

                    if (testValidity == true)
                    {
                        // Date validity is recomputed against the server date and time before the
                        // Available flag is read.
                        DateTime serverDateTime = UiServer.Instance().ServerDateTime.GetServerDateTimeOrOffline(true);
                        unlockDescription.ComputeDateValidity(ref serverDateTime);
                    }

                    // unlockIsValid is true when the part lacks the Available flag, and
                    // unlockIsOwned is true when the player does not hold the unlock. Either one
                    // replaces the part with the default for its type.
                    bool unlockIsValid = testValidity && ((unlockDescription.Validity & UnlockDescription.ValidityFlags.Available) == 0);
                    bool unlockIsOwned = testOwnership && (daoPlayerUnlocks.HasUnlock(unlockDescription) == false);

                    if (unlockIsValid || unlockIsOwned)
                    {
                        customisationSystem.SelectDefault(DataManager, (EVehicleCustomisationType)t, vehicleReference);
                    }
                }
            }

            return customisation;
		}
    }
}

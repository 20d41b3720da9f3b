/*
 * Tracks which unlockable items one player owns and which are still marked new, and stores
 * luck-protection values per luck type and per vehicle. Reset seeds the luck-protection containers
 * from each LuckProtection's BaseModifier held by the ProgressionSystem singleton, and the three
 * Get*Instance methods pair a stored value with that same definition. The counting methods
 * assemble select rules for a CountingType and hand them, with this object, to
 * ProgressionSystem.BuildListOfUnlocks. HasUnlock decides ownership from defaults, reward type,
 * DLC ownership or the Unlocks list, and AddUnlock and RemoveFromNewList keep the two name lists
 * current.
 */
using static DLCModule;
using Engine.DataAccessSystem;
using Gameplay;
using Gameplay.Progression;
using Progression;
using Progression.Shared;
using System.Collections.Generic;

namespace Player
{
    [Engine.DebugLogOptions(
        Engine.DebugManager_Log.EEntry.Data_Stats,
        typeof(DAOPlayerUnlocks),
        ShowLog = Engine.DebugEntryManager.ShowLogMode.On,
        ShowHierarchyIndicator = false,
        ShowTimeStamp = false,
        ShowPropertyLayout = true)
    ]
    public class DAOPlayerUnlocks : DataAccessObject
    {
        /// <summary>
        /// Names reached through the list path of HasUnlock; AddUnlock never adds default or
        /// Duplicates items here, nor DLC items whose pack is already owned.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored)]
        public List<string> Unlocks;

        /// <summary>
        /// Names shown as new; AddUnlock appends here only when it also appends to Unlocks, and
        /// RemoveFromNewList takes one entry out.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored)]
        public List<string> NewUnlocks;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public LuckTypeEnumeratedProtectionValue LuckProtectionValues;

        /// <summary>
        /// One value per vehicle index, sized by GetVehicleCount in Reset; both vehicle arrays
        /// share that length.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public LuckProtectionValue[] LuckProtectionUsedVehicleValues;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public LuckProtectionValue[] LuckProtectionVehicleSpreadValue;

        /// <summary>
        /// Builds a fresh wrapper around the system's LuckProtection definition for the type and
        /// sets its Value from the slot at the enum's integer value, so the container must hold an
        /// entry for every luck type, as Reset provides.
        /// </summary>
        public LuckProtectionInstance GetLuckProtectionInstance(LuckProtection.ELuckType type)
        {
            ProgressionSystem prog = ProgressionSystem.Instance();
            return new LuckProtectionInstance(prog.GetLuckProtection(type)) { Value = LuckProtectionValues[(int)type] };
        }

        /// <summary>
        /// vehicleIndex must lie in 0..length-1 of the array built by Reset; an index at or past
        /// the vehicle count of that reset throws IndexOutOfRangeException.
        /// </summary>
        public LuckProtectionInstance GetUsedVehicleLuckProtectionInstance(int vehicleIndex)
        {
            ProgressionSystem prog = ProgressionSystem.Instance();
            return new LuckProtectionInstance(prog.GetLuckProtection(LuckProtection.ELuckType.UsedVehicleBiasing)) { Value = LuckProtectionUsedVehicleValues[vehicleIndex] };
        }

        /// <summary>
        /// Same pattern as the used-vehicle variant, reading the VehicleSpreadBiasing definition
        /// and the spread array.
        /// </summary>
        public LuckProtectionInstance GetVehicleSpreadProtectionInstance(int vehicleIndex)
        {
            ProgressionSystem prog = ProgressionSystem.Instance();
            return new LuckProtectionInstance(prog.GetLuckProtection(LuckProtection.ELuckType.VehicleSpreadBiasing)) { Value = LuckProtectionVehicleSpreadValue[vehicleIndex] };
        }

        // this enum is used for ease of callng the counting function. Do not make these field directly accessible.
        public enum CountingType
        {
            PlayerBioOwned,
            PlayerBioTotal,
            VehicleCategorySpecificOwned,
            VehicleCategorySpecificTotal,
            VehicleSpecificOwned,
            VehicleSpecificTotal,
        }
        /// <summary>
        /// Counts the list built for the given rules; rewardType defaults to null and only the
        /// VehicleCategorySpecific cases read it, while vehicleProperties is read only by the four
        /// vehicle cases.
        /// </summary>
        public int ComputeNumberOfAvailableUnlocks(CountingType countingType, VehicleProperties vehicleProperties, ERewardType? rewardType = null)
        {
            List<UnlockDescription> filteredUnlocks = _ComputeNumberOfAvailableUnlocks(countingType, vehicleProperties, rewardType);
            return filteredUnlocks.Count;
        }

        /// <summary>
        /// Same count, plus hasNewItems set true if any listed unlock is in NewUnlocks; the scan
        /// stops at the first hit, and an empty list leaves it false.
        /// </summary>
        public int ComputeNumberOfAvailableUnlocks(CountingType countingType, VehicleProperties vehicleProperties, ERewardType? rewardType,out bool hasNewItems)
        {
            hasNewItems = false;
            List<UnlockDescription> filteredUnlocks = _ComputeNumberOfAvailableUnlocks(countingType, vehicleProperties, rewardType);
            for (int i = 0; i < filteredUnlocks.Count; i++)
            {
                if (IsNew(filteredUnlocks[i]))
                {
                    hasNewItems = true;
                    break;
                }
            }

            return filteredUnlocks.Count;
        }

        private List<UnlockDescription> _ComputeNumberOfAvailableUnlocks(CountingType countingType, VehicleProperties vehicleProperties, ERewardType? rewardType)
        {
            UnlockDescriptionTreeHelper.LayerRequest layerRequest = new UnlockDescriptionTreeHelper.LayerRequest();
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Leaf);

            UnlockDescriptionTreeHelper.SelectRequest selectRequest = new UnlockDescriptionTreeHelper.SelectRequest();
            selectRequest.m_daoPlayerUnlocks = this;

            // Each Owned case adds the same rules as its Total case plus one Owned rule. The
            // PlayerBio cases ignore vehicleProperties and rewardType; the vehicle cases add two
            // Vehicle rules, one with vehicleProperties and one with null. A value outside the six
            // cases adds no select rules.
            switch (countingType)
            {
                case CountingType.PlayerBioOwned:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, true, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Owned, true, false, true, false));
                    break;
                case CountingType.PlayerBioTotal:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, true, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    break;
                // The VehicleCategorySpecific cases filter by the caller's rewardType, while the
                // VehicleSpecific cases add a rule on ERewardType.PlayerTitle instead; all vehicle
                // cases pass false as the Valid rule's third argument where the PlayerBio cases
                // pass true.
                case CountingType.VehicleCategorySpecificOwned:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, vehicleProperties, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, null, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, rewardType, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Owned, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    break;
                case CountingType.VehicleCategorySpecificTotal:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, vehicleProperties, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, null, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, rewardType, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    break;
                case CountingType.VehicleSpecificOwned:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, vehicleProperties, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, null, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Owned, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.PlayerTitle, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    break;
                case CountingType.VehicleSpecificTotal:
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, false, true, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, vehicleProperties, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Vehicle, null, true, false, false));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.Prize, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.UnlockConditionType, EUnlockConditionType.DLC, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.PlayerTitle, false, false, true));
                    selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.Duplicates, false, false, true));
                    break;
            }
            // The sort request is left empty; callers use only the number of entries or whether
            // one is new, never their order.
            UnlockDescriptionTreeHelper.SortRequest sortRequest = new UnlockDescriptionTreeHelper.SortRequest();

            // build tree from all unlocks
            ProgressionSystem prog = ProgressionSystem.Instance();
            List<UnlockDescription> filteredUnlocks = prog.BuildListOfUnlocks(layerRequest, selectRequest, sortRequest);

            return filteredUnlocks;
        }

        public override void Reset(DataAccessPropertyFlags flags)
        {
            // Runs first so the luck-protection containers assigned in the branch below are the
            // last writes to those fields in this call.
            base.Reset(flags);

            // use starting point if cloud authored and we are not skipping full cloud load!
            if ((flags & DataAccessPropertyFlags.CloudAuthored) != 0)
            {
                ProgressionSystem prog = ProgressionSystem.Instance();

                // A new container replaces any previous one, and slot i receives luck type i's
                // BaseModifier; the cast from i relies on the enum covering 0..count-1 so
                // GetLuckProtectionInstance finds every slot.
                LuckProtectionValues = new LuckTypeEnumeratedProtectionValue();
                int luckTypeCount = Engine.EnumUtils.Count<LuckProtection.ELuckType>();
                for(int i = 0; i < luckTypeCount; ++i)
                {
                    LuckProtection luckType = prog.GetLuckProtection((LuckProtection.ELuckType)i);
                    LuckProtectionValues[i] = new LuckProtectionValue(luckType.BaseModifier);
                }

                // Both vehicle arrays are rebuilt at the current vehicle count, so every index in
                // 0..vehicleCount-1 gets a value built from the matching biasing definition's
                // BaseModifier.
                int vehicleCount = prog.GetVehicleCount();
                LuckProtectionUsedVehicleValues = new LuckProtectionValue[vehicleCount];
                LuckProtectionVehicleSpreadValue = new LuckProtectionValue[vehicleCount];

                LuckProtection usedVehicleLuckProtection = prog.GetLuckProtection(LuckProtection.ELuckType.UsedVehicleBiasing);
                LuckProtection vehicleSpreadLuckProtection = prog.GetLuckProtection(LuckProtection.ELuckType.VehicleSpreadBiasing);

                for (int i = 0; i < vehicleCount; ++i)
                {
                    LuckProtectionUsedVehicleValues[i] = new LuckProtectionValue(usedVehicleLuckProtection.BaseModifier);
                    LuckProtectionVehicleSpreadValue[i] = new LuckProtectionValue(vehicleSpreadLuckProtection.BaseModifier);
                }
            }
        }

        /// <summary>
        /// The checks run in order and the first match decides: default unlocks and Duplicates
        /// rewards count as owned, a description whose m_dlc differs from DLCPack_Max takes its
        /// answer from CustomisationSystem's DLC ownership, and only the rest are looked up by name
        /// in Unlocks. A DLC item therefore reads false while its pack is unowned, even if its name
        /// is in Unlocks.
        /// </summary>
        public bool HasUnlock(UnlockDescription unlockDescription)
        {
            bool hasUnlock = false;
            if (unlockDescription.m_unlockedByDefault)
            {
                hasUnlock = true;
            }
            else if (unlockDescription.GetUnlockType() == ERewardType.Duplicates)
            {
                hasUnlock = true;
            }
            else if (unlockDescription.m_dlc != ContentID.DLCPack_Max)
            {
                CustomisationSystem custom = CustomisationSystem.Instance();
                hasUnlock = custom.IsDLCOwned(unlockDescription.m_dlc);
            }
            else
            {
                hasUnlock = HasUnlock(unlockDescription.name);
            }
            return hasUnlock;
        }
        /// <summary>
        /// A linear Contains over the list, matching names exactly.
        /// </summary>
        private bool HasUnlock(string unlockId)
        {
            return Unlocks.Contains(unlockId);
        }

        private bool IsNew(string unlockId)
        {
            return NewUnlocks.Contains(unlockId);
        }

        /// <summary>
        /// New state is looked up by name only, without the default, Duplicates or DLC checks that
        /// HasUnlock applies.
        /// </summary>
        public bool IsNew(UnlockDescription unlockDescription)
        {
            return IsNew(unlockDescription.name);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a name listed twice stays new after
        /// one call.
        /// </summary>
        public void RemoveFromNewList(UnlockDescription unlockDescription)
        {
            if (IsNew(unlockDescription))
            {
                NewUnlocks.Remove(unlockDescription.name);
            }
        }

        /// <summary>
        /// Returns true only when the name is appended. Items HasUnlock already reports as owned,
        /// including default, Duplicates and owned-DLC items, return false and go into neither
        /// list, whatever addToNew says.
        /// </summary>
        public bool AddUnlock(UnlockDescription unlockDescription, bool addToNew)
        {
            if (!HasUnlock(unlockDescription))
            {
                Unlocks.Add(unlockDescription.name);
                if (addToNew)
                {
                    NewUnlocks.Add(unlockDescription.name);
                }
                return true;
            }
            return false;
        }
    }
}

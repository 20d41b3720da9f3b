/*
 * Supplies the game-side data that the base RewardGenerator draws rewards from. It reports the
 * vehicle count, how many rewards exist and which one sits at an index for a vehicle, reward type
 * and rarity in the progression system's boxes unlock tree, and whether CurrentPersona owns a
 * reward. It also provides that persona's luck protection records, random numbers and warnings. A
 * vehicle index of -1 selects the sAll branch and the generic luck records. CurrentPersona has to
 * be set before the ownership and luck overrides run, because each reads the persona's unlocks
 * DAO.
 */
using Engine;
using Engine.UiCommon;
using Player;
using System;
using Progression;
using Progression.Shared;

namespace Gameplay.Progression
{
    public class GameRewardGenerator : RewardGenerator
    {
        public GameRewardGenerator(ProgressionRewardData rewardData, ProgressionSystem progressionSystem)
            : base(rewardData)
        {
            m_progressionSystem = progressionSystem;
            // Seeded from the current UTC time in ticks, narrowed to int, so the sequence is not
            // fixed from run to run.
            int seed = (int)TimeFormatter.ForceGetUTCTime().Ticks;
            m_random = new System.Random(seed);
        }

        public Persona CurrentPersona
        {
            get { return m_currentPersona; }
            set
            {
                if (m_currentPersona != value)
                {
                    m_currentPersona = value;
                }
            }
        }

        protected override int GetVehicleCount()
        {
            return m_progressionSystem.GetVehicleCount();
        }

        protected override int GetRewardCount(int vehicleIndex, ERewardType type, ERarityType rarity)
        {
            // Index -1 stands for rewards that fit any vehicle; any other index is resolved to
            // that vehicle's properties, which serve as the tree key.
            object vehicleReference = global::Progression.UnlockDescriptionTreeHelper.sAll;
            if (vehicleIndex != -1)
            {
                VehicleLoaderModule vehicleLoaderModule = VehicleLoaderModule.Instance();
                vehicleReference = vehicleLoaderModule.GetVehicleProperties(vehicleIndex);
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode vehicleTree = null;
            m_progressionSystem.UnlockDescriptionsTreeForBoxes.m_children.TryGetValue(vehicleReference, out vehicleTree);
            // A missing level, whether vehicle, type or rarity, yields 0 rewards instead of
            // throwing.
            if (vehicleTree == null)
            {
                return 0;
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode typeTree = null;
            vehicleTree.m_children.TryGetValue(type, out typeTree);
            if (typeTree == null)
            {
                return 0;
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode rarityTree = null;
            typeTree.m_children.TryGetValue(rarity, out rarityTree);
            if (rarityTree == null)
            {
                return 0;
            }
            // The rarity node's Width is taken as the reward count, and GetRewardDescription uses
            // the same Width as its index bound.
            return rarityTree.Width;
        }

        protected override RewardDescription GetRewardDescription(int vehicleIndex, ERewardType type, ERarityType rarity, int rewardIndex)
        {
            object vehicleReference = global::Progression.UnlockDescriptionTreeHelper.sAll;
            if (vehicleIndex != -1)
            {
                VehicleLoaderModule vehicleLoaderModule = VehicleLoaderModule.Instance();
                vehicleReference = vehicleLoaderModule.GetVehicleProperties(vehicleIndex);
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode vehicleTree = null;
            m_progressionSystem.UnlockDescriptionsTreeForBoxes.m_children.TryGetValue(vehicleReference, out vehicleTree);
            if (vehicleTree == null)
            {
                return null;
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode typeTree = null;
            vehicleTree.m_children.TryGetValue(type, out typeTree);
            if (typeTree == null)
            {
                return null;
            }
            global::Progression.UnlockDescriptionTreeHelper.TreeNode rarityTree = null;
            typeTree.m_children.TryGetValue(rarity, out rarityTree);
            if (rarityTree == null)
            {
                return null;
            }
            // Indices at or beyond Width give null; a negative index passes this check but never
            // matches in the loop below, so it also ends with null.
            if (rarityTree.Width <= rewardIndex)
            {
                return null;
            }

            int index = 0;
            // Children are counted in enumeration order, so index 2 returns the third child met;
            // the walk is linear in the index.
            foreach (var rarityItem in rarityTree.m_children)
            {
                if (index == rewardIndex)
                {
                    var unlocksLeaf = rarityItem.Value as global::Progression.UnlockDescriptionTreeHelper.Leaf;
                    var unlockDescription = unlocksLeaf.m_description;
                    // Only the unlock's name is kept as the reward ID; GetRewardOwned resolves it
                    // back through the progression system.
                    RewardDescription rewardDescription = new RewardDescription
                    {
                        m_vehicleIndex = vehicleIndex,
                        m_rewardType = type,
                        m_rarityType = rarity,
                        m_rewardId = unlockDescription.name,
                        m_rewardIndex = rewardIndex
                    };
                    return rewardDescription;
                }
                ++index;
            }

            return null;
        }

        protected override bool GetRewardOwned(RewardDescription reward)
        {
            // Ownership is checked against CurrentPersona's unlocks DAO.
            DAOPlayerUnlocks unlocksDAO = CurrentPersona.GetDAO<DAOPlayerUnlocks>();
            global::Progression.UnlockDescription unlockDescription = m_progressionSystem.GetUnlockDescriptionFromId(reward.m_rewardId);
            return unlocksDAO.HasUnlock(unlockDescription);
        }

        protected override LuckProtectionInstance GetVehicleSpreadLuckProtection(int vehicleIndex)
        {
            if (vehicleIndex == -1)
            {
                // Index -1 uses the generic spread-biasing record; any other index gets the
                // persona's per-vehicle spread record.
                return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetLuckProtectionInstance(LuckProtection.ELuckType.GenericSpreadBiasing);
            }
            return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetVehicleSpreadProtectionInstance(vehicleIndex);
        }

        protected override LuckProtectionInstance GetVehicleUseLuckProtection(int vehicleIndex)
        {
            if (vehicleIndex == -1)
            {
                // Same split as the spread protection, using the used-vehicle records.
                return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetLuckProtectionInstance(LuckProtection.ELuckType.GenericUsedBiasing);
            }
            return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetUsedVehicleLuckProtectionInstance(vehicleIndex);
        }

        protected override LuckProtectionInstance GetItemTypeLuckProtection(ERewardType type)
        {
            // Starts as ItemType_Duplicate, which any reward type not listed in the switch keeps.
            LuckProtection.ELuckType luckType = LuckProtection.ELuckType.ItemType_Duplicate;
            switch (type)
            {
                case ERewardType.Emote:
                    luckType = LuckProtection.ELuckType.ItemType_Emote;
                    break;
                case ERewardType.KillMarker:
                    luckType = LuckProtection.ELuckType.ItemType_KillMarker;
                    break;
                case ERewardType.KillScreenGraphic:
                    luckType = LuckProtection.ELuckType.ItemType_KillScreenGraphic;
                    break;
                case ERewardType.PlayerTitle:
                    luckType = LuckProtection.ELuckType.ItemType_PlayerTitle;
                    break;
                case ERewardType.VehicleSkin:
                    luckType = LuckProtection.ELuckType.ItemType_Skin;
                    break;
                case ERewardType.Duplicates:
                    luckType = LuckProtection.ELuckType.ItemType_Duplicate;
                    break;
            }
            return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetLuckProtectionInstance(luckType);
        }

        protected override LuckProtectionInstance GetRarityTypeLuckProtection(ERarityType rarity)
        {
            // Also starts as ItemType_Duplicate, so an unlisted rarity gets the duplicate record
            // rather than a rarity one.
            LuckProtection.ELuckType luckType = LuckProtection.ELuckType.ItemType_Duplicate;
            switch (rarity)
            {
                case ERarityType.Common:
                    luckType = LuckProtection.ELuckType.Rarity_Common;
                    break;
                case ERarityType.Rare:
                    luckType = LuckProtection.ELuckType.Rarity_Rare;
                    break;
                case ERarityType.Epic:
                    luckType = LuckProtection.ELuckType.Rarity_Epic;
                    break;
                case ERarityType.Legendary:
                    luckType = LuckProtection.ELuckType.Rarity_Legendary;
                    break;
            }
            return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetLuckProtectionInstance(luckType);
        }

        protected override LuckProtectionInstance GetNoveltyLuckProtection()
        {
            return CurrentPersona.GetDAO<DAOPlayerUnlocks>().GetLuckProtectionInstance(LuckProtection.ELuckType.Novelty);
        }

        protected override double GetRandomDouble()
        {
            // Values lie in [0, 1) and come from the generator seeded in the constructor.
            return m_random.NextDouble();
        }

        protected override void LogWarning(string message)
        {
            // Prefixes the message with the class name before logging.
            DebugLog.LogWarning(System.String.Format("GameRewardGenerator: {0}", message));
        }

        private ProgressionSystem m_progressionSystem;
        private System.Random m_random;
        private Persona m_currentPersona;
    }
}

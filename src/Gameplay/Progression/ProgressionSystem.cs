using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.UiCommon;
using Player;
using Progression;
using Progression.Shared;

namespace Gameplay.Progression
{
    /// <summary>
    /// The player progression: levels and XP (ProgressionProperties), the unlock descriptions and
    /// their trees, the awards given to a persona (XP, boxes, duplicates as coins, unlocks and
    /// trophies), the boxes opened through the reward generator, and the configuration the online
    /// services send at login (divisions, prizes, scoring constants).
    /// </summary>
    public class ProgressionSystem : GameModule
    {
        public enum AwardType
        {
            XP,
            Boxes,
            Duplicates,
            Unlock,
            Trophies
        }

        public enum AwardReason
        {
            Match,
            LevelUp,
            Box,
            Achievement,
            EventReward,
            PromotionPrize,
            SeasonEnded,
            Streak,
            CustomerSupport
        }

        /// <summary>
        /// One award: what (type and amount, or the unlock's id) and why.
        /// </summary>
        [Serializable]
        public class AwardDescription
        {
            public AwardType m_type;
            public int m_amount;
            public AwardReason m_reason;
            public string m_awardId;

            public AwardDescription(AwardType type, int amount, AwardReason reason, string awardId = null)
            {
                m_type = type;
                m_amount = amount;
                m_reason = reason;
                m_awardId = awardId;
            }
        }

        private static ProgressionSystem s_instance;

        private ProgressionProperties m_progressionProperties;
        private OnlineServices.Contracts.ConfigurationResult m_configurationData;
        private int[] m_scoringConstants = new int[Enum.GetValues(typeof(ScoringConstantsTypes)).Length];
        private ProgressionRewardData m_rewardData = new ProgressionRewardData();
        private ProgressionLuckProtectionData m_luckProtectionData = new ProgressionLuckProtectionData();

        private UnlockDescription[] m_unlockDescriptions = new UnlockDescription[0];
        private List<UnlockDescription> m_orderedUnlockDescriptions = new List<UnlockDescription>();
        private Dictionary<string, UnlockDescription> m_unlockDescriptionsById = new Dictionary<string, UnlockDescription>();
        private UnlockDescriptionTreeHelper.TreeNode m_unlockDescriptionsTree = new UnlockDescriptionTreeHelper.TreeNode();
        private UnlockDescriptionTreeHelper.TreeNode m_unlockDescriptionsTreeForBoxes = new UnlockDescriptionTreeHelper.TreeNode();

        private GameRewardGenerator m_rewardGenerator;

        public ProgressionSystem()
        {
            s_instance = this;
        }

        public static ProgressionSystem Instance()
        {
            return s_instance;
        }

        public override void Initialise()
        {
            if (GameAssetSystem.IsLoaded())
            {
                OnGameAssetsLoaded();
            }
            else
            {
                GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
            }
        }

        public void OnGameAssetsLoaded()
        {
            m_progressionProperties = GameAssetSystem.GetAsset<ProgressionProperties>();
            m_rewardData = m_progressionProperties.RewardData;
            m_luckProtectionData = m_progressionProperties.LuckProtectionData;

            List<ScriptableObject> assets = GameAssetSystem.GetAssets<UnlockDescription>();
            m_unlockDescriptions = new UnlockDescription[assets.Count];
            m_orderedUnlockDescriptions.Clear();
            m_unlockDescriptionsById.Clear();
            DateTime now = TimeFormatter.ForceGetUTCTime();
            for (int i = 0; i < assets.Count; ++i)
            {
                UnlockDescription description = assets[i] as UnlockDescription;
                description.Index = i;
                description.ComputeValidity(ref now);
                m_unlockDescriptions[i] = description;
                m_orderedUnlockDescriptions.Add(description);
                m_unlockDescriptionsById[description.name] = description;
            }

            BuildTrees();
        }

        /// <summary>
        /// The tree of every valid unlock, by vehicle, type and rarity; and the same for the
        /// unlocks that boxes may hold.
        /// </summary>
        private void BuildTrees()
        {
            DateTime now = TimeFormatter.ForceGetUTCTime();

            UnlockDescriptionTreeHelper.LayerRequest layerRequest = new UnlockDescriptionTreeHelper.LayerRequest();
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Vehicle);
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Type);
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Rarity);
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Leaf);

            UnlockDescriptionTreeHelper.SelectRequest selectRequest = new UnlockDescriptionTreeHelper.SelectRequest();
            selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, true, true, false));
            UnlockDescriptionTreeHelper.GenerateTreeView(m_unlockDescriptionsTree, m_unlockDescriptions, layerRequest, selectRequest, new UnlockDescriptionTreeHelper.SortRequest(), ref now);

            UnlockDescriptionTreeHelper.SelectRequest boxSelectRequest = new UnlockDescriptionTreeHelper.SelectRequest();
            boxSelectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, true, true, false));
            boxSelectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.InBox, true, false, true, false));
            UnlockDescriptionTreeHelper.GenerateTreeView(m_unlockDescriptionsTreeForBoxes, m_unlockDescriptions, layerRequest, boxSelectRequest, new UnlockDescriptionTreeHelper.SortRequest(), ref now);
        }

        #region Data
        public ProgressionProperties ProgressionProperties
        {
            get { return m_progressionProperties; }
        }

        /// <summary>
        /// The game configuration sent by the online services at login; null before.
        /// </summary>
        public OnlineServices.Contracts.ConfigurationResult ConfigurationData
        {
            get { return m_configurationData; }
        }

        /// <summary>
        /// Indexed by ScoringConstantsTypes.
        /// </summary>
        public int[] ScoringConstants
        {
            get { return m_scoringConstants; }
        }

        public void OnLoginDataReceived(OnlineServices.Contracts.LoginDetails details)
        {
            m_configurationData = details.GameConfigurationData;
        }

        public LuckProtection GetLuckProtection(LuckProtection.ELuckType type)
        {
            return m_luckProtectionData.LuckProtections[(int)type];
        }

        public int GetVehicleCount()
        {
            return VehicleLoaderModule.Instance().GetVehicleCount();
        }

        /// <summary>
        /// True when the awards of the last event have all been given: Award gives each one at
        /// once, so none is ever waiting.
        /// </summary>
        public bool IsEventComplete
        {
            get { return true; }
        }
        #endregion

        #region Unlocks
        public UnlockDescriptionTreeHelper.TreeNode UnlockDescriptionsTree
        {
            get { return m_unlockDescriptionsTree; }
        }

        public UnlockDescriptionTreeHelper.TreeNode UnlockDescriptionsTreeForBoxes
        {
            get { return m_unlockDescriptionsTreeForBoxes; }
        }

        public List<UnlockDescription> OrderedUnlockDescription
        {
            get { return m_orderedUnlockDescriptions; }
        }

        public UnlockDescription GetUnlockDescriptionFromId(string unlockId)
        {
            UnlockDescription description = null;
            if (unlockId != null)
            {
                m_unlockDescriptionsById.TryGetValue(unlockId, out description);
            }
            return description;
        }

        public UnlockDescription GetUnlockDescriptionFromIndex(int index)
        {
            if (index < 0 || index >= m_unlockDescriptions.Length)
            {
                return null;
            }
            return m_unlockDescriptions[index];
        }

        public List<UnlockDescription> BuildListOfUnlocks(UnlockDescriptionTreeHelper.LayerRequest layerRequest, UnlockDescriptionTreeHelper.SelectRequest selectRequest, UnlockDescriptionTreeHelper.SortRequest sortRequest)
        {
            DateTime now = TimeFormatter.ForceGetUTCTime();
            UnlockDescriptionTreeHelper.TreeNode root = new UnlockDescriptionTreeHelper.TreeNode();
            UnlockDescriptionTreeHelper.GenerateTreeView(root, m_unlockDescriptions, layerRequest, selectRequest, sortRequest, ref now);
            return root.ToList(sortRequest);
        }

        /// <summary>
        /// The player titles to show the persona, owned or locked, in the unlocks' order.
        /// </summary>
        public List<UnlockDescription> BuildListOfTitlesToDisplay(Persona persona)
        {
            UnlockDescriptionTreeHelper.LayerRequest layerRequest = new UnlockDescriptionTreeHelper.LayerRequest();
            layerRequest.Add(UnlockDescriptionTreeHelper.LayerRuleType.Leaf);

            UnlockDescriptionTreeHelper.SelectRequest selectRequest = new UnlockDescriptionTreeHelper.SelectRequest();
            selectRequest.m_daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
            selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Valid, true, false, true, false));
            selectRequest.Add(new UnlockDescriptionTreeHelper.SelectRule(UnlockDescriptionTreeHelper.SelectRuleType.Type, ERewardType.PlayerTitle, true, true, false));

            UnlockDescriptionTreeHelper.SortRequest sortRequest = new UnlockDescriptionTreeHelper.SortRequest();
            sortRequest.m_daoPlayerUnlocks = selectRequest.m_daoPlayerUnlocks;
            return BuildListOfUnlocks(layerRequest, selectRequest, sortRequest);
        }

        /// <summary>
        /// The price in coins (duplicates) of an unlock, by its rarity.
        /// </summary>
        public int GetCostOfUnlock(UnlockDescription description)
        {
            return m_rewardData.GetUnlockCost(description.m_rarityType);
        }

        public bool CanAfford(Persona persona, UnlockDescription description)
        {
            return (int)persona.GetDAO<DAOPlayerProgression>().Duplicates >= GetCostOfUnlock(description);
        }

        /// <summary>
        /// Pays for and gives an unlock that can be bought; false when it can't be bought, is owned
        /// already or costs more than the persona has.
        /// </summary>
        public bool BuyUnlock(Persona persona, UnlockDescription description)
        {
            DAOPlayerUnlocks unlocks = persona.GetDAO<DAOPlayerUnlocks>();
            if (!description.m_availableForPurchase || unlocks.HasUnlock(description) || !CanAfford(persona, description))
            {
                return false;
            }

            DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = (int)progression.Duplicates - GetCostOfUnlock(description);
            return unlocks.AddUnlock(description, true);
        }
        #endregion

        #region Awards
        /// <summary>
        /// Gives the award to the persona; with addToHistory it is also listed in the awards of
        /// the current event.
        /// </summary>
        public void Award(Persona persona, AwardDescription award, bool addToHistory)
        {
            DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();

            switch (award.m_type)
            {
                case AwardType.XP:
                    AwardXp(persona, progression, award.m_amount, addToHistory);
                    break;
                case AwardType.Boxes:
                    progression.Boxes = (int)progression.Boxes + award.m_amount;
                    break;
                case AwardType.Duplicates:
                    progression.Duplicates = (int)progression.Duplicates + award.m_amount;
                    break;
                case AwardType.Unlock:
                    {
                        UnlockDescription description = GetUnlockDescriptionFromId(award.m_awardId);
                        if (description != null)
                        {
                            persona.GetDAO<DAOPlayerUnlocks>().AddUnlock(description, true);
                        }
                    }
                    break;
                case AwardType.Trophies:
                    {
                        DAOPlayerSeason season = persona.GetDAO<DAOPlayerSeason>();
                        season.Trophies = (short)(season.Trophies + award.m_amount);
                    }
                    break;
            }

            if (addToHistory)
            {
                AddToHistory(progression, award);
            }
        }

        /// <summary>
        /// Adds XP and takes the persona up the levels it passes; past the last level it starts
        /// again at level 1 with one more prestige. Each level gained gives a box.
        /// </summary>
        private void AwardXp(Persona persona, DAOPlayerProgression progression, int amount, bool addToHistory)
        {
            int level = (int)progression.Level;
            int prestige = (int)progression.Prestige;
            int xp = (int)progression.XP + amount;
            int levelsGained = ComputeLevelUps(ref level, ref prestige, ref xp);

            progression.XP = xp;
            progression.Level = level;
            progression.Prestige = prestige;

            if (levelsGained > 0)
            {
                Award(persona, new AwardDescription(AwardType.Boxes, levelsGained, AwardReason.LevelUp), addToHistory);
            }
        }

        /// <summary>
        /// Takes the first box of the persona, draws its rewards and gives them. An owned reward
        /// is given as its value in coins, listed before the unlock it doubles. The awards of the
        /// box replace the history.
        /// </summary>
        public void GenerateAndConsumeABox(Persona persona)
        {
            DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();
            if ((int)progression.Boxes <= 0)
            {
                return;
            }

            progression.Boxes = (int)progression.Boxes - 1;
            progression.AwardHistory = new List<AwardDescription>();
            AddToHistory(progression, new AwardDescription(AwardType.Boxes, -1, AwardReason.Box));

            if (m_rewardGenerator == null)
            {
                m_rewardGenerator = new GameRewardGenerator(m_rewardData, this);
            }
            m_rewardGenerator.CurrentPersona = persona;
            m_rewardGenerator.Initialise();

            DAOPlayerUnlocks unlocks = persona.GetDAO<DAOPlayerUnlocks>();
            RewardBox box = m_rewardGenerator.GenerateRewardBox();
            for (int i = 0; i < box.Rewards.Count; ++i)
            {
                UnlockDescription description = GetUnlockDescriptionFromId(box.Rewards[i].m_rewardId);
                if (description == null)
                {
                    continue;
                }

                if (unlocks.HasUnlock(description))
                {
                    Award(persona, new AwardDescription(AwardType.Duplicates, m_rewardData.GetDuplicateValue(description.m_rarityType), AwardReason.Box), true);
                    AddToHistory(progression, new AwardDescription(AwardType.Unlock, 0, AwardReason.Box, description.name));
                }
                else
                {
                    Award(persona, new AwardDescription(AwardType.Unlock, 1, AwardReason.Box, description.name), true);
                }
            }
        }

        private static void AddToHistory(DAOPlayerProgression progression, AwardDescription award)
        {
            if (progression.AwardHistory == null)
            {
                progression.AwardHistory = new List<AwardDescription>();
            }
            progression.AwardHistory.Add(award);
        }

        /// <summary>
        /// The awards a prize code stands for. A code is a list of entries "type:amount" (or
        /// "Unlock:id"), separated by ';'; an entry that does not read is skipped. count gives the
        /// number of awards.
        /// </summary>
        public AwardDescription[] GetAwardDescriptionFromPrizeCode(string prizeCode, AwardReason reason, out int count)
        {
            List<AwardDescription> awards = new List<AwardDescription>();
            if (!string.IsNullOrEmpty(prizeCode))
            {
                string[] entries = prizeCode.Split(';');
                for (int i = 0; i < entries.Length; ++i)
                {
                    string[] parts = entries[i].Split(':');
                    AwardType type;
                    if (parts.Length != 2 || !Enum.TryParse(parts[0].Trim(), true, out type))
                    {
                        continue;
                    }

                    string value = parts[1].Trim();
                    if (type == AwardType.Unlock)
                    {
                        awards.Add(new AwardDescription(type, 1, reason, value));
                    }
                    else
                    {
                        int amount;
                        if (int.TryParse(value, out amount))
                        {
                            awards.Add(new AwardDescription(type, amount, reason));
                        }
                    }
                }
            }

            count = awards.Count;
            return awards.ToArray();
        }

        /// <summary>
        /// The translated text that names the reason of an award.
        /// </summary>
        public string GetTagForAwardReason(AwardReason reason)
        {
            return Localisation.GetTranslation("lng_award_reason_" + reason.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// Settles a local player's quit: when the handshake allows it the quit goes unpunished;
        /// otherwise the persona loses the deserter points of a quit and, with none left, is marked
        /// a deserter.
        /// </summary>
        public void ValidateHandshake(Persona persona)
        {
            DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();
            if (!progression.HandshakeValidationAllowed)
            {
                progression.DeserterPoints = Mathf.Max(0, progression.DeserterPoints - m_progressionProperties.DeserterPointsLoss);
                progression.IsDeserter = progression.DeserterPoints == 0;
            }
            persona.TriggerCloudSave();
        }
        #endregion

        #region Levels
        /// <summary>
        /// XP needed to complete the level; a level past the table needs what the last one needs.
        /// </summary>
        private int GetXpRequiredForLevel(int level)
        {
            IntArray xpRequired = m_progressionProperties.XPRequiredArray;
            if (xpRequired.Length == 0)
            {
                return 0;
            }
            return xpRequired[Mathf.Clamp(level - 1, 0, xpRequired.Length - 1)];
        }

        private int ComputeLevelUps(ref int level, ref int prestige, ref int xp)
        {
            int levelsGained = 0;
            int levelCount = m_progressionProperties.XPRequiredArray.Length;
            int required = GetXpRequiredForLevel(level);
            while (required > 0 && xp >= required)
            {
                xp -= required;
                ++level;
                ++levelsGained;
                if (level > levelCount)
                {
                    level = 1;
                    ++prestige;
                }
                required = GetXpRequiredForLevel(level);
            }
            return levelsGained;
        }

        /// <summary>
        /// The level reached from (level, prestige) with xp gained into that level.
        /// </summary>
        public int ComputeLevelFromXp(int level, int prestige, int xp)
        {
            ComputeLevelUps(ref level, ref prestige, ref xp);
            return level;
        }

        /// <summary>
        /// The XP left into the level reached from (level, prestige) with xp.
        /// </summary>
        public int ComputeLeftOverXpFromXP(int level, int prestige, int xp)
        {
            ComputeLevelUps(ref level, ref prestige, ref xp);
            return xp;
        }

        /// <summary>
        /// The XP still needed to complete the level.
        /// </summary>
        public int CalculateXPtoLevelFromXP(int level, int xp)
        {
            return Mathf.Max(0, GetXpRequiredForLevel(level) - xp);
        }

        /// <summary>
        /// How far into the level xp is, from 0 to 1.
        /// </summary>
        public float CalculateLevelThresholdRatioFromXp(int level, int xp)
        {
            int required = GetXpRequiredForLevel(level);
            if (required <= 0)
            {
                return 0.0f;
            }
            return Mathf.Clamp01((float)xp / required);
        }
        #endregion
    }
}

/*
 * Draws reward boxes by weighted random choice over every reward that subclasses report.
 * Initialise builds one weight entry per vehicle, reward type, rarity and reward index, then one
 * per vehicle-independent reward under vehicle index -1. Each entry's weight multiplies the
 * current values of the luck-protection instances it holds, and m_weightScalar rescales the
 * weights so they sum to 1. GenerateRewardBox clears the per-box exclusions and draws PrizesPerBox
 * rewards. Each draw excludes the chosen entry for the rest of the box and nudges the luck
 * protections so that vehicles, types and rarities other than the one just awarded become
 * likelier.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Engine;
using Math = System.Math;

namespace Progression.Shared
{
    [Serializable]
    public class ProgressionRewardData
    {
        [UnityEngine.SerializeField]
        protected int m_boxesPerLevel;

        [UnityEngine.SerializeField]
        protected int m_prizesPerBox;

        public int BoxesPerLevel
        {
            get { return m_boxesPerLevel; }
            set { m_boxesPerLevel = value; }
        }

        public int PrizesPerBox
        {
            get { return m_prizesPerBox; }
            set { m_prizesPerBox = value; }
        }

        /// <summary>
        /// Price in coins of an unlock, and coins given for a reward already owned, by rarity.
        /// </summary>
        [UnityEngine.SerializeField]
        protected int[] m_unlockCostPerRarity = new int[Enum.GetValues(typeof(ERarityType)).Length];

        /// <summary>
        /// Both arrays are sized to the number of ERarityType values and indexed by casting the
        /// rarity to int, so they assume rarity values run from 0 upwards without gaps.
        /// </summary>
        [UnityEngine.SerializeField]
        protected int[] m_duplicateValuePerRarity = new int[Enum.GetValues(typeof(ERarityType)).Length];

        public int GetUnlockCost(ERarityType rarity)
        {
            return m_unlockCostPerRarity[(int)rarity];
        }

        public int GetDuplicateValue(ERarityType rarity)
        {
            return m_duplicateValuePerRarity[(int)rarity];
        }
    }

    public abstract class RewardGenerator
    {
        protected ProgressionRewardData m_rewardData;

        protected abstract int GetVehicleCount();
        protected abstract int GetRewardCount(int vehicleIndex, ERewardType type, ERarityType rarity);
        protected abstract RewardDescription GetRewardDescription(int vehicleIndex, ERewardType type, ERarityType rarity, int RewardIndex);
        protected abstract bool GetRewardOwned(RewardDescription reward);
        protected abstract LuckProtectionInstance GetVehicleSpreadLuckProtection(int vehicleIndex);
        protected abstract LuckProtectionInstance GetVehicleUseLuckProtection(int vehicleIndex);
        protected abstract LuckProtectionInstance GetItemTypeLuckProtection(ERewardType type);
        protected abstract LuckProtectionInstance GetRarityTypeLuckProtection(ERarityType rarity);
        protected abstract LuckProtectionInstance GetNoveltyLuckProtection();
        protected abstract double GetRandomDouble();
        protected abstract void LogWarning(string message);

        /// <summary>
        /// Reciprocal of the summed weights, recomputed by NormaliseWeights; multiplying a weight
        /// by it gives that entry's share of the total.
        /// </summary>
        protected double m_weightScalar = 1.0;

        protected List<RewardProperties> m_rewardWeights = new List<RewardProperties>();

        public RewardGenerator(ProgressionRewardData rewardData)
        {
            m_rewardData = rewardData;
        }

        public virtual void Initialise()
        {
            InitialiseWeights();
        }

        public virtual RewardBox GenerateRewardBox()
        {
            // Entries excluded during the previous box become eligible again, and the scalar is
            // recomputed from the current luck values.
            ValidateWeights();

            RewardBox rewardBox = new RewardBox();

            for (int index = 0; index < m_rewardData.PrizesPerBox; ++index )
            {
                RewardDescription reward = GenerateReward();

                // A reward is null only when there are no weight entries, for example before
                // Initialise, so such a box stays empty.
                if (reward != null)
                {
                    rewardBox.AddReward(reward);
                }
            }

            return rewardBox;
        }

        protected virtual RewardDescription GenerateReward()
        {
            double rand = GetRandomDouble();

            int rewardsCount = m_rewardWeights.Count;

            if (rewardsCount == 0)
            {
                return null;
            }

            // Fallback index chosen uniformly from rand, kept when the running total never reaches
            // rand, such as when rounding leaves the sum just below it.
            int rewardWeightIndex = (int)(rand * (double)(rewardsCount));
            RewardDescription reward = m_rewardWeights[rewardWeightIndex].Description;
            double accWeight = 0.0;

            // Cumulative walk: with raw weights 1, 1 and 2 the scalar is 0.25, so the running
            // totals are 0.25, 0.5 and 1.0, and a rand of 0.4 first meets 0.5 and picks the second
            // entry.
            for (int rewardIndex = 0; rewardIndex < rewardsCount; ++rewardIndex)
            {
                accWeight += m_rewardWeights[rewardIndex].Weight * m_weightScalar;

                if (accWeight >= rand)
                {
                    rewardWeightIndex = rewardIndex;
                    reward = m_rewardWeights[rewardIndex].Description;
                    break;
                }
            }

            // The raw, unscaled weight is recorded before the entry is invalidated, since Weight
            // returns 0 afterwards.
            reward.m_weightWhenSelected = m_rewardWeights[rewardWeightIndex].Weight;
            // Marking the entry owned drops the novelty factor from its weight, and invalidating
            // it keeps it out of later draws in this box until ValidateWeights runs.
            m_rewardWeights[rewardWeightIndex].Owned = true;
            m_rewardWeights[rewardWeightIndex].Invalidated = true;

            // Passing the reward updates the luck protections before the scalar is recomputed, so
            // the next draw sees both the exclusion and the new luck values.
            NormaliseWeights(reward);

            return reward;
        }

        /// <summary>
        /// One candidate reward, holding references to the luck-protection instances that shape its
        /// weight; triggers on those instances change its weight without touching this object.
        /// </summary>
        protected class RewardProperties
        {
            protected bool m_owned;
            protected bool m_invalidated;
            protected RewardDescription m_description;
            protected LuckProtectionInstance m_typeProtection;
            protected LuckProtectionInstance m_rarityProtection;
            protected LuckProtectionInstance m_noveltyProtection;
            protected LuckProtectionInstance m_vehicleUseProtection;
            protected LuckProtectionInstance m_vehicleSpreadProtection;


            public RewardProperties(RewardDescription description, LuckProtectionInstance typeProtection, LuckProtectionInstance rarityProtection, LuckProtectionInstance noveltyProtection, LuckProtectionInstance vehicleUseProtection, LuckProtectionInstance vehicleSpreadProtection, bool owned = false)
            {
                m_description = description;
                m_typeProtection = typeProtection;
                m_rarityProtection = rarityProtection;
                m_noveltyProtection = noveltyProtection;
                m_vehicleUseProtection = vehicleUseProtection;
                m_vehicleSpreadProtection = vehicleSpreadProtection;
                m_owned = owned;
                m_invalidated = false;
            }

            public double Weight
            {
                get 
                {
                    // Invalidated entries weigh nothing, which removes them both from the draw and
                    // from the total in NormaliseWeights.
                    if (m_invalidated)
                    {
                        return 0.0;
                    }

                    // Product of five current values, with the novelty factor applied only while
                    // the reward is unowned. Five factors at 0.5 give 0.03125, and owning the
                    // reward raises that to 0.0625. Negative products clamp to 0.
                    return Math.Max(0.0, m_typeProtection.CurrentValue * m_rarityProtection.CurrentValue * (!m_owned ? m_noveltyProtection.CurrentValue : 1.0) * m_vehicleUseProtection.CurrentValue * m_vehicleSpreadProtection.CurrentValue);
                }
            }

            public RewardDescription Description
            {
                get { return m_description; }
            }

            public bool Invalidated
            {
                get { return m_invalidated; }
                set { m_invalidated = value; }
            }

            public bool Owned
            {
                get { return m_owned; }
                set { m_owned = value; }
            }
        }

        protected void ValidateWeights()
        {
            int rewardCount = m_rewardWeights.Count;

            for (int rewardIndex = 0; rewardIndex < rewardCount; ++rewardIndex)
            {
                m_rewardWeights[rewardIndex].Invalidated = false;
            }

            NormaliseWeights();
        }

        /// <summary>
        /// Fetches the description and its five luck-protection instances from the subclass and
        /// records ownership once; later ownership changes reach the entry only through the Owned
        /// flag set in GenerateReward.
        /// </summary>
        private void AddRewardWeight(int vehicleIndex, ERewardType type, ERarityType rarity, int rewardIndex)
        {   
            RewardDescription reward = GetRewardDescription(vehicleIndex, type, rarity, rewardIndex);

            LuckProtectionInstance typeProtection = GetItemTypeLuckProtection(type);
            LuckProtectionInstance rarityProtection = GetRarityTypeLuckProtection(rarity);
            LuckProtectionInstance noveltyProtection = GetNoveltyLuckProtection();
            LuckProtectionInstance vehicleUseProtection = GetVehicleUseLuckProtection(vehicleIndex);
            LuckProtectionInstance vehicleSpreadProtection = GetVehicleSpreadLuckProtection(vehicleIndex);
            bool owned = GetRewardOwned(reward);

            var weightSettings = new RewardProperties(reward, typeProtection, rarityProtection, noveltyProtection, vehicleUseProtection, vehicleSpreadProtection, owned);

            m_rewardWeights.Add(weightSettings);
        }

        protected virtual void InitialiseWeights()
        {
            // Clearing first makes a second Initialise rebuild the entries rather than duplicate
            // them.
            m_rewardWeights.Clear();

            int itemTypeCount = EnumUtils.Count<ERewardType>();
            int rarityTypeCount = EnumUtils.Count<ERarityType>();
            int vehicleTypeCount = GetVehicleCount();

            for (int vehicleTypeIndex = 0; vehicleTypeIndex < vehicleTypeCount; ++vehicleTypeIndex)
            {
                for (int itemType = 0; itemType < itemTypeCount; ++itemType)
                {
                    for (int rarityType = 0; rarityType < rarityTypeCount; ++rarityType)
                    {
                        ERewardType typeValue = (ERewardType)itemType;
                        ERarityType rarityValue = (ERarityType)rarityType;
                        // Vehicle indices run from 0 to GetVehicleCount() - 1 here; rewards tied
                        // to no vehicle are added in the second loop.
                        int rewardCount = GetRewardCount(vehicleTypeIndex, typeValue, rarityValue);

                        for (int rewardIndex = 0; rewardIndex < rewardCount; ++rewardIndex)
                        {
                            AddRewardWeight(vehicleTypeIndex, typeValue, rarityValue, rewardIndex);
                        }
                    }
                }
            }

            for (int itemType = 0; itemType < itemTypeCount; ++itemType)
            {
                for (int rarityType = 0; rarityType < rarityTypeCount; ++rarityType)
                {
                    ERewardType typeValue = (ERewardType)itemType;
                    ERarityType rarityValue = (ERarityType)rarityType;
                    // Vehicle index -1 asks the subclass for rewards not tied to a vehicle, and
                    // their spread and use protections are also fetched with -1.
                    int rewardCount = GetRewardCount(-1, typeValue, rarityValue);

                    for( int rewardIndex = 0; rewardIndex < rewardCount; ++rewardIndex )
                    {
                        AddRewardWeight(-1, typeValue, rarityValue, rewardIndex);
                    }
                }
            }

            // Sets the scalar from the fresh entries; no luck protection changes on this call.
            NormaliseWeights();
        }

        protected virtual void NormaliseWeights(RewardDescription awarded = null)
        {
            if (awarded != null)
            {
                // The awarded vehicle's spread protection falls and every other vehicle's rises; a
                // reward whose VehicleIndex is -1 matches none of them, so all rise.
                for (int vehicleIndex = 0, vehicleCount = GetVehicleCount(); vehicleIndex < vehicleCount; ++vehicleIndex)
                {
                    LuckProtectionInstance luckProtection = GetVehicleSpreadLuckProtection(vehicleIndex);

                    if (vehicleIndex == awarded.VehicleIndex)
                    {
                        luckProtection.OnDecreaseTrigger();
                    }
                    else
                    {
                        luckProtection.OnIncreaseTrigger();
                    }
                }

                // The same rule holds for reward types and, below, for rarities: the awarded one
                // decreases and all others increase.
                for (int rewardType = 0, rewardTypeMax = EnumUtils.Count<ERewardType>(); rewardType < rewardTypeMax; ++rewardType)
                {
                    ERewardType type = (ERewardType)rewardType;
                    LuckProtectionInstance luckProtection = GetItemTypeLuckProtection(type);

                    if (awarded.RewardType == type)
                    {
                        luckProtection.OnDecreaseTrigger();
                    }
                    else
                    {
                        luckProtection.OnIncreaseTrigger();
                    }
                }

                for (int rarityType = 0, rarityTypeMax = EnumUtils.Count<ERarityType>(); rarityType < rarityTypeMax; ++rarityType)
                {
                    ERarityType rarity = (ERarityType)rarityType;
                    LuckProtectionInstance luckProtection = GetRarityTypeLuckProtection(rarity);

                    if (awarded.RarityType == rarity)
                    {
                        luckProtection.OnDecreaseTrigger();
                    }
                    else
                    {
                        luckProtection.OnIncreaseTrigger();
                    }
                }

                LuckProtectionInstance noveltyProtection = GetNoveltyLuckProtection();
                // Novelty applies only to unowned entries, so raising it after an already-owned
                // reward favours unowned ones on the next draw, and lowering it after a new reward
                // does the reverse.
                if (GetRewardOwned(awarded))
                {
                    noveltyProtection.OnIncreaseTrigger();
                }
                else
                {
                    noveltyProtection.OnDecreaseTrigger();
                }
            }

            // Invalidated entries add 0 to the total, so the scaled weights of the remaining
            // candidates sum to 1.
            double weightTotal = 0.0;
            for (int rewardIndex = 0, rewardMax = m_rewardWeights.Count; rewardIndex < rewardMax; ++rewardIndex)
            {
                weightTotal += m_rewardWeights[rewardIndex].Weight;
            }

            // If every weight is 0 the total is 0 and the scalar becomes positive infinity; the
            // scaled weights are then NaN, no comparison in GenerateReward succeeds, and it falls
            // back to its uniform index.
            m_weightScalar = 1.0 / weightTotal;
        }

    }
}

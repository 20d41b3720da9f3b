namespace Progression.Shared
{
    /// <summary>
    /// One reward a box can hold: the unlock it names and where it sits in the unlock tree
    /// (vehicle, reward type, rarity and index). A vehicle index of -1 is the pool shared by all
    /// vehicles.
    /// </summary>
    public class RewardDescription
    {
        public int m_vehicleIndex;
        public ERewardType m_rewardType;
        public ERarityType m_rarityType;
        public string m_rewardId;
        public int m_rewardIndex;

        /// <summary>
        /// The weight the reward had when the generator picked it.
        /// </summary>
        public double m_weightWhenSelected;

        public int VehicleIndex
        {
            get { return m_vehicleIndex; }
        }

        public ERewardType RewardType
        {
            get { return m_rewardType; }
        }

        public ERarityType RarityType
        {
            get { return m_rarityType; }
        }
    }
}

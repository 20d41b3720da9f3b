using System.Collections.Generic;

namespace Progression.Shared
{
    /// <summary>
    /// The rewards drawn for one opened box, in the order they were drawn.
    /// </summary>
    public class RewardBox
    {
        protected List<RewardDescription> m_rewards = new List<RewardDescription>();

        public List<RewardDescription> Rewards
        {
            get { return m_rewards; }
        }

        public void AddReward(RewardDescription reward)
        {
            m_rewards.Add(reward);
        }
    }
}

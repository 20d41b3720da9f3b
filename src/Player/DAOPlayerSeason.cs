/*
 * Holds one player's season standing as a data access object: trophies, rank, division, season
 * ids, skill points with a streak modifier, and the last validated prize ids, plus Previous*
 * snapshots. GetSkillPointsForMatchmaking picks the score a match type uses, and
 * ComputeMatchmackingBucket turns that score into a bucket index by walking a window of the
 * ProgressionSystem singleton's ScoringConstants array.
 */
using Engine.DataAccessSystem;
using Gameplay.Progression;
using UnityEngine;

namespace Player
{
    [Engine.DebugLogOptions(
        Engine.DebugManager_Log.EEntry.Data_Season,
        typeof(DAOPlayerSeason),
        ShowLog = Engine.DebugEntryManager.ShowLogMode.On,
        ShowHierarchyIndicator = false,
        ShowTimeStamp = false,
        ShowPropertyLayout = true)
    ]
    public class DAOPlayerSeason : DataAccessObject
    {
        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.ServerAuthored | DataAccessPropertyFlags.NetworkShared, (short)0)]
        public short Trophies;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int PreviousTrophies = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.ServerAuthored | DataAccessPropertyFlags.NetworkShared, 0)]
        public int Rank = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.ServerAuthored | DataAccessPropertyFlags.NetworkShared, (byte)0)]
        public byte Division = 0;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int PreviousDivision = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.ServerAuthored, 0)]
        public int PlayerSeasonID = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.ServerAuthored, 0)]
        public int CurrentSeasonID = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.NetworkShared, (short)0)]
        public short Skillpoints = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared | DataAccessPropertyFlags.NetworkShared, (short)0)]
        public short SkillpointsStreakModifier = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudShared, 0)]
        public int LastValidatedSeasonPrizeSeasonID=0;
        [DataAccessProperty(DataAccessPropertyFlags.CloudShared, 0)]
        public int LastValidatedPromotionPrizeDivisionID;

        private int m_previousRank;
        /// <summary>
        /// A plain property over m_previousRank with no DataAccessProperty attribute, unlike the
        /// Previous* fields above.
        /// </summary>
        public int PreviousRank
        {
            get
            {
                return m_previousRank;
            }
            set
            {
                m_previousRank = value;
            }
        }

        /// <summary>
        /// Ranked matches use Trophies alone; unranked ones add the streak modifier to Skillpoints,
        /// e.g. 1200 + (-50) = 1150. The short operands are widened to int before adding, so the
        /// sum cannot wrap at the short range.
        /// </summary>
        public int GetSkillPointsForMatchmaking(bool ranked)
        {
            int result = 0;
            if (ranked)
            {
                result = (int)Trophies;
            }
            else
            {
                result = (int)(Skillpoints + SkillpointsStreakModifier);
            }

            return result;
        }

        public int ComputeMatchmackingBucket(bool ranked)
        {
            int result = 0;

            int skillpoints = GetSkillPointsForMatchmaking(ranked);

            ProgressionSystem prog = ProgressionSystem.Instance();
            int[] scoring_constants = prog.ScoringConstants;

            // Both modes give the same bucket count, 28 - 25 + 2 = 5 and 32 - 29 + 2 = 5; only the
            // starting offset into the constants differs, 25 or 29.
            int lowest_index = ranked ? 28 : 32;
            int allegiance_overlap = ranked ? 25 : 29;
            int number_matchmaking_buckets = (lowest_index - allegiance_overlap) + 2; // 25 division zero -> lowest index minus one, then plus the top of the range of traingle values
            // Returns the first offset whose threshold exceeds the points, or 5 if none does.
            // Ranked with constants[25..29] = 100, 200, 300, 400, 500 and 250 points stops at 2.
            // The array needs at least 30 entries for ranked, 34 for unranked.
            for (result = 0; result < number_matchmaking_buckets; ++result)
            {
                if (skillpoints < scoring_constants[allegiance_overlap + result])
                {
                    break;
                }
            }
            return result;
        }
    }
}

/*
 * Holds serializable design data for player levelling: how many levels exist, the average
 * experience one match gives, and a graph of experience per level. Every field has a public
 * setter, and the graph starts as a new ThorGraph rather than null.
 */
using System;
using UnityEngine;
using Engine;

namespace Progression.Shared
{
    [Serializable]
    public class ProgressionGameplayData
    {
        [SerializeField]
        protected int m_numberOfPlayerLevels;

        [SerializeField]
        protected int m_averageExperiencePerMatch;

        [SerializeField]
        protected ThorGraph m_experiencePerLevelCurve = new ThorGraph();

        public int NumberOfPlayerLevels
        {
            get { return m_numberOfPlayerLevels; }
            set { m_numberOfPlayerLevels = value; }
        }

        public int AverageExperiencePerMatch
        {
            get { return m_averageExperiencePerMatch; }
            set { m_averageExperiencePerMatch = value; }
        }

        public ThorGraph ExperiencePerLevelCurve
        {
            get { return m_experiencePerLevelCurve; }
            set { m_experiencePerLevelCurve = value; }
        }
    }
}

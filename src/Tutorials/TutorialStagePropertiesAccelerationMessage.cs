/*
 * Serializable settings for the acceleration message stage: a solo lap count, the acceleration
 * prompt and an on-screen indicator. They are stored through SerializeField and read through
 * getter-only properties. The GetPromptDetails override returns the acceleration message details.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesAccelerationMessage : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables

        /// <summary>
        /// Default of one lap; serialized data can override it.
        /// </summary>
        [UnityEngine.SerializeField]
        private int m_soloLapCount = 1;

        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_accelerationMessageDetails = new TutorialProperties.TutorialPromptDetails();

        [UnityEngine.SerializeField]
        private TutorialProperties.OsdIndicatortProperties m_indicatorProperties = new TutorialProperties.OsdIndicatortProperties();

        #endregion
        #region Properties

        public int SoloLapCount
        {
            get { return m_soloLapCount; }
        }

        public TutorialProperties.TutorialPromptDetails AccelerationMessageDetails
        {
            get { return m_accelerationMessageDetails; }
        }

        public TutorialProperties.OsdIndicatortProperties IndicatorProperties
        {
            get { return m_indicatorProperties; }
        }

        #endregion
        #region Virtual Methods

        /// <summary>
        /// Returns the same object that AccelerationMessageDetails exposes.
        /// </summary>
        public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
        {
            return m_accelerationMessageDetails;
        }

        #endregion
    }
}

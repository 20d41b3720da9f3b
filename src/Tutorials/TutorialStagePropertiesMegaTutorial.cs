/*
 * Serializable settings for the mega tutorial stage: an intro prompt and an on-screen indicator,
 * each created with a default instance. Serialized data can replace them. GetPromptDetails returns
 * the intro message details.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesMegaTutorial : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables

        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_introMessageDetails = new TutorialProperties.TutorialPromptDetails();

        [UnityEngine.SerializeField]
        private TutorialProperties.OsdIndicatortProperties m_indicatorProperties = new TutorialProperties.OsdIndicatortProperties();
        #endregion

        #region Properties

        public TutorialProperties.TutorialPromptDetails IntroMessageDetails
        {
            get { return m_introMessageDetails; }
        }

        public TutorialProperties.OsdIndicatortProperties IndicatorProperties
        {
            get { return m_indicatorProperties; }
        }

        #endregion
        #region Virtual Methods

        /// <summary>
        /// Returns the same object as IntroMessageDetails.
        /// </summary>
        public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
        {
            return m_introMessageDetails;
        }

        #endregion
    }
}

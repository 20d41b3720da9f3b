/*
 * Serializable settings for the have-fun stage, consisting of one intro prompt. The prompt is
 * exposed both as IntroMessageDetails and through the GetPromptDetails override.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesHaveFun : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables
        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_introMessageDetails = new TutorialProperties.TutorialPromptDetails();

        #endregion
        #region Properties

        public TutorialProperties.TutorialPromptDetails IntroMessageDetails
        {
            get { return m_introMessageDetails; }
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

/*
 * Serializable settings for the abilities overview tutorial stage. Private SerializeField fields
 * let Unity store and edit the values, and the defaults here apply only until serialized data
 * replaces them. Read-only properties expose each value. GetPromptDetails returns the same intro
 * message object as IntroMessageDetails.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesAbilitiesOverview : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables

        /// <summary>
        /// Default 0.5; other code reads it through InitialMegaCharge.
        /// </summary>
        [UnityEngine.SerializeField]
        private float m_initialMegaCharge = 0.5f;

        [UnityEngine.SerializeField]
        private float m_messageDelay = 1.0f;
        
        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_introMessageDetails = new TutorialProperties.TutorialPromptDetails();

        [UnityEngine.SerializeField]
        private TutorialProperties.OsdIndicatortProperties m_indicatorProperties = new TutorialProperties.OsdIndicatortProperties();
        
        #endregion
        #region Properties

        public float InitialMegaCharge
        {
            get { return m_initialMegaCharge; }
        }
        
        public float MessageDelay
        {
            get { return m_messageDelay; }
        }
        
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
        /// Returns the field itself, so changes made through either accessor are visible through
        /// the other.
        /// </summary>
        public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
        {
            return m_introMessageDetails;
        }

        #endregion
    }
}

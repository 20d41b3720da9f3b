/*
 * Serializable settings holding a finish message duration and an outro prompt, both read-only.
 * GetPromptDetails is not overridden here, so the outro details are reachable only through
 * OutroMessageDetails.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesFirstRaceComplete : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables

        /// <summary>
        /// Default 3.0; read through FinishMessageDuration.
        /// </summary>
        [UnityEngine.SerializeField]
        private float m_finishMessageDuration = 3.0f;

        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_outroMessageDetails = new TutorialProperties.TutorialPromptDetails();

        #endregion
        #region Properties

        public float FinishMessageDuration
        {
            get { return m_finishMessageDuration; }
        }

        public TutorialProperties.TutorialPromptDetails OutroMessageDetails
        {
            get { return m_outroMessageDetails; }
        }

        #endregion
    }
}

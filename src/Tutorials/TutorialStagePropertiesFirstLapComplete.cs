/*
 * Serializable settings for the first-lap-complete stage: how long the finish message lasts and
 * the restart prompt. GetPromptDetails is not overridden, so the base class version applies.
 */
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesFirstLapComplete : TutorialProperties.TutorialStageProperties
    {
        #region Member Variables

        /// <summary>
        /// Default 3.0; read through FinishMessageDuration.
        /// </summary>
        [UnityEngine.SerializeField]
        private float m_finishMessageDuration = 3.0f;

        [UnityEngine.SerializeField]
        private TutorialProperties.TutorialPromptDetails m_restartMessageDetails = new TutorialProperties.TutorialPromptDetails();

        #endregion
        #region Properties

        public float FinishMessageDuration
        {
            get { return m_finishMessageDuration; }
        }

        public TutorialProperties.TutorialPromptDetails RestartMessageDetails
        {
            get { return m_restartMessageDetails; }
        }

        #endregion
    }
}

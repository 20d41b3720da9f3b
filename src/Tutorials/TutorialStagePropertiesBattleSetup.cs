/*
 * Serializable settings for the battle setup stage: a damage multiplier, the player's vehicle
 * choice and a vehicle choice array for the AI. This class has no GetPromptDetails override.
 */
using Gameplay.Progression;
using System;

namespace Tutorials
{
    [Serializable]
    public class TutorialStagePropertiesBattleSetup : TutorialProperties.TutorialStageProperties
    {
        #region Constants

        /// <summary>
        /// Used as the constructor argument for the AI vehicle choice array; serialized data may
        /// still hold a different set.
        /// </summary>
        public const int c_expectedAiCount = 11;

        #endregion

        #region Member Variables

        [UnityEngine.SerializeField]
        private float m_damageMultiplier = 1.5f;

        [UnityEngine.SerializeField]
        private VehicleChoice m_playerVehicleChoice = new VehicleChoice();

        [UnityEngine.SerializeField]
        private VehicleChoiceArray m_aiVehicleChoices = new VehicleChoiceArray(c_expectedAiCount);

        #endregion

        #region Properties

        public float DamageMultiplier
        {
            get { return m_damageMultiplier; }
        }

        public VehicleChoice PlayerVehicleChoice
        {
            get { return m_playerVehicleChoice; }
        }

        public VehicleChoiceArray AiVehicleChoices
        {
            get { return m_aiVehicleChoices; }
        }

        #endregion
    }
}

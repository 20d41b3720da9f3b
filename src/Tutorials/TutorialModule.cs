/*
 * A singleton game module that runs the tutorial as a sequence of stage objects, held in an array
 * indexed by ETutorialStage. Initialise creates and registers one instance of each stage class and
 * subscribes to the asset-loaded event to fetch TutorialProperties. Callers only record the
 * requested stage. On each Update the module compares that request with the stage from the
 * previous frame. On a change it cancels (if flagged) and shuts down the old stage, then
 * initialises the new one. It then ticks the current stage with the frame delta.
 */
using Engine;
using Engine.Achievements;
using Engine.Coroutines;
using Gameplay;
using Player;
using System;
using UnityEngine;

namespace Tutorials
{
    public class TutorialModule : GameModule
    {
        #region Fields

        /// <summary>
        /// Set by the constructor and cleared by OnGameManagerDestroy; the most recently
        /// constructed instance is the one returned.
        /// </summary>
        private static TutorialModule s_instance = null;

        #endregion

        #region Constructors

        public TutorialModule()
        {
            s_instance = this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Singleton accessor
        /// </summary>
        public static TutorialModule Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Returns true if the tutorial system is currently active
        /// </summary>
        public bool InTutorial()
        {
            bool isInTutorial = false;

            // Both conditions must hold: a tutorial lobby alone is not enough while the frontend
            // is showing.
            if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Tutorial &&
                !GameStateManager.Instance().InFrontend)
            {
                isInTutorial = true;
            }

            return isInTutorial;
        }

        /// <summary>
        /// Initialise the module
        /// </summary>
        public override void Initialise()
        {
            // Stages are registered at once. m_properties stays null until the asset-loaded event
            // fires.
            base.Initialise();

            RegisterTutorialStages();

            GameAssetSystem.AfterGameAssetsLoadedTriggered += AfterGameAssetsLoaded;
        }

        /// <summary>
        /// Returns the tutorial properties object
        /// </summary>
        public TutorialProperties GetProperties()
        {
            // Returns null if it is called before game assets have loaded.
            return m_properties;
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update()
        {
            base.Update();

            ETutorialStage currentStageId = GetCurrentTutorialStageId();
            // Null when no stage was registered for this id; both null checks below cover that
            // case.
            TutorialStage currentStage = m_stages[(int)currentStageId];

            // Both ids start at Initialising, so the first Update runs no transition and the
            // Initialising stage is only updated, never initialised, here.
            if (m_stageIdLastFrame != currentStageId)
            {
                TutorialStage stageLastFrame = m_stages[(int)m_stageIdLastFrame];

                if (stageLastFrame != null)
                {
                    // Cancellation runs before shutdown, and both receive the incoming stage id.
                    // The flag is cleared only when a transition consumes it.
                    if (m_currentStateCanceled)
                    {
                        stageLastFrame.OnCancelled(currentStageId);
                        m_currentStateCanceled = false;
                    }

                    stageLastFrame.Shutdown(currentStageId);
                }

                if (currentStage != null)
                {
                    // The new stage is told which stage it came from.
                    currentStage.Initialise(m_stageIdLastFrame);
                }

                // If several stage ids are set between two Updates, only the last is seen, and the
                // stages in between are never initialised or shut down.
                m_stageIdLastFrame = currentStageId;
            }

            if (currentStage != null)
            {
                float deltaTime = UnityEngine.Time.deltaTime;
                currentStage.Update(deltaTime);
            }
        }

        /// <summary>
        /// Set current tutorial stage id
        /// </summary>
        public void SetCurrentTutorialStageId(ETutorialStage stageId)
        {
            // Only records the request; the stage change takes effect on the next Update.
            m_currentStageId = stageId;
        }

        /// <summary>
        /// Marks progression on the lead persona (if there is one), flags the current stage for
        /// cancellation and jumps to Completing. With no lead persona the stage still changes but
        /// progression is not marked.
        /// </summary>
        public void SetTutorialComplete()
        {
            Player.Persona persona = PersonaManager.Instance().LocalLeadPersona;
            if (persona != null)
            {
                persona.GetDAO<DAOPlayerProgression>().TutorialComplete = true;
            }
            m_currentStateCanceled = true;
            SetCurrentTutorialStageId(ETutorialStage.Completing);
        }

        /// <summary>
        /// Gets the current tutorial stage id
        /// </summary>
        public ETutorialStage GetCurrentTutorialStageId()
        {
            return m_currentStageId;
        }

        /// <summary>
        /// Gets the current tutorial stage.
        /// </summary>
        public TutorialStage GetCurrentTutorialStage()
        {
            // Reads the requested id, which can differ from the stage Update is still running
            // until the next frame.
            return m_stages[(int)m_currentStageId];
        }

        /// <summary>
        /// Awards a steam achievement for completing the tutorial
        /// </summary>
        public void AwardTutorialAchievement()
        {
            Player.Persona persona = PersonaManager.Instance().LocalLeadPersona;
            if (persona != null)
            {
                // Triggers nothing when there is no local lead persona.
                AchievementSystem.Instance().Trigger(persona, AchievementMonitor.TutorialCompleted, 0, null);
            }
        }

        /// <summary>
        /// Called when managed by a manager object
        /// </summary>
        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Values double as array indices into m_stages, and the enum's count sizes that array.
        /// </summary>
        public enum ETutorialStage
        {
            Initialising,
            PlayerInitialised,
            RaceSetup,
            AccelerationMessage,
            FirstLapComplete,
            RaceRestart,
            WeaponTutorial,
            FirstRaceFinished,
            BattleSetup,
            BattleZones,
            BattleWithAI,
            AbilitiesOverview,
            MegaTutorial,
            QuitOrContinue,
            HaveFun,
            Completing,
            Complete,
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Registers an instance of each TutorialStage class
        /// </summary>
        private void RegisterTutorialStages()
        {
            // Call order does not matter, because RegisterStage places each stage by its own Stage
            // value. A later stage reporting the same value replaces the earlier one.
            RegisterStage(new TutorialStageInitialising());
            RegisterStage(new TutorialStagePlayerInitialised());
            RegisterStage(new TutorialStageRaceSetup());
            RegisterStage(new TutorialStageAbilitiesOverview());
            RegisterStage(new TutorialStageAccelerationMessage());
            RegisterStage(new TutorialStageBattleSetup());
            RegisterStage(new TutorialStageBattleWithAI());
            RegisterStage(new TutorialStageBattleZones());
            RegisterStage(new TutorialStageFirstLapComplete());
            RegisterStage(new TutorialStageFirstRaceFinished());
            RegisterStage(new TutorialStageHaveFun());
            RegisterStage(new TutorialStageMegaTutorial());
            RegisterStage(new TutorialStageQuitOrContinue());
            RegisterStage(new TutorialStageRaceRestart());
            RegisterStage(new TutorialStageWeaponTutorial());
            RegisterStage(new TutorialStageCompleting());
            RegisterStage(new TutorialStageComplete());
        }

        /// <summary>
        /// Adds the stage to the Stages list, using their ETutorialStage as the index
        /// </summary>
        private void RegisterStage(TutorialStage stage)
        {
            // The stage reports its own slot. That value must lie within the enum range, or the
            // array write throws.
            int index = (int)stage.Stage;
            m_stages[index] = stage;
        }

        /// <summary>
        /// Extracts a local reference to the tutorial properties
        /// </summary>
        private void AfterGameAssetsLoaded()
        {
            m_properties = GameAssetSystem.GetAsset<TutorialProperties>();
        }

        /// <summary>
        /// Set by SetTutorialComplete and consumed by the next stage transition in Update.
        /// </summary>
        private bool m_currentStateCanceled = false;
        private TutorialProperties m_properties;
        /// <summary>
        /// One slot per enum value; a slot stays null until a stage with that Stage value is
        /// registered.
        /// </summary>
        private TutorialStage[] m_stages = new TutorialStage[EnumUtils.Count<ETutorialStage>()];
        private ETutorialStage m_currentStageId = ETutorialStage.Initialising;
        /// <summary>
        /// Holds the stage that was current at the end of the last Update; Update compares against
        /// it to detect a change.
        /// </summary>
        private ETutorialStage m_stageIdLastFrame = ETutorialStage.Initialising;

        #endregion
    }
}

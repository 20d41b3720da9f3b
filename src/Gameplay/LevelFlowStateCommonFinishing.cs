using UnityEngine;

using Gameplay;


namespace Gameplay
{
    /// <summary>
    /// Common behaviour for finishing state.
    /// In this state vehicles are steered by external input, and progression checks are stopped.
    /// Derived class needs to override the method IsTransitionControlledByHost to define if this state transition should be controlled by the host only.
    /// </summary>
    public class LevelFlowStateCommonFinishing : LevelFlowState
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowStateCommonFinishing(LevelFlow levelFlow) : base(levelFlow)
        {
        }

        /// <summary>
        /// True to force the transition, based on "IsHost" flag.  This method must be overridden in derived classes.
        /// </summary>
        public override bool IsTransitionControlledByHost()
        {
            return false;
        }


        /// <summary>
        /// OnEnter event.
        /// </summary>
        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            GameDesign.PlayerFlow playerFlow;

            var es = EntrantSystem.Instance();
            int numberOfEntrances = es.GetEntrantCount();
            for (int iter = 0; iter < numberOfEntrances; ++iter)
            {
                GameDesign.GDEntrantObject entrant = es.GetEntrant(iter);

                playerFlow = entrant.PlayerFlow.PlayerFlow;
                // Every entrant is asked to finish when this state begins. The state then waits
                // for all of them to report Finished.
                playerFlow.RequestFinish(false);
            }
        }

        /// <summary>
        /// Triggered when leaving the state
        /// </summary>
        public override void OnLeave()
        {
            base.OnLeave();

            Gameplay.GameModeProperties gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
            if (gameModeProperties != null)
            {
                GameDesign.GDContext context = new GameDesign.GDContext();
                // Assumes EventFinishedActions is not null whenever the properties object exists.
                gameModeProperties.EventFinishedActions.Execute(ref context);
            }
        }

        /// <summary>
        /// Update race finish state, waiting for last lap notifications to complete before transitioning to outro.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Runs on every peer. Derived states that return true from
            // IsTransitionControlledByHost override this so that only the host transitions.
            if (HaveAllVehiclesFinished())
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Outro);
            }
        }
        
        /// <summary>
        /// Returns true if all vehicles are done with the level.
        /// </summary>
        public static bool HaveAllVehiclesFinished()
        {
            EntrantSystem entrantSys = EntrantSystem.Instance();

            int vehicleFinishedCount = 0;
            int vehicleCount = entrantSys.GetEntrantCount();
            for (int vehicleIndex = 0; vehicleIndex < vehicleCount; ++vehicleIndex)
            {
                GameDesign.GDEntrantObject entrant = entrantSys.GetEntrant(vehicleIndex);
                GameDesign.PlayerFlow playerFlow = entrant.PlayerFlow.PlayerFlow;
                if (playerFlow.CurrentState == GameDesign.EPlayerFlowState.Finished)
                {
                    vehicleFinishedCount++;
                }
            }
            // With no entrants, 0 == 0, so this counts as finished.
            return vehicleFinishedCount == vehicleCount;
        }
    }
}

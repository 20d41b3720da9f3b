/*
 * Playing state for capture the flag: it grants control and abilities and applies mutator limits
 * on entry or when the vehicle becomes valid, removes control and abilities on leave, requests
 * Finished on the owner when asked to finish or once the level flow reaches Finishing, and passes
 * a destroyed vehicle to the capture-the-flag level flow.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateCaptureTheFlagPlaying : PlayerFlowState
    {
        public PlayerFlowStateCaptureTheFlagPlaying(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        /// <summary>
        /// Nothing is granted if the vehicle is missing or not yet valid; OnVehicleBecomesValid
        /// repeats these steps later.
        /// </summary>
        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);

                SetupMutatorModifications(vehicle);
            }
        }

        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);

                SetupMutatorModifications(vehicle);
            }
        }

        /// <summary>
        /// Undoes the two modifications OnEnter enabled, in reverse order.
        /// </summary>
        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.DisableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }

            base.OnLeave();
        }

        /// <summary>
        /// Requested every frame while the level is finishing; repeats are dropped while the first
        /// is queued.
        /// </summary>
        public override void OnUpdate()
        {
            if (IsLocallyControlled)
            {
                if (Gameplay.LevelFlow.Instance().CurrentState >= Gameplay.ELevelFlowState.Finishing)
                {
                    m_playerFlow.RequestStateChange(EPlayerFlowState.Finished);
                }
            }
        }

        public override void OnRequestFinish(bool generateFakeScore)
        {
            if (IsLocallyControlled)
            {
                m_playerFlow.RequestStateChange(EPlayerFlowState.Finished);
            }
        }

        public override void OnVehicleDestroyed(GDStatusChangeType statusChangeType,
            ref GDContext context)
        {
            base.OnVehicleDestroyed(statusChangeType, ref context);

            // The level flow hears of the loss only when context.Self is a valid vehicle and the
            // level flow is the capture-the-flag kind.
            GDObject obj = context.Self;
            GDVehicleObject vehicle = obj as GDVehicleObject;

            if (vehicle != null && vehicle.IsValid)
            {
                Gameplay.LevelFlowCaptureTheFlag levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowCaptureTheFlag;

                if (levelFlow != null)
                {
                    levelFlow.OnPlayerVehicleDestroyed(vehicle);
                }
            }
        }
    }
}

/*
 * Handles an eliminated player. On entry it takes the camera weight handed over by the playing
 * state, notifies the elimination level flow and unequips the powerup; each update then fades the
 * camera weight to zero. The owning machine moves the player to EliminationRespawning when the
 * level starts respawning. During a draw, it does the same only if this entrant is among the drawn
 * ones.
 */
using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateEliminated : PlayerFlowState
    {
        /// <summary>
        /// Starts at the weight the playing state had at the moment of elimination and tweens down
        /// to 0.
        /// </summary>
        protected float m_cameraWeight;

        public PlayerFlowStateEliminated(PlayerFlow playerFlow):base(playerFlow)
        {
        }

        public float CameraWeight
        {
            get { return m_cameraWeight; }
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            // Reads the single float written by
            // PlayerFlowStateEliminationPlaying.TransitionToEliminatedState. Any other path into
            // this state must write that float first.
            m_cameraWeight = activationParameters.ReadSingle();

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                // Only an elimination level flow is notified. With any other level flow, the
                // notification is skipped but the powerup is still unequipped.
                if (levelFlow is LevelFlowElimination)
                {
                    LevelFlowElimination eliminationFlow = levelFlow as LevelFlowElimination;
                    eliminationFlow.OnPlayerEliminated(vehicle.Entrant);
                }

                GDContext context = vehicle.Context;
                vehicle.NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent.UnequipPowerup, ref context);
            }
        }

        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Tweens toward 0 at speed 2; the check skips the call once the weight is exactly 0.
            if (m_cameraWeight != 0.0f)
            {
                m_cameraWeight = Tween.FramerateCompensatedTween(m_cameraWeight, 0.0f, 2.0f, Time.deltaTime);
            }

            if (IsLocallyControlled)
            {
                LevelFlow levelFlow = LevelFlowSystem.Instance().LevelFlow;
                ELevelFlowState levelState = levelFlow.CurrentState;

                // Wait for the countdown to finish
                if (levelState == ELevelFlowState.EliminationRespawning)
                {
                    // Every player still eliminated when the level begins respawning follows it
                    // into EliminationRespawning.
                    m_playerFlow.RequestStateChange(EPlayerFlowState.EliminationRespawning, null);
                }
                else if (levelState == ELevelFlowState.EliminationDraw)
                {
                    LevelFlowElimination eliminationFlow = levelFlow as LevelFlowElimination;
                    if (eliminationFlow != null)
                    {
                        int drawnEntrantsCount = eliminationFlow.GetDrawnEntrantsCount();
                        // During a draw, only entrants in the drawn list go to respawning; an
                        // eliminated entrant missing from the list stays in this state.
                        for (int drawnEntrantIndex = 0; drawnEntrantIndex < drawnEntrantsCount; ++drawnEntrantIndex)
                        {
                            var drawnEntrant = eliminationFlow.GetDrawnEntrant(drawnEntrantIndex);
                            if (drawnEntrant == m_entrant)
                            {
                                m_playerFlow.RequestStateChange(EPlayerFlowState.EliminationRespawning, null);
                            }
                        }
                    }
                }
            }
        }
    }
}

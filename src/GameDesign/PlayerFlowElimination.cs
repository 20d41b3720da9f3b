/*
 * Runs the per-player state machine for the elimination game mode. It registers the
 * elimination-specific states and reports a camera weight taken from whichever state is current.
 * For players not controlled on this machine, it also tracks a position offset that absorbs
 * vehicle resets. Update expects base.Update to have run first so that CurrentState is up to date.
 * Start and Restart clear the offset tracking, so a new session never measures a delta against a
 * stale position. The offset is read out only through GetCurrentNetworkSmoothingOffset.
 */
using Engine;
using Gameplay;
using System;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowElimination : PlayerFlow
    {
        /// <summary>
        /// True only when the previous Update stored a position for a remote vehicle. While it is
        /// false, the next frame stores a position without measuring a reset delta, so the first
        /// sample after spawning or a restart is never compared with Vector3.zero.
        /// </summary>
        bool m_vehiclePositionValid = false;
        Vector3 m_vehiclePositionLastFrame = Vector3.zero;
        /// <summary>
        /// Accumulated jump caused by remote vehicle resets; Update decays it toward zero every
        /// frame.
        /// </summary>
        Vector3 m_networkSmoothingOffset = Vector3.zero;

        public PlayerFlowElimination(GDPlayerFlowComponent component):base(component)
        {
        }

        /// <summary>
        /// This flow creates no camera logic object of its own.
        /// </summary>
        protected override void CreatePlayerCameraLogic()
        {
            m_playerCameraLogic = null;
        }

        protected override void CreatePlayerPostProcessLogic()
        {
            m_playerCameraLogic = null;
        }

        /// <summary>
        /// Maps each flow state to its handler. Init and StartingBlocks reuse the default handlers;
        /// the remaining six states use elimination-specific ones.
        /// </summary>
        protected override void RegisterPlayerFlowStates()
        {
            RegisterState(EPlayerFlowState.Init, new PlayerFlowStateDefaultInit(this));
            RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks(this));
            RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateEliminationPlaying(this));
            RegisterState(EPlayerFlowState.Eliminated, new PlayerFlowStateEliminated(this));
            RegisterState(EPlayerFlowState.EliminationDance, new PlayerFlowStateEliminationDance(this));
            RegisterState(EPlayerFlowState.EliminationRespawning, new PlayerFlowStateEliminationRespawning(this));
            RegisterState(EPlayerFlowState.EliminationCountdown, new PlayerFlowStateEliminationCountdown(this));
            RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateEliminationFinished(this));
        }

        /// <summary>
        /// Returns 1 unless the current state overrides it. Playing and Eliminated report their own
        /// smoothed CameraWeight. Finished reports 0 once the owner vehicle is missing or
        /// destroyed.
        /// </summary>
        public float GetCameraWeight()
        {
            float cameraWeight = 1.0f;
            if (CurrentState == EPlayerFlowState.Playing)
            {
                PlayerFlowState state = GetState(EPlayerFlowState.Playing);
                PlayerFlowStateEliminationPlaying playingState = state as PlayerFlowStateEliminationPlaying;
                cameraWeight = playingState.CameraWeight;
            }
            else if (CurrentState == EPlayerFlowState.Eliminated)
            {
                PlayerFlowState state = GetState(EPlayerFlowState.Eliminated);
                PlayerFlowStateEliminated eliminatedState = state as PlayerFlowStateEliminated;
                cameraWeight = eliminatedState.CameraWeight;
            }
            else if (CurrentState == EPlayerFlowState.Finished)
            {
                GDVehicleObject vehicle = PlayerFlowComponent.Object.Context.OwnerVehicle;
                if (vehicle == null || vehicle.IsDestroyed)
                {
                    cameraWeight = 0.0f;
                }
            }

            return cameraWeight;
        }

        public Vector3 GetCurrentNetworkSmoothingOffset()
        {
            return m_networkSmoothingOffset;
        }

        public override void Start()
        {
            base.Start();
            ResetNetworkSmoothig();
        }

        public override void Restart()
        {
            base.Restart();
            ResetNetworkSmoothig();
        }

        public override void Update()
        {
            base.Update();

            // If remote player, smooth out the remote vehicle reset depending on the current state.
            bool vehicleValid = false; 
            // Only remote players are smoothed. For a locally controlled player, vehicleValid
            // stays false, so tracking starts over from a fresh sample whenever smoothing applies
            // again.
            if (m_playerFlowComponent != null && m_playerFlowComponent.Object != null && 
                !m_playerFlowComponent.IsLocallyControlled)
            {
                GDVehicleObject vehicle = m_playerFlowComponent.Object.Context.OwnerVehicle;
                if (vehicle != null && vehicle.VehiclePhysics != null)
                {
                    Vector3 vehiclePositionThisFrame = vehicle.CachedPosition;

                    if (m_vehiclePositionValid)
                    {
                        // Resets are absorbed only while Playing or Eliminated. In any other
                        // state, a reset moves the vehicle without adding to the offset.
                        bool adjustBump = false;

                        switch (CurrentState)
                        {
                            case EPlayerFlowState.Playing:
                            case EPlayerFlowState.Eliminated:
                                {
                                    adjustBump = true;
                                }
                                break;

                            default:
                                break;
                        }

                        if (adjustBump && vehicle.VehiclePhysics.WasResetLastThisFrame)
                        {
                            // Example: the vehicle was at (0,0,0) last frame and a reset places it
                            // at (12,0,5) this frame, so the offset grows by (12,0,5). Several
                            // resets in a row add up.
                            Vector3 resetDelta = vehiclePositionThisFrame - m_vehiclePositionLastFrame;
                            m_networkSmoothingOffset += resetDelta;
                        }
                    }

                    vehicleValid = true;
                    m_vehiclePositionLastFrame = vehiclePositionThisFrame;

                    // Slowly reduce the position reset difference calculated 
                    if (m_networkSmoothingOffset.sqrMagnitude > 0.1f)
                    {
                        // Moves the offset toward zero at speed 2, compensated for frame rate.
                        m_networkSmoothingOffset = Tween.FramerateCompensatedSlerp(m_networkSmoothingOffset, Vector3.zero, 2.0f, GameTime.DeltaTime);
                    }
                    else
                    {
                        // Once the squared length is 0.1 or less (a length of about 0.32), the
                        // offset snaps to zero instead of lingering as a tiny residue.
                        m_networkSmoothingOffset = Vector3.zero;
                    }
                }
                else
                {
                    // Without a vehicle or a physics component there is nothing to smooth, so any
                    // accumulated offset is dropped.
                    m_networkSmoothingOffset = Vector3.zero;
                }
            }
            // Written on every frame, local players included, so a missing or local vehicle
            // invalidates the stored last position.
            m_vehiclePositionValid = vehicleValid;
        }

        /// <summary>
        /// Clears all smoothing state; Start and Restart call it after their base calls.
        /// </summary>
        void ResetNetworkSmoothig()
        {
            m_vehiclePositionValid = false;
            m_vehiclePositionLastFrame = Vector3.zero;
            m_networkSmoothingOffset = Vector3.zero;
        }
    }
}

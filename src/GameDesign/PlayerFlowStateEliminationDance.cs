/*
 * Manages the celebration that follows an elimination round. Static helpers let the playing state
 * decide whether the vehicle must respawn instead, find a ground pose beneath it, and pack that
 * pose into the state-change data. On entry, the state unpacks that data and removes control. Each
 * update starts the victory animation once and eases the vehicle onto the computed pose over 0.8
 * seconds; on the owner, it also follows the level into EliminationRespawning. Leaving unequips
 * the powerup and destroys the vehicle unless the final round results are showing.
 */
using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateEliminationDance : PlayerFlowState
    {
        /// <summary>
        /// A mask value of 1 selects only layer 0 for the ground raycast.
        /// </summary>
        private static readonly LayerMask s_raycastLayerMask = (LayerMask)1;
        private static readonly float s_raycastDistance = 10.0f;
        private static readonly float s_raycastStartBias = 2.0f;
        /// <summary>
        /// Shared hit buffer for RaycastNonAlloc; at most 20 hits are kept per cast.
        /// </summary>
        private static RaycastHit[] s_raycastHit = new RaycastHit[20];

        /// <summary>
        /// Seconds taken to blend from the starting transform to the target transform.
        /// </summary>
        private const float c_adjustTransformDuration = 0.8f;

        private bool m_danceTriggered;

        bool m_adjustTransforms = false;
        float m_adjustTransformTimer = 0.0f;
        GenericTransform m_startingTransform = new GenericTransform();
        GenericTransform m_targetTransform = new GenericTransform();

        public PlayerFlowStateEliminationDance(PlayerFlow playerFlow) :base(playerFlow)
        {
        }

        /// <summary>
        /// Returns true when the vehicle cannot celebrate in place: it is not Active, it carries
        /// InvalidCelebrationPosition, or its simulator is not in the driving state. Expects a
        /// non-null vehicle; the playing state checks for one before calling. In that state, a true
        /// result destroys the vehicle with InstantRespawn instead of starting the dance.
        /// </summary>
        public static bool RequiresRespawn(GDEntrantObject entrant)
        {
            if (entrant.Vehicle.Status != GDObjectStatus.Active)
            {
                return true;
            }

            if (entrant.Vehicle.Modifications != null && entrant.Vehicle.Modifications.IsEnabled(GDModification.InvalidCelebrationPosition))
            {
                return true;
            }

            GDVehicleObject vehicle = entrant.Vehicle;

            GDVehiclePhysicsComponent vehiclePhysics = vehicle.VehiclePhysics;

            VehicleEnum.VehicleDrivingState drivingState = vehiclePhysics.VehicleSimulator.getDrivingState();
            if (drivingState != VehicleEnum.VehicleDrivingState.eVDS_DRIVING)
            {
                return true;
            }

            return false;
        }

        public static bool CalculateTargetTransform(Bounds vehicleBounds, GenericTransform currentTransform, ref GenericTransform targetTransform)
        {
            bool hasTargetTransform = false;

            // The ray starts 2 units above the vehicle and travels 12, so it finds ground anywhere
            // from 2 above to 10 below the current position.
            int hitCount = Physics.RaycastNonAlloc(currentTransform.Position + (Vector3.up * s_raycastStartBias), Vector3.down, s_raycastHit, s_raycastDistance + s_raycastStartBias, (int)s_raycastLayerMask);
            int raycastIndex = s_raycastHit.GetClosestIndex(hitCount);
            if (hitCount > 0)
            {
                // For a unit normal, y is the cosine of the slope angle, so 0.7 accepts surfaces
                // up to about 45.6 degrees. Steeper hits give no target, and the vehicle is then
                // not moved.
                if (s_raycastHit[raycastIndex].normal.y > 0.7f) // just a limit on an angle (dot product) between the landing position and the vetical axis
                {
                    // set reset position
                    var normal = s_raycastHit[raycastIndex].normal;
                    // Lifts the pose off the hit point along the normal by extents.y minus
                    // center.y. Example: extents.y 0.6 and center.y 0.2 place it 0.4 above the
                    // surface.
                    targetTransform.Position = s_raycastHit[raycastIndex].point + normal * (vehicleBounds.extents.y - vehicleBounds.center.y);
                    targetTransform.Scale = Vector3.one;
                    // LookRotation points local forward along the normal, with up opposite the
                    // vehicle's forward. The extra 90-degree turn about X then makes local up
                    // follow the normal and local forward follow the old heading, so the vehicle
                    // sits flat on the slope and keeps its direction.
                    targetTransform.Rotation = Quaternion.LookRotation(normal, -currentTransform.Forward);
                    targetTransform.Rotation = targetTransform.Rotation * Quaternion.Euler(90, 0, 0);
                    hasTargetTransform = true;
                }
            }

            return hasTargetTransform;
        }

        /// <summary>
        /// Writes the flag, then both transforms only when the flag is true.
        /// DeserializeActivationParameters reads in exactly this order, so the two must change
        /// together.
        /// </summary>
        public static void SerializeActivationParameters(NetworkUtils.Writer writer, bool hasTargetTransform, GenericTransform startingTransform, GenericTransform targetTransform)
        {
            writer.Write(hasTargetTransform);
            if (hasTargetTransform)
            {
                writer.Write(startingTransform);
                writer.Write(targetTransform);
            }
        }

        /// <summary>
        /// Mirrors SerializeActivationParameters. Without a target, both transforms come back as
        /// new default GenericTransform values and the false flag disables the blend in OnUpdate.
        /// </summary>
        public static void DeserializeActivationParameters(NetworkUtils.Reader reader, out bool hasTargetTransform, out GenericTransform startingTransform, out GenericTransform targetTransform)
        {
            hasTargetTransform = reader.ReadBoolean();
            if (hasTargetTransform)
            {
                startingTransform = reader.ReadGenericTransform();
                targetTransform = reader.ReadGenericTransform();
            }
            else
            {
                startingTransform = new GenericTransform();
                targetTransform = new GenericTransform();
            }
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            // m_adjustTransforms receives the flag, so a state entered without a ground target
            // never moves the vehicle.
            DeserializeActivationParameters(activationParameters, out m_adjustTransforms, out m_startingTransform, out m_targetTransform);
            m_danceTriggered = false;
            m_adjustTransformTimer = 0.0f;

            if (m_entrant != null && m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                m_entrant.Vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }
        }

        public override void OnLeave()
        {
            base.OnLeave();
            if (m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid)
            {
                GDContext context = m_entrant.Vehicle.Context;
                m_entrant.Vehicle.NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent.UnequipPowerup, ref context);

                LevelFlowElimination eliminationFlow = LevelFlow.Instance() as LevelFlowElimination;
                if (eliminationFlow != null && !eliminationFlow.IsFinalRoundResults())
                {
                    // The unequip event is sent before this status change, while the vehicle has
                    // not yet been destroyed.
                    m_entrant.Vehicle.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.GameModeInstantKill, ref context);
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // m_danceTriggered starts the victory animation only once per entry, on the first
            // update with a live vehicle. If there is no GDVehicleAnimComponent, the flag is still
            // set and no animation plays.
            if (!m_danceTriggered && m_entrant.Vehicle != null && !m_entrant.Vehicle.IsDestroyed)
            {
                m_danceTriggered = true;
                GDVehicleAnimComponent vehicleAnimComponent = m_entrant.Vehicle.GetGameplayComponent<GDVehicleAnimComponent>();
                if (vehicleAnimComponent != null)
                {
                    vehicleAnimComponent.PlayVictoryAnim();
                }
            }

            // Wait for the level to start respawning
            if (IsLocallyControlled)
            {
                LevelFlow levelFlow = LevelFlowSystem.Instance().LevelFlow;
                ELevelFlowState levelState = levelFlow.CurrentState;
                if (levelState == ELevelFlowState.EliminationRespawning)
                {
                    m_playerFlow.RequestStateChange(EPlayerFlowState.EliminationRespawning, null);
                }
            }

            if (m_adjustTransforms && m_entrant.Vehicle != null)
            {
                m_adjustTransformTimer += Time.deltaTime;

                // Example: 0.4 s after entry, t is 0.5, halfway between start and target. From 0.8
                // s on, t is 1 and the target is applied unchanged.
                float t = Engine.GenericUtils.Clamp(m_adjustTransformTimer / c_adjustTransformDuration, 0.0f, 1.0f);

                GenericTransform transform = m_targetTransform;
                if (t < 1.0f)
                {
                    transform.Position = Vector3.Lerp(m_startingTransform.Position, m_targetTransform.Position, t);
                    transform.Rotation = Quaternion.LerpUnclamped(m_startingTransform.Rotation, m_targetTransform.Rotation, t);
                    transform.Scale = Vector3.one;
                }

                GDContext context = m_entrant.Vehicle.Context;
                // The transform is set on every update, so after the blend ends the vehicle is
                // held at the target pose for the rest of the state.
                m_entrant.Vehicle.SetTransform(transform, ref context);
            }
        }
    }
}

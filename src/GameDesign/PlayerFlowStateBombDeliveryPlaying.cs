/*
 * Playing state for bomb delivery: it gives the vehicle control and abilities, applies mutator
 * limits, and tracks which drop zone the player is inside so PlayerFlowBombDelivery can answer
 * zone queries. EnteredDropZone and ExitedDropZone events set and clear the zone, which is also
 * reset on entry, on leave and when the vehicle is destroyed. On the owner it requests Finished
 * when asked to finish or once the level flow reaches Finishing, and vehicle destruction is passed
 * to the bomb-delivery level flow.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateBombDeliveryPlaying : PlayerFlowState
    {
        public PlayerFlowStateBombDeliveryPlaying(PlayerFlow playerFlow)
            : base(playerFlow)
        {
            m_dropZone = null;
        }

        public bool InScoreZone
        {
            get { return m_dropZone != null; }
        }

        public bool InFriendlyZone
        {
            // False when no zone is tracked or there is no entrant; otherwise compares the zone's
            // team with the entrant's team.
            get { return m_dropZone != null && m_entrant != null && m_dropZone.TeamId == m_entrant.Team.ID; }
        }

        public Vector3 DropZonePosition
        {
            get { return (m_dropZone != null) ? m_dropZone.transform.position : Vector3.zero; }
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        /// <summary>
        /// Control and abilities are granted only if the vehicle exists and is valid now; a vehicle
        /// that becomes valid later gets the same steps from OnVehicleBecomesValid.
        /// </summary>
        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);
            m_dropZone = null;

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
        /// Removes the two modifications OnEnter enabled, in reverse order; the mutator-driven ones
        /// are not touched here.
        /// </summary>
        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.DisableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }

            m_dropZone = null;
            base.OnLeave();
        }

        /// <summary>
        /// Requested every frame while the level is finishing; repeats are dropped while the first
        /// is queued, and once Finished is entered this state no longer updates.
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
            // The zone is forgotten first; the level flow hears of the loss only when context.Self
            // is a valid vehicle and the level flow is the bomb-delivery kind.
            m_dropZone = null;

            GDObject obj = context.Self;
            GDVehicleObject vehicle = obj as GDVehicleObject;

            if (vehicle != null && vehicle.IsValid)
            {
                Gameplay.LevelFlowBombDelivery levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowBombDelivery;

                if (levelFlow != null)
                {
                    levelFlow.OnPlayerVehicleDestroyed(vehicle);
                }
            }
        }

        public override void OnCustomEventTriggered(
            GDActionCustomEvent.ECustomEvent type,
            ref GDContext context
        )
        {
            base.OnCustomEventTriggered(type, ref context);

            switch (type)
            {
                case GDActionCustomEvent.ECustomEvent.EnteredDropZone:
                {
                    ProcessDropZoneEntered(context.Self);
                    break;
                }
                case GDActionCustomEvent.ECustomEvent.ExitedDropZone:
                {
                    ProcessDropZoneExited(context.Self);
                    break;
                }
                case GDActionCustomEvent.ECustomEvent.GameModeSpecificEvent:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a GDContraptionDropZone replaces the tracked zone; other objects leave it as it
        /// was. Entering a second zone while inside one makes the second the tracked one.
        /// </summary>
        private void ProcessDropZoneEntered(GDObject dropZoneObject)
        {
            GDContraptionDropZone dropZone = null;

            if (dropZoneObject is GDContraptionDropZone)
            {
                dropZone = dropZoneObject as GDContraptionDropZone;
            }

            if (dropZone != null)
            {
                m_dropZone = dropZone;
            }
        }

        /// <summary>
        /// Clears the zone only if the exited zone is the tracked one. Enter A, enter B, exit A
        /// leaves B tracked; exiting B then clears it even though the player is still inside A.
        /// </summary>
        private void ProcessDropZoneExited(GDObject dropZoneObject)
        {
            GDContraptionDropZone dropZone = null;

            if (dropZoneObject is GDContraptionDropZone)
            {
                dropZone = dropZoneObject as GDContraptionDropZone;
            }

            if (dropZone == m_dropZone)
            {
                m_dropZone = null;
            }
        }

        /// <summary>
        /// The drop zone the player is inside, or null.
        /// </summary>
        private GDContraptionDropZone m_dropZone;
    }
}

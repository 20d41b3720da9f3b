/*
 * Default playing-phase handler. While it is active, the vehicle gets player control, ability use
 * and the mutator modifications. Leaving removes the control and ability grants. Once the level
 * flow has advanced past Playing, the player moves to Finished.
 */
using Engine;
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateDefaultPlaying : PlayerFlowState
    {
        public PlayerFlowStateDefaultPlaying(PlayerFlow playerFlow) :base(playerFlow)
        {
        }

        /// <summary>
        /// Returns false, unlike the elimination states in this document, which all return true.
        /// </summary>
        public override bool IsTransitionControlledByOwner()
        {
            return false;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);

                // Setup mutator modifications
                SetupMutatorModifications(vehicle);
            }
        }

        /// <summary>
        /// Repeats the OnEnter setup for a vehicle that became valid after the state was entered,
        /// so a late-spawned vehicle still gets control.
        /// </summary>
        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);

                // Setup mutator modifications
                SetupMutatorModifications(vehicle);
            }
        }

        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                // Removes the two grants in reverse order, passing the same flow component that
                // was used to enable them.
                vehicle.Modifications.DisableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.DisableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
            }
        }
        
        public override void OnUpdate()
        {
            // Leave the state when the level is over
            if (LevelFlow.Instance().CurrentState > ELevelFlowState.Playing)
            {
                // Any level state ordered after Playing triggers this, so the request is repeated
                // on each update until the flow leaves this state.
                m_playerFlow.RequestStateChange(EPlayerFlowState.Finished, null);
            }
        }
    }
}

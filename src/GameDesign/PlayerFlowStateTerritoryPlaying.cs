/*
 * Playing state and flow for local territory mode. PlayerFlowTerritory registers the default Init
 * and StartingBlocks states with the territory Playing and Finished states. Playing gives the
 * player control and abilities on entry, or later when the vehicle becomes valid, and removes both
 * on leaving. It moves a locally controlled entrant to Finished once the level flow is past
 * Finishing or a finish is requested.
 */
using UnityEngine;

namespace GameDesign
{
    //////////////////////////////////////////////////////////////////////////
    public class PlayerFlowStateTerritoryPlaying : PlayerFlowState
    {

        public PlayerFlowStateTerritoryPlaying( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            base.OnEnter( activationParameters );

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                // Enable modifications, pickups etc, after starting block lock
                vehicle.Modifications.EnableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
                SetupMutatorModifications( vehicle );
            }
        }

        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.EnableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
                SetupMutatorModifications( vehicle );
            }
        }

        /// <summary>
        /// Removes both modifications it added, using the same flow component as actor, so the
        /// vehicle leaves Playing without control or abilities.
        /// </summary>
        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.DisableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.DisableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            // Locally controlled logic only
            if( IsLocallyControlled )
            {
                Gameplay.ELevelFlowState levelFlowState = Gameplay.LevelFlow.Instance().CurrentState;
                // Finishes only once the level has moved past Finishing. Finishing itself keeps playing.
                if( levelFlowState > Gameplay.ELevelFlowState.Finishing )
                {
                    m_playerFlow.RequestStateChange( EPlayerFlowState.Finished );
                }
            }
        }

        /// <summary>
        /// generateFakeScore is ignored; only a locally controlled entrant requests Finished.
        /// </summary>
        public override void OnRequestFinish( bool generateFakeScore )
        {
            if( IsLocallyControlled )
            {
                m_playerFlow.RequestStateChange( EPlayerFlowState.Finished );
            }
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // Local territory
    public class PlayerFlowTerritory : PlayerFlowArena
    {
        public PlayerFlowTerritory( GDPlayerFlowComponent component ) : base( component )
        {
        }

        /// <summary>
        /// Only Playing and Finished differ from the default states.
        /// </summary>
        protected override void RegisterPlayerFlowStates()
        {
            RegisterState( EPlayerFlowState.Init, new PlayerFlowStateDefaultInit( this ) );
            RegisterState( EPlayerFlowState.StartingBlocks, new PlayerFlowStateDefaultStartingBlocks( this ) );
            RegisterState( EPlayerFlowState.Playing, new PlayerFlowStateTerritoryPlaying( this ) );
            RegisterState( EPlayerFlowState.Finished, new PlayerFlowStateTerritoryFinished( this ) );
        }
    }
}

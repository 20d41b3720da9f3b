/*
 * Finished state for the tutorial battle. On entry it reports the entrant to the
 * LevelFlowTutorialRace, which it expects as the current level flow, and hands a local human
 * player's vehicle to AI. Leaving hands control back under the same local, non-NPC condition.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateTutorialBattleFinished : PlayerFlowStateDefaultFinished
    {
        public PlayerFlowStateTutorialBattleFinished( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            Gameplay.LevelFlowTutorialRace racingLevel = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialRace;
            racingLevel.NotifyEntrantFinished( m_entrant );

            if( m_entrant.Vehicle != null && m_entrant.IsLocal && !m_entrant.Persona.IsNPC) 
            {
                m_entrant.Vehicle.VehicleAI.SetAIControlled( true );
            }

        }

        public override void OnLeave()
        {
            if( m_entrant.Vehicle != null && m_entrant.IsLocal && !m_entrant.Persona.IsNPC )
            {
                m_entrant.Vehicle.VehicleAI.SetAIControlled( false );
            }
        }


    }
}

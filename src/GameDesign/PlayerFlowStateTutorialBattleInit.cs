/*
 * Init, StartingBlocks and Playing states for the tutorial battle. Init removes control and,
 * before the HaveFun stage, hides and disables abilities, applies the BattleSetup damage
 * multiplier and parks NPC vehicles as inactive and disabled. StartingBlocks freezes vehicle
 * physics and, on leaving, releases it and activates NPCs; NPCs only leave it once the tutorial
 * reaches BattleWithAI. Playing restores control and abilities and, once the stage is HaveFun,
 * lifts the damage multiplier and the NPC ability locks.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateTutorialBattleInit : PlayerFlowState
    {
        public PlayerFlowStateTutorialBattleInit( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        /// <summary>
        /// Does not call base.OnEnter. A vehicle that is not yet valid is initialised later through
        /// OnVehicleBecomesValid.
        /// </summary>
        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }
        }

        public override void OnVehicleBecomesValid()
        {
            // Calls base first, then applies the same setup as OnEnter.
            base.OnVehicleBecomesValid();

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }
        }

        /// <summary>
        /// Requests StartingBlocks every frame while the vehicle is valid, without checking the
        /// level flow.
        /// </summary>
        public override void OnUpdate()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                m_playerFlow.RequestStateChange( EPlayerFlowState.StartingBlocks );
            }
        }

        /// <summary>
        /// Every modification uses the flow component as actor, so Playing and EnableAiAbilities
        /// can remove them by that actor.
        /// </summary>
        private void InitialiseVehicle( GDVehicleObject vehicle )
        {
            // Disable player control during initialisation
            GDContext context = vehicle.Context;
            vehicle.Modifications.DisableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );

            // Initial battle should not enable abilities
            if( Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() < Tutorials.TutorialModule.ETutorialStage.HaveFun )
            {
                // Stage ids are compared in enum order: any stage before HaveFun gets this
                // restricted setup.
                vehicle.Modifications.EnableModification( GDModification.HideAbilities, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.DisablePrimaryAbility, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.DisableSecondaryAbility, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.DisableTertiaryAbility, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.DisableMegaAbility, m_playerFlow.PlayerFlowComponent );

                // Apply the battle setup damage multiplier
                Tutorials.TutorialProperties tutorialProperties = Tutorials.TutorialModule.Instance().GetProperties();
                Tutorials.TutorialProperties.TutorialStageProperties tutorialBattleProps = tutorialProperties.GetStageProperties( Tutorials.TutorialModule.ETutorialStage.BattleSetup );
                Tutorials.TutorialStagePropertiesBattleSetup battleTutorialProps = tutorialBattleProps as Tutorials.TutorialStagePropertiesBattleSetup;
                // If the BattleSetup stage properties are missing or of another type, no damage
                // multiplier is applied.
                if( battleTutorialProps != null )
                {
                    float damageMultipler = battleTutorialProps.DamageMultiplier;
                    vehicle.Modifications.EnableModification( GDModification.DamageDoneMultiplier, damageMultipler, m_playerFlow.PlayerFlowComponent, false );
                }

                // NPC weapons are turned off only in the restricted setup; EnableAiAbilities turns
                // them back on.
                if( m_entrant.Persona.IsNPC )
                {
                    AI.AIManager.Instance().SetWeaponsEnabled( vehicle, false );
                }
            }

            // NPCs start inactive - their progress is less granular and off screen until
            // the countdown reaches the tutorial text
            if( m_entrant.Persona.IsNPC )
            {
                // Applies at every tutorial stage, so NPCs stay inactive until
                // StartingBlocks.OnLeave or Playing's InitialiseVehicle activates them. The
                // context was read before the modification changes above.
                vehicle.VehicleAI.SetAIActive( false );
                vehicle.VehicleAI.WeaponsEnabled = false;
                vehicle.SetStatus( GDObjectStatus.Disabled, ref context );
            }
        }
    }

    public class PlayerFlowStateTutorialBattlePlaying : PlayerFlowState
    {
        /// <summary>
        /// Cached so the tutorial module is only polled while the stage is earlier than
        /// HaveFun.
        /// </summary>
        private Tutorials.TutorialModule.ETutorialStage    m_cachedTutorialStage;

        public PlayerFlowStateTutorialBattlePlaying( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        /// <summary>
        /// Control and abilities are restored before the stage check, so a player can drive even
        /// while AI abilities are still locked.
        /// </summary>
        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }

            m_cachedTutorialStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();
            // From HaveFun onward, abilities are opened straight away. Earlier stages wait for
            // HaveFun in OnUpdate.
            if( m_cachedTutorialStage >= Tutorials.TutorialModule.ETutorialStage.HaveFun )
            {
                EnableAiAbilities();
            }
        }

        public override void OnVehicleBecomesValid()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                InitialiseVehicle( vehicle );
            }
        }

        /// <summary>
        /// Removes AbilitiesAllowed only; PlayerControllable and the NPC's active status stay as
        /// they are.
        /// </summary>
        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null && vehicle.IsValid )
            {
                vehicle.Modifications.DisableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            // If we're in a pre-launch state, check for a tutorial stage change
            // Note that we check for an AI state change, incase the tutorial stage changes in the time between state update and player input
            if( m_cachedTutorialStage < Tutorials.TutorialModule.ETutorialStage.HaveFun )
            {
                m_cachedTutorialStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();
                // Only the HaveFun stage unlocks AI abilities. The cache also stops polling once
                // the stage reaches HaveFun or beyond.
                if( m_cachedTutorialStage == Tutorials.TutorialModule.ETutorialStage.HaveFun )
                {
                    EnableAiAbilities(); // Note that this only affects AI
                }
            }
        }

        /// <summary>
        /// Unlike the race and territory states, this requests Finished without checking
        /// IsLocallyControlled, and it ignores generateFakeScore.
        /// </summary>
        public override void OnRequestFinish( bool generateFakeScore )
        {
            m_playerFlow.RequestStateChange( EPlayerFlowState.Finished );
        }

        /// <summary>
        /// Reverses Init's PlayerControllable lock and allows abilities. For NPCs it also turns AI
        /// on and sets the vehicle Active with a Spawn change type.
        /// </summary>
        private void InitialiseVehicle( GDVehicleObject vehicle )
        {
            if( vehicle != null )
            {
                // Since we apply modifications to the player's vehicle during init
                // remove it here
                vehicle.Modifications.EnableModification( GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent );
                vehicle.Modifications.EnableModification( GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent );

                // Activate NPC
                if( m_entrant.Persona.IsNPC )
                {
                    GDContext context = vehicle.Context;
                    vehicle.VehicleAI.SetAIActive( true );
                    vehicle.SetStatus( GDObjectStatus.Active, GDStatusChangeType.Spawn, ref context );
                }
            }
        }

        /// <summary>
        /// Removes the damage multiplier for every entrant, but lifts the ability locks and
        /// re-enables weapons only for NPCs. The ability locks that Init placed on a human player's
        /// vehicle are not lifted here.
        /// </summary>
        private void EnableAiAbilities()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if( vehicle != null )
            {
                vehicle.Modifications.DisableModification( GDModification.DamageDoneMultiplier, m_playerFlow.PlayerFlowComponent );

                // Only npc's get this behaviour, otherwise it should have been enabled for the player during init
                if( m_entrant.Persona.IsNPC )
                {
                    vehicle.Modifications.DisableModification( GDModification.HideAbilities, m_playerFlow.PlayerFlowComponent );
                    vehicle.Modifications.DisableModification( GDModification.DisablePrimaryAbility, m_playerFlow.PlayerFlowComponent );
                    vehicle.Modifications.DisableModification( GDModification.DisableSecondaryAbility, m_playerFlow.PlayerFlowComponent );
                    vehicle.Modifications.DisableModification( GDModification.DisableTertiaryAbility, m_playerFlow.PlayerFlowComponent );
                    vehicle.Modifications.DisableModification( GDModification.DisableMegaAbility, m_playerFlow.PlayerFlowComponent );

                    AI.AIManager.Instance().SetWeaponsEnabled( vehicle, true );
                }
            }
        }
    }

    public class PlayerFlowStateTutorialBattleStartingBlocks : PlayerFlowState
    {
        public PlayerFlowStateTutorialBattleStartingBlocks( PlayerFlow playerFlow ) : base( playerFlow )
        {
        }

        /// <summary>
        /// Calls base.OnEnter, then freezes physics if the vehicle is already valid.
        /// </summary>
        public override void OnEnter( NetworkUtils.Reader activationParameters )
        {
            base.OnEnter( activationParameters );

            if( m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid )
            {
                InitialiseVehicle();
            }
        }

        public override void OnVehicleBecomesValid()
        {
            // Overrides base. Base is also called in our OnEnter.
            if( m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid )
            {
                InitialiseVehicle();
            }
        }

        /// <summary>
        /// Releases physics and wakes NPCs as the entrant moves on, so NPCs become active as they
        /// reach Playing.
        /// </summary>
        public override void OnLeave()
        {
            if( m_entrant.Vehicle != null && m_entrant.Vehicle.IsValid )
            {
                m_entrant.Vehicle.Modifications.DisableModification( GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent );

                // Activate AI characters
                if( m_entrant.Persona.IsNPC )
                {
                    GDContext context = m_entrant.Vehicle.Context;
                    m_entrant.Vehicle.VehicleAI.SetAIActive( true );
                    m_entrant.Vehicle.SetStatus( GDObjectStatus.Active, ref context );
                }
            }
        }

        /// <summary>
        /// Human players leave once the level reaches Playing; NPCs also wait for the BattleWithAI
        /// tutorial stage. The request repeats every frame until the state changes.
        /// </summary>
        public override void OnUpdate()
        {
            Gameplay.ELevelFlowState levelFlowState = Gameplay.LevelFlow.Instance().CurrentState;
            if( levelFlowState >= Gameplay.ELevelFlowState.Playing )
            {
                // Attempt to transition to next state (depends whether this client can do it)
                if( m_entrant.Persona.IsNPC == false ||
                    Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() >= Tutorials.TutorialModule.ETutorialStage.BattleWithAI )
                {
                    m_playerFlow.RequestStateChange( EPlayerFlowState.Playing );
                }
            }
        }

        /// <summary>
        /// Assumes a non-null vehicle; both callers check it first.
        /// </summary>
        private void InitialiseVehicle()
        {
            m_entrant.Vehicle.Modifications.EnableModification( GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent );
        }
    }

}

/*
 * Playing state for bounty mode: it grants control and abilities like the other Playing states,
 * counts collected bounty tokens, and banks them when the player enters a drop zone of their own
 * team. On entry it takes the vehicle-destroyed actions from the current game mode's bounty
 * properties; when the vehicle is destroyed those actions run and the carried tokens are lost. On
 * the owner it requests Finished when asked to finish or once the level flow reaches Finishing.
 */
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateBountyPlaying : PlayerFlowState
    {
        public PlayerFlowStateBountyPlaying(PlayerFlow playerFlow)
            : base(playerFlow)
        {
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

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

            // gather on-destroy actions from the game mode
            Gameplay.GameModeProperties gameModeProps = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties();

            // If the game mode has no bounty properties the actions stay null, as OnLeave left
            // them, and destruction then neither runs actions nor clears tokens.
            if (gameModeProps is Gameplay.GameModeBountyProperties)
            {
                Gameplay.GameModeBountyProperties props = gameModeProps as Gameplay.GameModeBountyProperties;
                m_onVehicleDestroyedActions = props.VehicleDestroyed;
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

        public override void OnLeave()
        {
            // The token count is not cleared here, so tokens still carried remain if this state is
            // entered again.
            m_onVehicleDestroyedActions = null;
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

            // Tokens are cleared only when actions exist, and only after they have run.
            if (m_onVehicleDestroyedActions != null)
            {
                m_onVehicleDestroyedActions.Execute(ref context);
                m_currentTokenCount = 0;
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
                // Each BountyCollected event is worth one token.
                case GDActionCustomEvent.ECustomEvent.BountyCollected:
                    {
                        OnTokenCollected(1);
                        break;
                    }
                case GDActionCustomEvent.ECustomEvent.EnteredDropZone:
                    // Only drop-zone objects count; the team check happens in OnScoreZoneEntered.
                    if (context.Self is GDContraptionDropZone)
                    {
                        GDContraptionDropZone zone = context.Self as GDContraptionDropZone;
                        OnScoreZoneEntered(zone.TeamId);
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnTokenCollected(int tokenValue)
        {
            m_currentTokenCount += tokenValue;
        }

        /// <summary>
        /// Banks only at a zone of the entrant's own team and only while the level flow is the
        /// bounty kind. With 3 tokens, entering the own team's zone passes 3 to the level flow and
        /// resets to 0; another team's zone changes nothing. A count of 0 is still passed.
        /// </summary>
        public void OnScoreZoneEntered(Gameplay.TeamManager.TeamID teamId)
        {
            if (m_entrant.Team.ID == teamId)
            {
                Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();

                if (levelFlow != null && levelFlow is Gameplay.LevelFlowBounty)
                {
                    Gameplay.LevelFlowBounty levelBounty = levelFlow as Gameplay.LevelFlowBounty;

                    levelBounty.OnPlayerEnteredScoreZone(m_entrant.Team.ID, m_currentTokenCount);
                    m_currentTokenCount = 0;
                }
            }
        }

        /// <summary>
        /// Tokens carried and not yet banked.
        /// </summary>
        private int m_currentTokenCount;
        private GDActionArray m_onVehicleDestroyedActions;
    }
}

using Engine;
using Engine.UI;
using Player;
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Watches the local lead entrant's input and warns, then kicks, a player who stays idle or
    /// suspended too long. It only runs in public quick, ranked and event lobbies.
    /// </summary>
    public class InactivityChecker : GameSubsystem
    {
        /// <summary>
        /// In elimination, a warning is raised once the current round number is at least this many
        /// rounds past the last round with input.
        /// </summary>
        private const int c_maxEliminationRoundsWithoutActivity = 2;

        private float m_elapsedTime;
        private float m_warningTreashold;
        private float m_kickThreashold;
        private bool m_warned;
        private bool m_kicked;
        private bool m_isValidLobbyType;
        private EGameMode m_cachedGameMode = EGameMode.Debug;
        private PopupSystem m_cachedPopupSystem;
        private int m_lastRoundWithActivity;

        // #bug DE95777 Inactivity timer was not taking into account period during which game allowed
        // to assume control from PLM.
        public struct ConstrainedDescription
        {
            public bool m_constrained;
            public double m_since;
            public double m_until;
            public double m_lastValidCheck;
        }
        /// <summary>
        /// Tracks when the platform suspended the game and when it resumed. These values are local
        /// game-time seconds, and zero means the value was never set.
        /// </summary>
        private ConstrainedDescription m_constrainedDescription = new ConstrainedDescription();

        public bool Kicked
        {
            get { return m_kicked; }
        }

        public override void Initialise()
        {
            GameplaySettingsProperties gameplaySettings = GameAssetSystem.GetAsset<GameplaySettingsProperties>();
            m_elapsedTime       = 0.0f;
            // The warning threshold and kick threshold are compared against the same
            // m_elapsedTime. The kick countdown therefore continues from the warning point rather
            // than restarting.
            m_warningTreashold  = gameplaySettings.InactivityWarningTime;
            m_kickThreashold    = gameplaySettings.InactivityKickTime;
            m_constrainedDescription.m_constrained     = false;
            m_constrainedDescription.m_since           = 0.0f;
            m_constrainedDescription.m_until           = 0.0f;
            m_constrainedDescription.m_lastValidCheck  = 0.0f;
            m_warned            = false;
            m_kicked            = false;

            LevelLoadingContext context = LevelLoadingContext.Instance();
            m_cachedGameMode    = context.GameMode;
            m_cachedPopupSystem = PopupSystem.Instance();

            ELobbyType lobbyType = context.LobbyType;
            m_isValidLobbyType = false;
            // Lobby types not listed here leave the checker inactive, so Update does nothing for
            // them.
            switch (lobbyType)
            {
                case ELobbyType.Quick:
                    // Feat US4161 - Add Inactivity Checker to Private Lobby Quick Play Race
                    // e.g. Don't activate in the case of host in private lobby in quickplay race
                    m_isValidLobbyType = !context.IsPrivateLobby;
                    break;
                case ELobbyType.Ranked: m_isValidLobbyType = true;  break;    // Elimination and standard race
                case ELobbyType.Event:  m_isValidLobbyType = true;  break;    // Elimination and standard race
            }
        }

        public override void OnDestroy()
        {
        }

        /// <summary>
        /// Once the player is kicked, all checks stop for the rest of the level. After a warning,
        /// only input or the kick timeout is evaluated, until input clears the warning.
        /// </summary>
        public override void Update()
        {
            if (!m_kicked && m_isValidLobbyType)
            {
                // The suspension check runs before the lead entrant lookup, so a player can be
                // kicked even when no entrant exists yet.
                ProcessConstrainedInactivity();

                EntrantSystem entrantSystem = EntrantSystem.Instance();
                GameDesign.GDEntrantObject leadEntrant = entrantSystem != null ? entrantSystem.GetLeadEntrant() : null;
                if (leadEntrant != null)
                {
                    bool hasInputThisFrame = CheckForInputThisFrame(leadEntrant);
                    if (m_warned)
                    {
                        ProcessWarnedState(hasInputThisFrame);
                    }
                    else
                    {
                        ProcessInactivityStandard(leadEntrant, hasInputThisFrame);

                        if (m_cachedGameMode == EGameMode.Elimination)
                        {
                            ProcessInactivityElimination(leadEntrant, hasInputThisFrame);
                        }
                    }
                }
            }
        }

        public override GameDesign.GDUpdateType GetRequiredUpdates()
        {
            return GameDesign.GDUpdateType.Update;
        }

        // #bug DE95777 Inactivity timer was not taking into account period during which game allowed
        // to assume control from PLM.
        public void ProcessConstrainedInactivity()
        {
            if(m_isValidLobbyType)
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                // The check runs only in states ordered before Finishing, so a kick is never
                // triggered while already leaving the level.
                if( levelFlow != null && levelFlow.CurrentState < ELevelFlowState.Finishing)
                {
                    bool isKickTime = HasBeenConstrainedForTooLong();
                    if(isKickTime)
                    {
                        TriggerKick();
                        // This sets the flow id after TriggerKick has already requested the quit.
                        GameStateManager.Instance().FlowId = UiServer.EFlow.SilentCheck;
                    }
                }
            }
        }                

        private void ProcessInactivityStandard(GameDesign.GDEntrantObject leadEntrant, bool hasInputThisFrame)
        {
            // Only monitor inactivity during specific state of level state.
            bool isPlayingState = (LevelFlow.Instance().CurrentState == ELevelFlowState.Playing && leadEntrant.PlayerFlow.CurrentState == GameDesign.EPlayerFlowState.Playing);
            if (isPlayingState)
            {
                // Time accumulates only while both the level and the player are in Playing.
                // Outside that, input still resets the timer, but idle time is not counted.
                m_elapsedTime += Time.deltaTime;
                if (hasInputThisFrame)
                {
                    m_elapsedTime = 0.0f;
                }
                else if (m_elapsedTime > m_warningTreashold)
                {
                    TriggerWarning();
                }
            }
            else if (hasInputThisFrame)
            {
                m_elapsedTime = 0.0f;
            }
        }

        private void ProcessInactivityElimination(GameDesign.GDEntrantObject leadEntrant, bool hasInputThisFrame)
        {
            LevelFlow levelFlow = LevelFlow.Instance();
            LevelFlowElimination rawFlow = levelFlow as LevelFlowElimination;
            if (rawFlow != null && rawFlow.CurrentState < ELevelFlowState.Finishing)
            {
                // Update the round marker we have for the last round with activity whenever:
                // * the entrant has activity
                // * we update prior to entering the first playing state round. this is to make sure that even if the 
                //   player doesn't do anything during this first round its not counted towards the limit.
                int roundNumber = rawFlow.CurrentRoundNumber;
                if (m_lastRoundWithActivity != roundNumber)
                {
                    ELevelFlowState flowState = levelFlow.CurrentState;
                    // The states before the first Playing keep the marker updated, so the first round
                    // never counts as inactive.
                    bool beforeFirstRound = flowState < ELevelFlowState.Playing;
                    if (hasInputThisFrame || beforeFirstRound)
                    {
                        m_lastRoundWithActivity = roundNumber;
                    }

                    // Also include a check if the entrant finished the race (in elimination this is very unlikely so they're 
                    // probably idle or they could be AFK)
                    bool hasFinishedRace = (leadEntrant.PlayerFlow.CurrentState != GameDesign.EPlayerFlowState.Playing);
                    // Example: last active in round 3 and now in round 5 gives a delta of 2, which
                    // triggers a warning if the player has also left Playing.
                    int roundDelta = roundNumber - m_lastRoundWithActivity;
                    bool inactiveForTooLong = roundDelta >= c_maxEliminationRoundsWithoutActivity;
                    if (inactiveForTooLong && hasFinishedRace)
                    {
                        TriggerWarning();
                        // This jumps the timer to the warning point, so the kick follows after
                        // (kick threshold minus warning threshold) seconds with no input.
                        m_elapsedTime = m_warningTreashold;
                    }
                }
            }
        }

        private void ProcessWarnedState(bool hasInputThisFrame)
        {
            // Time keeps accumulating here regardless of level state, so a warned player can be
            // kicked outside Playing.
            m_elapsedTime += Time.deltaTime;
            if (hasInputThisFrame)
            {
                ShutdownWarningPopup();
                m_elapsedTime = 0.0f;
                m_warned = false;
                m_kicked = false;

                LevelFlowElimination levelFlowElim = LevelFlow.Instance() as LevelFlowElimination;
                if (levelFlowElim != null)
                {
                    // This resets the elimination round marker, so the next round is not
                    // immediately counted as inactive.
                    m_lastRoundWithActivity = levelFlowElim.CurrentRoundNumber;
                }
            }
            else if (m_elapsedTime >= m_kickThreashold)
            {
                TriggerKick();
            }
        }

        private void TriggerWarning()
        {
            PopupTrigger trigger = m_cachedPopupSystem.InactivityWarningTrigger;
            // The popup is only queued once, but m_warned is set on every call.
            if (!m_cachedPopupSystem.IsPopupOpenOrQueued(trigger))
            {
                PopupData popupData = new PopupData(trigger);
                popupData.ContentsCallback = new PopupData.TextCallback(UpdateCB);
                PopupSystem.Trigger(popupData);
            }
            m_warned = true;
        }

        private void ShutdownWarningPopup()
        {
            PopupTrigger trigger = m_cachedPopupSystem.InactivityWarningTrigger;
            if (m_cachedPopupSystem.IsPopupOpenOrQueued(trigger))
            {
                m_cachedPopupSystem.Remove(trigger);
            }
            m_warned = false;
        }

        private void TriggerKick()
        {
            if (m_warned)
            {
                ShutdownWarningPopup();
            }
            PopupTrigger trigger = m_cachedPopupSystem.InactivityKickedTrigger;
            if (!m_cachedPopupSystem.IsPopupOpenOrQueued(trigger))
            {
                PopupData popupData = new PopupData(trigger);
                popupData.Flags = (int)PopupSystem.EFlags.None;
                PopupSystem.Trigger(popupData);
            }
            KickPlayer();
            // The kicked flag is set after the quit request, and it stops every further Update.
            m_kicked = true;
        }

        private void KickPlayer()
        {
            GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Quit);
        }

        /// <summary>
        /// Only the first constrained notification records the start time, so repeated
        /// notifications do not push the start forward. Unconstraining stamps the end time but
        /// keeps the start time.
        /// </summary>
        private void OnPlmStatusChanged(bool isConstrained)
        {
            // #bug DE95777 Inactivity timer was not taking into account period during which game allowed
            // to assume control from PLM.
            if (isConstrained)
            {
                if (!m_constrainedDescription.m_constrained)
                {
                    m_constrainedDescription.m_constrained = true;
                    m_constrainedDescription.m_since = Engine.GameTime.LocalTimeUncached;
                    m_constrainedDescription.m_until = 0.0;
                }
            }
            else
            {
                m_constrainedDescription.m_constrained = false;
                m_constrainedDescription.m_until = Engine.GameTime.LocalTimeUncached;
            }
        }

        // #bug DE95777 Inactivity timer was not taking into account period during which game allowed
        // to assume control from PLM.
        private bool HasBeenConstrainedForTooLong()
        {
            bool isKickTime = false;
            // The suspension timeout is the kick time plus 5 seconds. For example, a kick time of
            // 60 gives 65 seconds.
            float threshold = m_kickThreashold + 5.0f;

            // 1: Basics - If we have been constrained continuously, and we've exceeded the timeout,
            // we must be kicked from the session.
            if (m_constrainedDescription.m_since != 0.0)
            {
                // While still constrained, the measurement runs up to now. After resuming, it uses
                // the resume time, so a completed suspension stays judged by its full length.
                double pointInTime = (m_constrainedDescription.m_constrained) ? Engine.GameTime.LocalTime : m_constrainedDescription.m_until;
                double timeSinceConstrainedWasSetTrue = pointInTime - m_constrainedDescription.m_since;
                isKickTime |= timeSinceConstrainedWasSetTrue > threshold;
            }

            // 2: Intermittent - If we check if the constrained flag is true every frame (i.e. every Update()),
            // and the real time passing between 2 checks exceeds the timeout, we must be kicked from the session.
            if (m_constrainedDescription.m_lastValidCheck != 0.0f)
            {
                // This catches a long gap between two calls, such as the process being frozen,
                // even when no constrained notification arrived.
                double timeSinceLastValidCheck = Engine.GameTime.LocalTime - m_constrainedDescription.m_lastValidCheck;
                isKickTime |= timeSinceLastValidCheck > threshold;
            }
            // The check time is stamped on every call, so the gap test only spans consecutive
            // calls.
            m_constrainedDescription.m_lastValidCheck = Engine.GameTime.LocalTime;

            return isKickTime;
        }

        private bool CheckForInputThisFrame(GameDesign.GDEntrantObject leadEntrant)
        {
            bool hasInputThisFrame = false;
            List<InputProvider> inputProviders = leadEntrant.Persona.InputCollector.GetInputProviders();
            // Only connected providers that activated this frame count. Null entries are skipped,
            // and the loop stops at the first match.
            for (int i = 0, c = inputProviders.Count; i < c; i++)                
            {
                InputProvider provider = inputProviders[i];
                if (provider != null && provider.IsConnected() && provider.ActivatedThisFrame())
                {
                    hasInputThisFrame = true;
                    break;
                }
            }
            return hasInputThisFrame;
        }

        private void UpdateCB(UiText m_title, UiText m_body, bool transitioningOff)
        {
            string bodyTemplate = Localisation.GetTranslation(m_body.rawText);

            if (!transitioningOff)
            {
                // This shows whole seconds until the kick, truncated and clamped at 0. For
                // example, with a kick time of 60 and an elapsed time of 47.8, it shows 12.
                int remaining = Mathf.Max((int)(m_kickThreashold - m_elapsedTime), 0);
                m_body.SetTranslation(bodyTemplate.Replace("[0]", remaining.ToString()), true);
            }
        }
    }
}

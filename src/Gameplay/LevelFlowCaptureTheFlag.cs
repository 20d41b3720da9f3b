/*
 * Runs the capture the flag game mode on top of the arena level flow. LevelFlowCaptureTheFlag
 * keeps one TeamEntry per team and a list of flag contraptions added and removed through its
 * register calls. Every Update it turns the two flags' positions into per-team progress values.
 * OnTeamScored adds a point, runs the mode's scored actions, sends enemy flags home and raises a
 * flag-scored notification. On the host, the playing state ends play at the points limit or at
 * time-out with a single leader, and starts overtime on a tie. Finishing then sends every team's
 * points to Outro, which reads them back and re-ranks on each peer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Engine.Audio;
using GameDesign;
using UnityEngine.Networking;

namespace Gameplay
{
    /// <summary>
    /// Level flow for the capture the flag game mode.
    /// </summary>
    public class LevelFlowCaptureTheFlag : LevelFlowArena
    {
        /// <summary>
        /// Per-team record; only Points is sent over the network. Rank is rebuilt from Points, and
        /// ProgressTween is recomputed each Update from flag positions.
        /// </summary>
        public struct TeamEntry
        {
            public TeamManager.TeamID TeamId;
            public int Points;
            public int Rank;
            /// <summary>
            /// Value from 0 to 1 written by RefreshFlagTweens; see there for how it is measured.
            /// </summary>
            public float ProgressTween;

            public void Serialize(NetworkUtils.Writer writer)
            {
                writer.Write(Points);
            }

            public void Deserialize(NetworkUtils.Reader reader)
            {
                Points = reader.ReadInt32();
            }

            public void Reset()
            {
                Points = 0;
                Rank = 0;
                ProgressTween = 0.0f;
            }
        }
        /// <summary>
        /// Slot i holds the team from GetTeam(i); GetTeamScore, GetEntrantRank and
        /// GetTeamProgressTween index it with the team ID cast to int, which assumes the two match.
        /// </summary>
        TeamEntry[] m_teamEntries;
        int[] m_teamIndicesScratchBuffer;
        int[] m_teamScoresScratchBuffer;

        /// <summary>
        /// Flags in registration order. Registration adds without checking for duplicates, and
        /// unregistration removes only the first match.
        /// </summary>
        List<GDContraptionObjectiveFlag> m_flags = new List<GDContraptionObjectiveFlag>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowCaptureTheFlag(LevelFlowSystem system) : base(system)
        {
            // Setup Team entries
            TeamManager teamManager = TeamManager.Instance();
            int teamCount = teamManager.GetTeamCount();
            m_teamEntries = new TeamEntry[teamCount];
            m_teamIndicesScratchBuffer = new int[teamCount];
            m_teamScoresScratchBuffer = new int[teamCount];
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                var team = teamManager.GetTeam(teamIndex);
                m_teamEntries[teamIndex].TeamId = team.ID;
            }
        }

        public TeamEntry[] TeamEntries { get { return m_teamEntries; } }
        public float GetTeamProgressTween(TeamManager.TeamID teamid)
        {                       
            return m_teamEntries[(int)teamid].ProgressTween;
        }

        public override int GetTeamScore(TeamManager.TeamID teamID) { return m_teamEntries[(int)teamID].Points; }
        public override int GetEntrantRank(GameDesign.GDEntrantObject entrant)
        {
            if (entrant.Team != null)
            {
                return m_teamEntries[(int)entrant.Team.ID].Rank;
            }
            return 0;
        }

        public int GetFlagCount()
        {
            return m_flags != null ? m_flags.Count : 0;
        }

        /// <summary>
        /// The index must be within the flag list; a null slot yields a null carrier.
        /// </summary>
        public GameDesign.GDEntrantObject GetFlagCourrier(int flagIndex)
        {
            GameDesign.GDEntrantObject carrier = null;

            if (m_flags[flagIndex] != null)
            {
                carrier = m_flags[flagIndex].Courrier;
            }

            return carrier;
        }

        /// <summary>
        /// Returns the carrier of the first flag belonging to the given team, or null when no flag
        /// belongs to it.
        /// </summary>
        public GameDesign.GDEntrantObject GetFlagCourrier(TeamManager.TeamID flagTeamId)
        {
            GameDesign.GDEntrantObject carrier = null;

            for(int flagIndex = 0; flagIndex < m_flags.Count; ++flagIndex)
            {
                if(m_flags[flagIndex].TeamId == flagTeamId)
                {
                    carrier = m_flags[flagIndex].Courrier;
                    break;
                }
            }

            return carrier;
        }

        public void RegisterObjectiveContraption(GDContraptionObjectiveFlag flagContraption)
        {
            m_flags.Add(flagContraption);
        }

        /// <summary>
        /// Scans for the first entry equal to the given flag with ==; if none is found, flagIndex
        /// ends at flagCount and nothing is removed.
        /// </summary>
        public void UnregisterObjectiveContraption(GDContraptionObjectiveFlag flagContraption)
        {
            int flagCount = m_flags.Count;
            int flagIndex = 0;
            for (; flagIndex < flagCount; ++flagIndex)
            {
                GDContraptionObjectiveObject flag = m_flags[flagIndex];
                if (flag == flagContraption)
                {
                    break;
                }
            }
            if (flagIndex != flagCount)
            {
                m_flags.RemoveAt(flagIndex);
            }
        }

        public override void Update()
        {
            // Base update first, then the progress values are refreshed every frame.
            base.Update();

            if (m_flags != null)
            {
                RefreshFlagTweens();
            }
        }

        /// <summary>
        /// Drops every flag carried by the destroyed vehicle's entrant, but only flags that are
        /// controlled on this peer.
        /// </summary>
        public void OnPlayerVehicleDestroyed(GameDesign.GDVehicleObject vehicle)
        {
            int flagCount = m_flags.Count;
            for (int flagIndex = 0; flagIndex < flagCount; ++flagIndex)
            {
                GameDesign.GDContraptionObjectiveObject carriedFlag = m_flags[flagIndex];
                if (carriedFlag.IsLocallyControlled && carriedFlag.Courrier == vehicle.Entrant)
                {
                    carriedFlag.DropObjectiveObject();
                }
            }
        }

        /// <summary>
        /// Adds exactly one point to the scoring team by copy and write-back, since TeamEntry is a
        /// struct, and refreshes ranks only when the team is found.
        /// </summary>
        public void OnTeamScored(TeamManager.TeamID teamId)
        {
            var teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                var teamEntry = m_teamEntries[teamIndex];
                if (teamEntry.TeamId == teamId)
                {
                    ++teamEntry.Points;
                    m_teamEntries[teamIndex] = teamEntry;
                    RefreshTeamRanks();
                    break;
                }
            }

            // Runs OnFlagScored when the scoring team is the local team and OnEnemyFlagScored
            // otherwise, each with a fresh empty context. Nothing runs if the current mode
            // properties are not capture the flag properties.
            var ctfProperties = m_gameModeProperties as GameModeCaptureTheFlagProperties;
            if(ctfProperties != null)
            {
                var actionArray = ctfProperties.OnEnemyFlagScored;
                if (TeamManager.Instance().GetLocalTeamId() == teamId)
                {
                    actionArray = ctfProperties.OnFlagScored;
                }
                if (actionArray != null)
                {
                    GDContext flagTeamContext = new GDContext();
                    actionArray.Execute(ref flagTeamContext);
                }
            }

            // Every flag not owned by the scoring team is sent home, and its carrier is recorded
            // before ReturnToBase is called; with several such flags, the last one's carrier is
            // kept. The scoring team's own flag supplies the notification context; without one,
            // the fresh empty context is used.
            GDObject aggressor = null;
            GDContext contextToReturnFlag = new GDContext();
            int flagCount = m_flags.Count;
            for (int flagIndex = 0; flagIndex < flagCount; ++flagIndex)
            {
                var flag = m_flags[flagIndex];
                if(flag.TeamId != teamId)
                {
                    aggressor = flag.Courrier;
                    flag.ReturnToBase();
                }
                else
                {
                    contextToReturnFlag = flag.Context;
                }
            }

            // The notification is raised only if the returned enemy flag had a carrier.
            if(aggressor != null)
            {
                contextToReturnFlag.CurrentAggressor = aggressor;
                GDEventSystem.Instance().RegisterActiveObjectsNotification(ref contextToReturnFlag, (int)ActiveObjectNotification.FlagScored, 0);
            }
        }

        public override void Initialise()
        {
            // Base initialisation first, then the Battle and CaptureTheFlag subsystem groups;
            // OnDestroy destroys them in reverse order before calling the base.
            base.Initialise();

            var gameSubsystemManager = GameSubsystemManager.Instance();
            gameSubsystemManager.InitGroup(GameSubsystemGroup.Battle);
            gameSubsystemManager.InitGroup(GameSubsystemGroup.CaptureTheFlag);
        }

        public override void OnDestroy()
        {
            var gameSubsystemManager = GameSubsystemManager.Instance();
            gameSubsystemManager.DestroyGroup(GameSubsystemGroup.CaptureTheFlag);
            gameSubsystemManager.DestroyGroup(GameSubsystemGroup.Battle);
            base.OnDestroy();
        }

        protected override void RegisterLevelFlowStates()
        {
            RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
            RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));

            var introSequenceProperty = Engine.GameAssetSystem.GetAsset<IntroSequenceProperties>();
            // The intro always uses the Default entry here, not the game-mode lookup
            // GetCurrentIntroSequence.
            IntroSequencePropertiesEntry introSequenceEntry = introSequenceProperty.Default;

            RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, introSequenceEntry));
            RegisterState(ELevelFlowState.Playing, new LevelFlowStateCaptureTheFlagPlaying(this));
            RegisterState(ELevelFlowState.Finishing, new LevelFlowStateCaptureTheFlagFinishing(this));
            RegisterState(ELevelFlowState.Outro, new LevelFlowStateCaptureTheFlagOutro(this));
        }

        public override void Restart()
        {
            // Clears Points, Rank and ProgressTween for every team while keeping TeamId; the flag
            // list is left as it is.
            base.Restart();
            var teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                m_teamEntries[teamIndex].Reset();
            }
        }

        public override GameDesign.PlayerFlow CreatePlayerFlow(GameDesign.GDPlayerFlowComponent component)
        {
            return new GameDesign.PlayerFlowCaptureTheFlag(component);
        }

        public override void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
        {
            base.OnCustomEventTriggered(type, ref context);
            // Only the game-mode-specific custom event drops flags, and only when the event's Self
            // is a vehicle controlled on this peer. Every flag that vehicle's entrant carries is
            // then dropped.
            if (type == GDActionCustomEvent.ECustomEvent.GameModeSpecificEvent)
            {
                GDVehicleObject vehicle = context.Self as GDVehicleObject;
                if(vehicle != null)
                {
                    int flagCount = (m_flags != null) ? m_flags.Count : 0;
                    for (int flagIndex = 0; flagIndex < flagCount; ++flagIndex)
                    {
                        if (m_flags[flagIndex].Courrier == vehicle.Entrant && vehicle.IsLocallyControlled)
                        {
                            m_flags[flagIndex].DropObjectiveObject();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One Int32 of points per team in array order, with no count; Rank and ProgressTween are
        /// not sent, and the reader needs the same team count and order.
        /// </summary>
        public void SerializeTeamEntries(NetworkUtils.Writer writer)
        {
            var teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                m_teamEntries[teamIndex].Serialize(writer);
            }
        }

        public void DeserializeTeamEntries(NetworkUtils.Reader reader)
        {
            var teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                m_teamEntries[teamIndex].Deserialize(reader);
            }
            // Ranks are recomputed from the received points.
            RefreshTeamRanks();
        }

        /// <summary>
        /// Same ranking as in the bounty flow: rank 0 holds the highest score.
        /// </summary>
        private void RefreshTeamRanks()
        {
            int teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                m_teamIndicesScratchBuffer[teamIndex] = teamIndex;
                m_teamScoresScratchBuffer[teamIndex] = m_teamEntries[teamIndex].Points;
            }

            Array.Sort(m_teamScoresScratchBuffer, m_teamIndicesScratchBuffer);
            for (int scoreEntryIndex = 0; scoreEntryIndex < teamCount; scoreEntryIndex++)
            {
                int teamIndex = m_teamIndicesScratchBuffer[scoreEntryIndex];
                m_teamEntries[teamIndex].Rank = teamCount - scoreEntryIndex - 1;
            }
        }

        /// <summary>
        /// The flag whose TeamId value is 0 counts as the first team's and any other flag as the
        /// second team's; with more flags, the last of each kind is kept. Nothing changes unless
        /// both exist. Team entries 0 and 1 are written directly, so at least two teams are
        /// required.
        /// </summary>
        private void RefreshFlagTweens()
        {
            GDContraptionObjectiveFlag firstTeamFlag = null;
            GDContraptionObjectiveFlag secondTeamFlag = null;

            int flagCount = m_flags.Count;
            for (int flagIndex = 0; flagIndex < flagCount; ++flagIndex)
            {
                if((int)m_flags[flagIndex].TeamId == 0)
                {
                    firstTeamFlag = m_flags[flagIndex];
                }
                else
                {
                    secondTeamFlag = m_flags[flagIndex];
                }
            }

            if (firstTeamFlag != null && secondTeamFlag != null)
            {
                Vector3 enemyPositionToMyBase = secondTeamFlag.CurrentPosition - firstTeamFlag.SpawnPosition;
                Vector3 baseToBase = secondTeamFlag.SpawnPosition - firstTeamFlag.SpawnPosition;
                // Ratio of the second team's flag's current distance from the first team's spawn
                // to the distance between the spawns. Example: spawns 100 apart and that flag 25
                // units from the first spawn gives 0.25; at its own spawn it gives 1. Results
                // above 1 are clamped to 1.
                float distance = enemyPositionToMyBase.magnitude / baseToBase.magnitude;
               
                m_teamEntries[1].ProgressTween = Engine.GenericUtils.Clamp(distance, 0f, 1f);

                Vector3 myPositionToEnemyBase = firstTeamFlag.CurrentPosition - secondTeamFlag.SpawnPosition;
                Vector3 enemyBaseToMyBase = firstTeamFlag.SpawnPosition - secondTeamFlag.SpawnPosition;
                // Mirror of the above, with the teams swapped: the first team's flag's distance
                // from the second team's spawn over the spawn-to-spawn distance, clamped to 0..1
                // and stored for team entry 0.
                float distanceToEnemy = myPositionToEnemyBase.magnitude / enemyBaseToMyBase.magnitude;
                m_teamEntries[0].ProgressTween = Engine.GenericUtils.Clamp(distanceToEnemy, 0f, 1f);
            }


        }
    }

    /// <summary>
    /// Handles the race finishing state.  In this state vehicles are disabled and most progression checks stop.
    /// </summary>
    public class LevelFlowStateCaptureTheFlagFinishing : LevelFlowStateCommonFinishing
    {
        private LevelFlowCaptureTheFlag m_captureTheFlagFlow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowStateCaptureTheFlagFinishing(LevelFlow levelFlow) : base(levelFlow)
        {
            m_captureTheFlagFlow = levelFlow as LevelFlowCaptureTheFlag;
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnUpdate()
        {
            // Host only: once every entrant's player flow reports Finished, the final points
            // travel with the Outro request so every peer ranks from the same values.
            if (IsHost && HaveAllVehiclesFinished())
            {
                var writer = m_levelFlow.StartStateChangeData();
                LevelFlowStateCaptureTheFlagOutro.SerializeActivationParameters(writer, m_captureTheFlagFlow);

                m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
            }
        }
    }

    /// <summary>
    /// Handle the outro state.  AI have stopped and cameras are animating towards a victory pose.
    /// </summary>
    public class LevelFlowStateCaptureTheFlagOutro : LevelFlowStateCommonOutro
    {
        private LevelFlowCaptureTheFlag m_captureTheFlagFlow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowStateCaptureTheFlagOutro(LevelFlow levelFlow) : base(levelFlow)
        {
            m_captureTheFlagFlow = levelFlow as LevelFlowCaptureTheFlag;
        }

        public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowCaptureTheFlag captureTheFlagFlow)
        {
            captureTheFlagFlow.SerializeTeamEntries(writer);
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            // Team points are read before base.OnEnter so the activation data is consumed in the
            // order the finishing state wrote it.
            m_captureTheFlagFlow.DeserializeTeamEntries(activationParameters);

            base.OnEnter(activationParameters);
        }
    }

    /// <summary>
    /// Handles the Level Flow Race Playing state.
    /// </summary>
    public class LevelFlowStateCaptureTheFlagPlaying : LevelFlowState
    {
        protected LevelFlowCaptureTheFlag m_captureTheFlagFlow;
        /// <summary>
        /// Cast of the current game mode properties; null if they are not capture the flag
        /// properties.
        /// </summary>
        protected GameModeCaptureTheFlagProperties m_properties;
        protected int m_pointsLimit;
        /// <summary>
        /// Last whole-second remaining time reported; it starts at the time limit, so the first
        /// report comes once the remaining time leaves the limit's ten-second bucket.
        /// </summary>
        protected int m_lastRemainingTime;
        protected LevelEndConditionTime m_timeEndCondition;
        protected SoundParameter m_timeRemainingParameter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="levelFlow">
        /// Level flow with which to operate on.
        /// </param>
        public LevelFlowStateCaptureTheFlagPlaying(LevelFlow levelFlow) : base(levelFlow)
        {
            m_captureTheFlagFlow = levelFlow as LevelFlowCaptureTheFlag;

            var loadingContext = LevelLoadingContext.Instance();
            m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeCaptureTheFlagProperties;
            m_pointsLimit = loadingContext.PointsLimit;
            m_lastRemainingTime = loadingContext.TimeLimit;

            m_timeEndCondition = new LevelEndConditionTime(loadingContext.TimeLimit);            
        }     

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            UI.UiAudioEventCache uiAudioEventCache = Engine.GameAssetSystem.GetAsset<UI.UiAudioEventCache>();
            // The sound parameter is only looked up when the audio cache exists and a parameter
            // name is set.
            if (uiAudioEventCache != null && m_properties.TimeRemainingParameter.Length > 0)
            {
                m_timeRemainingParameter = uiAudioEventCache.GetSoundParameter(m_properties.TimeRemainingParameter);
            }
        }

        public override void OnLeave()
        {
            base.OnLeave();

            // TimerStoppedActions run on leaving play only if overtime was active.
            if (m_levelFlow.OvertimeActive && m_properties != null && m_properties.TimerStoppedActions != null)
            {
                GameDesign.GDContext context = new GameDesign.GDContext();
                m_properties.TimerStoppedActions.Execute(ref context);
            }
        }

        public override void OnUpdate()
        {
            if (IsHost && IsBattleFinished())
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
            }

            // Runs on every peer, not just the host. A notification fires each time the truncated
            // remaining seconds enter a new ten-second bucket and passes the new value plus one.
            // Example: limit 300 and 299.4 remaining give 299; 300/10 = 30 differs from 299/10 =
            // 29, so 300 is sent. The next one fires at 289 and sends 290.
            int currentRemainingTime = (int)m_timeEndCondition.ComputeTimeRemaining();
            if ((m_lastRemainingTime / 10) != (currentRemainingTime / 10))
            {
                m_lastRemainingTime = currentRemainingTime;

                GameDesign.GDEventSystem.Instance().RegisterLevelFlowNotification((int)LevelFlowNotification.TimeRemaining, m_lastRemainingTime + 1, null);
                
            }
        }

        /// <summary>
        /// Reaching the points limit always ends play. Otherwise, in overtime, a single leader or
        /// an expired timer ends it. Outside overtime, an expired timer ends play if one team
        /// leads, and on a tie it starts overtime and returns false. Example: limit 5, time up and
        /// points {3, 3} start overtime; a later {4, 3} ends it.
        /// </summary>
        private bool IsBattleFinished()
        {
            bool battleFinished = false;

            int highestScore = 0;
            bool uniqueHighScore = IsHighScoreUnique(out highestScore);

            bool isRaceTimeExpired = IsTimeExpired();
            // A points limit of 0 or below ends play on the first host update, since the highest
            // score is never below 0.
            if (highestScore >= m_pointsLimit)
            {
                battleFinished = true;
            }
            else if(m_levelFlow.OvertimeActive)
            {
                battleFinished = uniqueHighScore || isRaceTimeExpired;
            }
            else if(isRaceTimeExpired)
            {
                if(uniqueHighScore)
                {
                    battleFinished = true;
                }
                else
                {
                    m_levelFlow.ActivateOvertime();
                }
            }

            return battleFinished;
        }

        /// <summary>
        /// A null time condition counts as not expired.
        /// </summary>
        private bool IsTimeExpired()
        {
            bool isTimeExpired = false;
            // Check win conditions
            if (m_timeEndCondition != null)
            {
                isTimeExpired = m_timeEndCondition.CheckRaceEndCondition();
            }
            return isTimeExpired;
        }

        /// <summary>
        /// Scans for the maximum starting from 0, clearing the flag on a tie with the current best
        /// and setting it when a higher score appears. Examples: {2, 1} gives 2 and true; {2, 2}
        /// gives 2 and false; {2, 2, 3} gives 3 and true; all zeros give 0 and false, since a zero
        /// ties the starting value.
        /// </summary>
        private bool IsHighScoreUnique(out int highestScore)
        {
            highestScore = 0;
            bool isUnique = false;
            int teamCount = m_captureTheFlagFlow.TeamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                var team = m_captureTheFlagFlow.TeamEntries[teamIndex];
                int teamScore = team.Points;
                if (teamScore == highestScore)
                {
                    isUnique = false;
                }
                else if (teamScore > highestScore)
                {
                    highestScore = teamScore;
                    isUnique = true;
                }
            }
            return isUnique;
        }
    }
}

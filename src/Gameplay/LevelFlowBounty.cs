/*
 * Runs the bounty game mode on top of the arena level flow. LevelFlowBounty owns one TeamEntry per
 * team and shares it through TeamEntries with its playing state. That state adds token counts to a
 * team's points when a player reaches a score zone. On the host it ends play when the time limit
 * runs out or a team reaches the points limit. The host then moves to Finishing, which writes
 * every team's points into the state change data, and on to Outro, whose OnEnter reads them back
 * on each peer and recomputes ranks before the common outro logic runs.
 */
using UnityEngine;
using System;
using Engine.Audio;
using GameDesign;
using UnityEngine.Networking;

namespace Gameplay
{
    /// <summary>
    /// Level flow for the bounty game mode.
    /// </summary>
    public class LevelFlowBounty : LevelFlowArena
    {
        /// <summary>
        /// Per-team score record. Only Points crosses the network; Rank is recomputed locally from
        /// Points, and TeamId is set once in the constructor and survives Reset.
        /// </summary>
        public struct TeamEntry
        {
            public TeamManager.TeamID TeamId;
            public int Points;
            public int Rank;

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
            }
        }
        /// <summary>
        /// Slot i holds the team returned by GetTeam(i); lookups that cast a TeamID to int assume
        /// that team's ID value is also i.
        /// </summary>
        TeamEntry[] m_teamEntries;
        /// <summary>
        /// Scratch arrays sized to the team count and reused by every RefreshTeamRanks call, so
        /// ranking allocates nothing.
        /// </summary>
        int[] m_teamIndicesScratchBuffer;
        int[] m_teamScoresScratchBuffer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowBounty(LevelFlowSystem system) : base(system)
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
        public override int GetTeamScore(TeamManager.TeamID teamID) { return m_teamEntries[(int)teamID].Points; }
        /// <summary>
        /// Entrants without a team report rank 0, the same value the leading team gets.
        /// </summary>
        public override int GetEntrantRank(GameDesign.GDEntrantObject entrant)
        {
            if (entrant.Team != null)
            {
                return m_teamEntries[(int)entrant.Team.ID].Rank;
            }
            return 0;
        }

        public void OnPlayerEnteredScoreZone(TeamManager.TeamID teamId, int tokenCount)
        {
            // Scores only count during Playing; calls in any other state are ignored.
            if(CurrentState == ELevelFlowState.Playing)
            {
                LevelFlowState stateObj = GetState(ELevelFlowState.Playing);
                if (stateObj != null)
                {
                    // The Playing slot holds the LevelFlowStateBountyPlaying registered in
                    // RegisterLevelFlowStates; ranks are refreshed after its points change.
                    LevelFlowStateBountyPlaying playing = stateObj as LevelFlowStateBountyPlaying;
                    playing.OnPlayerEnteredScoreZone(teamId, tokenCount);
                    RefreshTeamRanks();
                }
            }
        }

        public override void Initialise()
        {
            // Base initialisation runs first, then the Battle and Bounty subsystem groups start;
            // OnDestroy tears them down in reverse order before calling the base.
            base.Initialise();
            var gameSubsystemManager = GameSubsystemManager.Instance();
            gameSubsystemManager.InitGroup(GameSubsystemGroup.Battle);
            gameSubsystemManager.InitGroup(GameSubsystemGroup.Bounty);
        }

        public override void OnDestroy()
        {
            var gameSubsystemManager = GameSubsystemManager.Instance();
            gameSubsystemManager.DestroyGroup(GameSubsystemGroup.Bounty);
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
            RegisterState(ELevelFlowState.Playing, new LevelFlowStateBountyPlaying(this));
            RegisterState(ELevelFlowState.Finishing, new LevelFlowStateBountyFinishing(this));
            RegisterState(ELevelFlowState.Outro, new LevelFlowStateBountyOutro(this));
        }

        public override void Restart()
        {
            // Reset clears Points and Rank for every team but keeps each TeamId, so lookups by
            // team still work after a restart.
            base.Restart();
            var teamCount = m_teamEntries.Length;
            for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
            {
                m_teamEntries[teamIndex].Reset();
            }
        }

        public override GameDesign.PlayerFlow CreatePlayerFlow(GameDesign.GDPlayerFlowComponent component)
        {
            return new GameDesign.PlayerFlowBounty(component);
        }

        /// <summary>
        /// Writes one Int32 per team in array order with no count, so the reader must hold the same
        /// number of teams in the same order.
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
            // Ranks are derived from the received points rather than sent.
            RefreshTeamRanks();
        }

        /// <summary>
        /// Array.Sort sorts the scores in ascending order and moves the indices with them. Ranks
        /// are given from the end, so rank 0 is the highest score: points {3, 7} give ranks {1, 0}.
        /// Array.Sort is not stable, so the order of tied teams is not defined.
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
    }

    /// <summary>
    /// Handles the race finishing state.  In this state vehicles are disabled and most progression checks stop.
    /// </summary>
    public class LevelFlowStateBountyFinishing : LevelFlowStateCommonFinishing
    {
        private LevelFlowBounty m_bountyFlow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowStateBountyFinishing(LevelFlow levelFlow) : base(levelFlow)
        {
            // The as-cast gives null if this state is built with a flow other than
            // LevelFlowBounty.
            m_bountyFlow = levelFlow as LevelFlowBounty;
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnUpdate()
        {
            // Only the host advances the flow: once every entrant's player flow reports Finished,
            // the final points travel with the Outro request.
            if (IsHost && HaveAllVehiclesFinished())
            {
                var writer = m_levelFlow.StartStateChangeData();
                LevelFlowStateBountyOutro.SerializeActivationParameters(writer, m_bountyFlow);

                m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
            }
        }
    }

    /// <summary>
    /// Handle the outro state.  AI have stopped and cameras are animating towards a victory pose.
    /// </summary>
    public class LevelFlowStateBountyOutro : LevelFlowStateCommonOutro
    {
        private LevelFlowBounty m_bountyFlow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFlowStateBountyOutro(LevelFlow levelFlow) : base(levelFlow)
        {
            m_bountyFlow = levelFlow as LevelFlowBounty;
        }

        public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowBounty bountyFlow)
        {
            // The team points are the only data this state adds to the activation parameters.
            bountyFlow.SerializeTeamEntries(writer);
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            // Team points are read before base.OnEnter so the reader is consumed in the order the
            // finishing state wrote it, and ranks are current when the common outro starts.
            m_bountyFlow.DeserializeTeamEntries(activationParameters);

            base.OnEnter(activationParameters);
        }
    }

    /// <summary>
    /// Handles the Level Flow Race Playing state.
    /// </summary>
    public class LevelFlowStateBountyPlaying : LevelFlowState
    {
        protected LevelFlowBounty m_bountyFlow;
        protected LevelEndCondition[] m_endConditions;
        protected int m_pointsLimit;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="levelFlow">
        /// Level flow with which to operate on.
        /// </param>
        public LevelFlowStateBountyPlaying(LevelFlow levelFlow) : base(levelFlow)
        {
            m_bountyFlow = levelFlow as LevelFlowBounty;
            var loadingContext = LevelLoadingContext.Instance();
            // The only end condition is the loading context's time limit; the points limit is
            // checked separately in IsBattleFinished.
            m_endConditions = new LevelEndCondition[]{ new LevelEndConditionTime(loadingContext.TimeLimit) };
            m_pointsLimit = loadingContext.PointsLimit;

        }

        public void OnPlayerEnteredScoreZone(TeamManager.TeamID teamId, int tokenCount)
        {
            int numberOfTeams = m_bountyFlow.TeamEntries.Length;
            int teamIdx = 0;
            // TeamEntry is a struct, so the copy is changed and then written back into the array;
            // a team ID that matches no entry changes nothing.
            for (; teamIdx < numberOfTeams; teamIdx++)
            {
                var team = m_bountyFlow.TeamEntries[teamIdx];
                if (team.TeamId == teamId)
                {
                    team.Points += tokenCount;
                    m_bountyFlow.TeamEntries[teamIdx] = team;
                    break;
                }
            }
        }

        public override bool IsTransitionControlledByHost() { return true; }

        public override void OnUpdate()
        {
            // Only the host checks the end conditions and requests Finishing.
            if (IsHost && IsBattleFinished())
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
            }
        }

        /// <summary>
        /// True when any end condition reports the end or any team's points reach the limit.
        /// Example: limit 10 with points {7, 10} ends play. A limit of 0 or below ends it on the
        /// first host update, since points start at 0.
        /// </summary>
        private bool IsBattleFinished()
        {
            // Check win conditions
            int conditionCount = m_endConditions.Length;
            for (int i = 0; i < conditionCount; ++i)
            {
                if (m_endConditions[i].CheckRaceEndCondition())
                {
                    return true;
                }
            }

            var teamCount = m_bountyFlow.TeamEntries.Length;
            for(int teamIndex = 0; teamIndex < teamCount ; ++teamIndex)
            {
                var team = m_bountyFlow.TeamEntries[teamIndex];
                if( team.Points >= m_pointsLimit)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Runs the bomb delivery game mode on top of the arena flow. It keeps one entry per team with
 * points, rank and a progress value, and tracks the single registered bomb and the registered drop
 * zones. Each Update measures how far the bomb is from each team's drop zones, turns that into
 * normalized per-team progress, and works out which team has momentum from the local team's
 * progress. Scores arrive through OnTeamScored, which re-ranks teams, and points travel over the
 * network through SerializeTeamEntries and DeserializeTeamEntries, which the finishing and outro
 * states use. Initialise must run before Update with a bomb, since the momentum step reads the
 * mode properties it loads.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
using GameDesign;

namespace Gameplay
{
    public class LevelFlowBombDelivery : LevelFlowArena
    {
        /// <summary>
        /// Per-team state. Only Points goes over the network; Rank is rebuilt from Points plus
        /// ProgressTween, and ProgressTween is recomputed locally in Update.
        /// </summary>
        public struct TeamEntry
        {
            public TeamManager.TeamID TeamId;
            public int Points;
            public int Rank;
            public float ProgressTween;

            public void Serialize(NetworkUtils.Writer writer)
            {
                writer.Write(Points);
            }

            public void Deserialize(NetworkUtils.Reader reader)
            {
                Points = reader.ReadInt32();
            }

            /// <summary>
            /// Leaves TeamId and ProgressTween untouched, so entries keep their team after a
            /// restart and progress holds its last value until the next Update with a bomb.
            /// </summary>
            public void Reset()
            {
                Points = 0;
                Rank = 0;
            }
        }

        /// <summary>
        /// Indexed by team index, since the constructor fills entry i from TeamManager team i.
        /// GetTeamScore, GetEntrantRank and Update index this array directly by team ID value, so
        /// they rely on a team's ID equalling its index.
        /// </summary>
        private TeamEntry[] m_teamEntries;
        public TeamEntry[] TeamEntries { get { return m_teamEntries; } }

        private List<GDContraptionDropZone> m_dropZones = new List<GDContraptionDropZone>();

        private GDContraptionObjectiveBomb m_bomb;

        /// <summary>
        /// Which team the bomb currently leans toward, judged from the local team's progress; eNone
        /// while progress stays inside the band around m_currentMomentumCenter.
        /// </summary>
        private GDContraptionObjectiveObject.ETeamAffiliation m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
        public GDContraptionObjectiveObject.ETeamAffiliation CurrentTeamMomentum { get { return m_currentBombMomentum; } }

        /// <summary>
        /// Trails the local team's progress, lagging by at most MaxMomentum; 0.5 is the neutral
        /// start, also restored by Restart.
        /// </summary>
        private float m_currentMomentumCenter = 0.5f;

        public LevelFlowBombDelivery(LevelFlowSystem system) : base(system)
        {
            TeamManager teamManager = TeamManager.Instance();
            int teamCount = teamManager.GetTeamCount();
            m_teamEntries = new TeamEntry[teamCount];
            // Scratch arrays are sized once to the team count, so Update and RefreshTeamRanks
            // reuse them every frame without allocating.
            m_teamIndicesScratchBuffer = new int[teamCount];
            m_teamScoresScratchBuffer = new float[teamCount];
            m_dropZoneCountScratchBuffer = new int[teamCount];
            m_cumulativeDistanceScratchBuffer = new float[teamCount];
            for (int i = 0; i < teamCount; ++i)
            {
                Team team = teamManager.GetTeam(i);
                m_teamEntries[i].TeamId = team.ID;
            }
        }

        #region Scratch Buffer Members
        private int[] m_teamIndicesScratchBuffer;
        private float[] m_teamScoresScratchBuffer;
        private int[] m_dropZoneCountScratchBuffer;
        private float[] m_cumulativeDistanceScratchBuffer;
        #endregion Scratch Buffer Members

        public override int GetTeamScore(TeamManager.TeamID teamID)
        {
            return m_teamEntries[(int)teamID].Points;
        }

        public override int GetEntrantRank(GDEntrantObject entrant)
        {
            // Rank 0 is the leading team; entrants without a team also get 0.
            return (entrant.Team != null) ? m_teamEntries[(int)entrant.Team.ID].Rank : 0;
        }

        public GDEntrantObject GetBombCourrier()
        {
            return (m_bomb != null) ? m_bomb.Courrier : null;
        }

        public float GetTeamProgress(TeamManager.TeamID teamId)
        {
            // 0.5 is returned when no entry has this team ID.
            float teamProgress = 0.5f;
            int teamEntriesCount = m_teamEntries.Length;
            for (int i = 0; i < teamEntriesCount; ++i)
            {
                if (m_teamEntries[i].TeamId == teamId)
                {
                    teamProgress = m_teamEntries[i].ProgressTween;
                    break;
                }
            }

            return teamProgress;
        }

        public void RegisterContraptionBomb(GDContraptionObjectiveBomb bombContraption)
        {
            // Only one bomb is tracked; a second registration replaces the first.
            m_bomb = bombContraption;
        }

        public void UnregisterContraptionBomb(GDContraptionObjectiveBomb bombContraption)
        {
            // Clears only when the same bomb is unregistered, so removing an older bomb does not
            // drop a newer one.
            if (m_bomb == bombContraption)
            {
                m_bomb = null;
            }
        }

        public void RegisterContraptionDropZone(GDContraptionDropZone dropZoneContraption)
        {
            // Duplicates are not checked; a zone registered twice is counted twice in Update's
            // averages.
            m_dropZones.Add(dropZoneContraption);
        }

        public void UnregisterContraptionDropZone(GDContraptionDropZone dropZoneContraption)
        {
            int dropZoneIndex = 0;
            int totalZone = m_dropZones.Count;
            for (; dropZoneIndex < totalZone; ++dropZoneIndex)
            {
                GDContraptionDropZone dropZone = m_dropZones[dropZoneIndex];
                if (dropZone == dropZoneContraption)
                {
                    break;
                }
            }

            // Only the first matching zone is removed; if the zone is absent the loop ends at
            // totalZone and the list is left unchanged.
            if (dropZoneIndex != totalZone)
            {
                m_dropZones.RemoveAt(dropZoneIndex);
            }
        }

        public void OnObjectiveContact(GDContraptionObjectiveObject objectiveObject, GDVehicleObject vehicle)
        {
            // Contact picks the objective up only when it sits in its base or lies abandoned; in
            // any other state, contact does nothing.
            switch (objectiveObject.CurrentState)
            {
                case GDContraptionObjectiveObject.EState.eInBase:
                case GDContraptionObjectiveObject.EState.eAbandoned:
                    objectiveObject.PickupObjectiveObject(vehicle.Entrant);
                    break;
            }
        }

        public void OnPlayerVehicleDestroyed(GDVehicleObject vehicle)
        {
            // Only the machine that controls the bomb drops it, and only when the destroyed
            // vehicle's entrant is the carrier.
            if (m_bomb != null && m_bomb.IsLocallyControlled && m_bomb.Courrier == vehicle.Entrant)
            {
                m_bomb.DropObjectiveObject();
            }
        }

        public void OnTeamScored(TeamManager.TeamID teamId)
        {
            int teamCount = m_teamEntries.Length;
            int teamIndex = 0;
            for (; teamIndex < teamCount; ++teamIndex)
            {
                // TeamEntry is a struct, so the copy is changed and then written back into the
                // array; an unknown team ID leaves all points unchanged.
                TeamEntry teamEntry = m_teamEntries[teamIndex];
                if (teamEntry.TeamId == teamId)
                {
                    teamEntry.Points += 1;
                    m_teamEntries[teamIndex] = teamEntry;
                    // Ranks are recomputed only here and after deserialization, not on every
                    // progress update.
                    RefreshTeamRanks();
                    return;
                }
            }
        }        

        public override void Initialise()
        {
            base.Initialise();
            // Subsystem groups are created Battle then BombDelivery, and OnDestroy destroys them
            // in the reverse order.
            GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Battle);
            GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.BombDelivery);

            GameModeProperties modePropertiesBase = GameModeSpecificProperties.GetCurrentGameModeProperties();

            // This is null if the current mode properties are not bomb delivery properties;
            // RefreshBombMomentum reads this field.
            m_bombDeliveryProperties = modePropertiesBase as GameModeBombDeliveryProperties;
        }

        public override void OnDestroy()
        {
            GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.BombDelivery);
            GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Battle);

            base.OnDestroy();
        }

        protected override void RegisterLevelFlowStates()
        {
            RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
            RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));

            IntroSequencePropertiesEntry defaultIntroEntry = GameAssetSystem.GetAsset<IntroSequenceProperties>().Default;
            RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, defaultIntroEntry));            
            RegisterState(ELevelFlowState.Playing, new LevelFlowStateBombDeliveryPlaying(this));
            RegisterState(ELevelFlowState.Finishing, new LevelFlowStateBombDeliveryFinishing(this));
            RegisterState(ELevelFlowState.Outro, new LevelFlowStateBombDeliveryOutro(this));
        }

        public override void Restart()
        {
            base.Restart();
            // Clears points and ranks and returns momentum to its neutral state; ProgressTween is
            // left for Update to recompute.
            int teamEntriesCount = m_teamEntries.Length;
            for (int i = 0; i < teamEntriesCount; ++i)
            {
                m_teamEntries[i].Reset();
            }

            m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
            m_currentMomentumCenter = 0.5f;
        }

        public override PlayerFlow CreatePlayerFlow(GDPlayerFlowComponent component)
        {
            return new PlayerFlowBombDelivery(component);
        }

        public override void Update()
        {
            base.Update();
            // Progress and momentum are computed only while a bomb is registered; otherwise they
            // keep their last values.
            if (m_bomb != null)
            {
                int teamCount = m_teamEntries.Length;
                // update teams progress by iterating the drop zones.
                for (int i = 0; i < teamCount; ++i)
                {
                    m_dropZoneCountScratchBuffer[i] = 0;
                    m_cumulativeDistanceScratchBuffer[i] = 0.0f;
                }

                Vector3 bombPosition = m_bomb.transform.position;
                int zoneCount = m_dropZones.Count;
                for (int i = 0; i < zoneCount; ++i)
                {
                    GDContraptionDropZone dropZone = m_dropZones[i];
                    if (dropZone != null)
                    {
                        Vector3 dropPosition = dropZone.transform.position;
                        Vector3 deltaPosition = dropPosition - bombPosition;
                        float distance = 0.0f;
                        float radius = dropZone.ApproximateRadius;
                        // Distance is measured to the zone's edge rather than its center. With the
                        // bomb 10 units from the center and a radius of 3, the delta is shortened
                        // by 3 along its direction, giving 7; inside the radius the distance stays
                        // 0.
                        if (radius < global::System.Math.Abs(deltaPosition.magnitude))
                        {
                            Vector3 delta = deltaPosition.normalized * radius;
                            deltaPosition = deltaPosition - delta;
                            distance = global::System.Math.Abs(deltaPosition.magnitude);
                        }

                        // Zones are grouped by their team ID, used as an index into the scratch
                        // arrays.
                        int teamId = (int)dropZone.TeamId;
                        m_dropZoneCountScratchBuffer[teamId]++;
                        m_cumulativeDistanceScratchBuffer[teamId] += global::System.Math.Abs(distance);
                    }
                }

                // now use it to refresh team progress.
                float totalDistances = 0.0f;
                // Averaging per team stops a team with more zones from building up a larger total;
                // each team's value is the sum of its zone distances divided by its zone count.
                for (int i = 0; i < teamCount; ++i)
                {
                    // we want the AVERAGE distance for each team.
                    m_cumulativeDistanceScratchBuffer[i] = m_cumulativeDistanceScratchBuffer[i] / m_dropZoneCountScratchBuffer[i];
                    totalDistances = totalDistances + m_cumulativeDistanceScratchBuffer[i];
                }

                // now normalize the result
                for (int i = 0; i < teamCount; ++i)
                {
                    // Each average becomes a share of the sum, so the teams add up to 1: averages
                    // of 30 and 10 give 0.75 and 0.25.
                    m_cumulativeDistanceScratchBuffer[i] = m_cumulativeDistanceScratchBuffer[i] / totalDistances;
                }

                for (int i = 0; i < teamCount; ++i)
                {
                    // Clamping keeps progress between 0.01 and 0.99, so a share of 1.0 becomes
                    // 0.99. Because Points are whole numbers, adding this value in
                    // RefreshTeamRanks only reorders teams that are tied on points.
                    m_teamEntries[i].ProgressTween = GenericUtils.Clamp(m_cumulativeDistanceScratchBuffer[i], 0.01f, 0.99f);
                }

                RefreshBombMomentum();
            }
        }

        private GameModeBombDeliveryProperties m_bombDeliveryProperties;


        public override void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
        {
            base.OnCustomEventTriggered(type, ref context);

            if (type == GDActionCustomEvent.ECustomEvent.GameModeSpecificEvent)
            {
                GDVehicleObject vehicle = context.Self as GDVehicleObject;
                if (vehicle != null && vehicle.IsLocallyControlled)
                {
                    if (m_bomb != null && m_bomb.Courrier == vehicle.Entrant)
                    {
                        m_bomb.DropObjectiveObject();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Points value per entry in array order, with no count. DeserializeTeamEntries
        /// reads back the same number of values in the same order, so both sides need the same team
        /// count.
        /// </summary>
        public void SerializeTeamEntries(NetworkUtils.Writer writer)
        {
            int teamCount = m_teamEntries.Length;
            for (int i = 0; i < teamCount; ++i)
            {
                m_teamEntries[i].Serialize(writer);
            }
        }
        public void DeserializeTeamEntries(NetworkUtils.Reader reader)
        {
            int teamCount = m_teamEntries.Length;
            for (int i = 0; i < teamCount; ++i)
            {
                m_teamEntries[i].Deserialize(reader);
            }
            // Ranks are not sent, so they are rebuilt from the received points.
            RefreshTeamRanks();
        }

        /// <summary>
        /// Sorts the combined score Points plus ProgressTween in ascending order while carrying
        /// entry indices along, then assigns Rank from the end. With two teams at 2.3 and 1.7, the
        /// sorted order is 1.7 then 2.3, so the 1.7 team gets rank 1 and the 2.3 team rank 0.
        /// </summary>
        private void RefreshTeamRanks()
        {
            int teamEntriesCount = m_teamEntries.Length;
            for (int i = 0; i < teamEntriesCount; ++i)
            {
                m_teamIndicesScratchBuffer[i] = i;
                m_teamScoresScratchBuffer[i] = m_teamEntries[i].Points + m_teamEntries[i].ProgressTween;
            }

            // Array.Sort with keys and items reorders the index array to match the sorted scores.
            global::System.Array.Sort(m_teamScoresScratchBuffer, m_teamIndicesScratchBuffer);

            for (int i = 0; i < teamEntriesCount; ++i)
            {
                m_teamEntries[m_teamIndicesScratchBuffer[i]].Rank = teamEntriesCount - i - 1;
            }
        }

        private void RefreshBombMomentum()
        {
            float localTeamProgress = 0.5f;

            // Falls back to TeamB when there is no local lead entrant.
            TeamManager.TeamID localTeamId = TeamManager.TeamID.TeamB;
            GDEntrantObject entrant = EntrantSystem.Instance().LocalLeadEntrant;
            if (entrant != null)
            {
                localTeamId = entrant.Team.ID;
            }

            int teamEntriesCount = m_teamEntries.Length;
            for (int i = 0; i < teamEntriesCount; ++i)
            {
                if (m_teamEntries[i].TeamId == localTeamId)
                {
                    localTeamProgress = m_teamEntries[i].ProgressTween;
                    break;
                }
            }

            float maxMomentum = m_bombDeliveryProperties.TeamMomentum.MaxMomentum;
            // The center follows progress only once it is more than MaxMomentum away, and then
            // moves just far enough to sit MaxMomentum behind. With center 0.5, MaxMomentum 0.1
            // and progress 0.7, delta is 0.2, so the center moves to 0.6.
            float deltaDistance = localTeamProgress - m_currentMomentumCenter;
            if (global::System.Math.Abs(deltaDistance) > maxMomentum)
            {
                if (deltaDistance < 0.0f)
                {
                    m_currentMomentumCenter = m_currentMomentumCenter + deltaDistance + maxMomentum;
                }
                else
                {
                    m_currentMomentumCenter = m_currentMomentumCenter + deltaDistance - maxMomentum;
                }
            }

            float minRequiredMomentum = m_bombDeliveryProperties.TeamMomentum.MinRequiredMomentum;
            // Momentum is reported only when progress sits more than MinRequiredMomentum from the
            // center. With center 0.6 and MinRequiredMomentum 0.05, progress 0.7 is above 0.65 and
            // counts as rising.
            if (localTeamProgress < m_currentMomentumCenter - minRequiredMomentum)
            {
                // The team named depends on which team is local. Falling progress gives eTeamA
                // when the local team is TeamB and eTeamB otherwise; rising progress gives the
                // reverse.
                if (localTeamId == TeamManager.TeamID.TeamB)
                {
                    m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eTeamA;
                }
                else
                {
                    m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eTeamB;
                }
            }
            else if (localTeamProgress > m_currentMomentumCenter + minRequiredMomentum)
            {
                if (localTeamId == TeamManager.TeamID.TeamB)
                {
                    m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eTeamB;
                }
                else
                {
                    m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eTeamA;
                }
            }
            else
            {
                m_currentBombMomentum = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
            }
        }
    }
}

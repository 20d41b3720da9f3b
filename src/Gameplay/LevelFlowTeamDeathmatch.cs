/*
 * Team deathmatch level flow that keeps a kill count and rank for each team, indexed by team ID.
 * Initialise subscribes to game-design events, and each Kill event during Playing adds a kill to
 * the owning entrant's team and recomputes every rank. Only kill counts travel over the network,
 * in team order; ranks are rebuilt locally after reading. OnDestroy unsubscribes and tears down
 * the subsystem groups in reverse order of their initialisation.
 */
using System;
using UnityEngine;
using Engine;
using Player;
using GameDesign;

namespace Gameplay
{
	public class LevelFlowTeamDeathmatch : LevelFlowArena
	{
		/// <summary>
		/// Only Kills is serialized; Rank is always derived locally by RefreshTeamRanks.
		/// </summary>
		public struct TeamEntry
		{
			public int Kills;
			public int Rank;

			public void Serialize(NetworkUtils.Writer writer)
			{
				writer.Write(Kills);
			}

			public void Deserialize(NetworkUtils.Reader reader)
			{
				Kills = reader.ReadInt32();
			}

			public void Reset()
			{
				Kills = 0;
				Rank = 0;
			}
		}

		public LevelFlowTeamDeathmatch(LevelFlowSystem system) : base(system)
		{
			int teamCount = TeamManager.Instance().GetTeamCount();

			// Arrays are sized once from the team count, so indexing by (int)teamID requires team
			// IDs to lie in 0..count-1.
			m_teamEntries = new TeamEntry[teamCount];
			m_teamIndicesScratchBuffer = new int[teamCount];
			m_teamScoresScratchBuffer = new int[teamCount];
		}

		public TeamEntry GetTeamEntry(TeamManager.TeamID teamID)
		{
			return m_teamEntries[(int)teamID];
		}

		public TeamEntry[] TeamEntries
		{
			get
			{
				return m_teamEntries;
			}
		}

		public override int GetTeamScore(TeamManager.TeamID teamID)
		{
			return m_teamEntries[(int)teamID].Kills;
		}

		public override int GetEntrantRank(GDEntrantObject entrant)
		{
			if (entrant.Team != null)
			{
				return m_teamEntries[(int)entrant.Team.ID].Rank;
			}

			return 0;
		}

	    public override void Initialise()
		{
			base.Initialise();

			GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Battle);
			GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.TeamDeathmatch);

			GDEventSystem eventSystem = GDEventSystem.Instance();
			// Paired with the unsubscribe in OnDestroy, which checks the event system for null
			// first.
			eventSystem.OnGDEvent += OnGDEvent;
	    }

		public override void OnDestroy()
		{
			GDEventSystem eventSystem = GDEventSystem.Instance();
			if (eventSystem != null)
			{
				eventSystem.OnGDEvent -= OnGDEvent;
			}

			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.TeamDeathmatch);
			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Battle);

			base.OnDestroy();
		}

		protected override void RegisterLevelFlowStates()
		{
			RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
			RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));
			IntroSequencePropertiesEntry properties = GameAssetSystem.GetAsset<IntroSequenceProperties>().Default;
			RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, properties));
			RegisterState(ELevelFlowState.Playing, new LevelFlowStateTeamDeathmatchPlaying(this));
			RegisterState(ELevelFlowState.Finishing, new LevelFlowStateCommonFinishing(this));
			RegisterState(ELevelFlowState.Outro, new LevelFlowStateCommonOutro(this));
		}

		public override void Restart()
		{
			base.Restart();

			int teamCount = m_teamEntries.Length;

			for(int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				// Calling Reset on the array element changes the stored struct in place rather
				// than a copy.
				m_teamEntries[teamIndex].Reset();
			}
		}

		public void SerializeTeamEntries(NetworkUtils.Writer writer)
		{
			int teamCount = m_teamEntries.Length;

			for(int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				m_teamEntries[teamIndex].Serialize(writer);
			}
		}

		public void DeserializeTeamEntries(NetworkUtils.Reader reader)
		{
			int teamCount = m_teamEntries.Length;

			for(int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				m_teamEntries[teamIndex].Deserialize(reader);
			}
			// Ranks are not sent over the network, so they are rebuilt from the received kills.
			RefreshTeamRanks();
		}

		private void OnGDEvent(ref GDEventData eventData)
		{
			// Kills reported in any other state are ignored.
			if (CurrentState == ELevelFlowState.Playing)
			{
				switch (eventData.Type)
				{
					case GDEventType.Kill:
						GDEntrantObject entrant = eventData.Context.Owner;
						if (entrant != null)
						{
							var team = entrant.Team;
							if (team != null)
							{
								var teamID = team.ID;
								// Incrementing through the array index updates the stored struct
								// itself, not a copy.
								m_teamEntries[(int)teamID].Kills++;
								RefreshTeamRanks();
							}
						}
						break;
				}
			}
		}

		private void RefreshTeamRanks()
		{
			int teamCount = m_teamEntries.Length;

			for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				m_teamIndicesScratchBuffer[teamIndex] = teamIndex;
				m_teamScoresScratchBuffer[teamIndex] = m_teamEntries[teamIndex].Kills;
			}

			// Sorting the scores together with the paired indices moves each team index along with
			// its score. The order is ascending, so the last team (the most kills) gets rank 0.
			Array.Sort(m_teamScoresScratchBuffer, m_teamIndicesScratchBuffer);

			// For kills [2,5,1] the sorted indices are [2,0,1], giving ranks team2 = 2, team0 = 1,
			// team1 = 0. Tied teams still get distinct ranks, decided by the sort order.
			for (int rankIndex = 0; rankIndex < teamCount; ++rankIndex)
			{
				m_teamEntries[m_teamIndicesScratchBuffer[rankIndex]].Rank = teamCount - rankIndex - 1;
			}
		}

		private TeamEntry[] m_teamEntries;
		/// <summary>
		/// Scratch buffers are reused on each refresh, so ranking allocates no arrays.
		/// </summary>
		int[] m_teamIndicesScratchBuffer;
		int[] m_teamScoresScratchBuffer;
	}
}

/*
 * Territory-mode level flow that holds per-team points and ranks and the list of territory
 * contraptions that the playing state rotates through. Contraptions join and leave the list
 * through the register calls, and list order defines the territory indices used by that state.
 * HasValidTerritory and GetTerritoryTransform forward to the playing state only while Playing.
 * Team points are written by the finishing state and read on outro entry, after which ranks are
 * recomputed locally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Progression;
using Player;
using GameDesign;

namespace Gameplay
{
	public class LevelFlowTerritory : LevelFlowArena
	{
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

		public LevelFlowTerritory(LevelFlowSystem system) : base(system)
		{
			TeamManager teamManager = TeamManager.Instance();
			int teamCount = teamManager.GetTeamCount();

			m_teamEntries = new TeamEntry[teamCount];
			m_teamIndicesScratchBuffer = new int[teamCount];
			m_teamScoresScratchBuffer = new float[teamCount];

			for (int index = 0; index < teamCount; ++index)
			{
				Team team = teamManager.GetTeam(index);
				// TeamId follows the team manager's order; OnTeamScored matches on it, while
				// GetTeamScore and GetEntrantRank index by (int)teamID.
				m_teamEntries[index].TeamId = team.ID;
			}
		}

		public TeamEntry[] TeamEntries
		{
			get
			{
				return m_teamEntries;
			}
		}

		public List<GDContraptionTerritory> Territories
		{
			get
			{
				return m_territories;
			}
		}

		public override int GetTeamScore(TeamManager.TeamID teamID)
		{
			return m_teamEntries[(int)teamID].Points;
		}

		public override int GetEntrantRank(GDEntrantObject entrant)
		{
			if (entrant.Team != null)
			{
				return m_teamEntries[(int)entrant.Team.ID].Rank;
			}

			return 0;
		}

	 	public void RegisterContraptionTerritory(GDContraptionTerritory territoryContraption)
	 	{
	 		// Nothing checks for duplicates, so registering the same contraption twice lists it
	 		// twice.
	 		m_territories.Add(territoryContraption);
	 	}
	 	
	 	public void UnregisterContraptionTerritory(GDContraptionTerritory territoryContraption)
	 	{
	 		int tYCount = m_territories.Count;
	 		int tYIndex = 0;
	 		
	 		for(; tYIndex < tYCount; tYIndex++ )
	 		{
	 			GDContraptionTerritory tYCheck = m_territories[ tYIndex ];
	 			if( tYCheck == territoryContraption )
	 			{
	 				break;
	 			}
	 		}
	 	
	 		// Only the first matching entry is removed, and an unregistered contraption leaves the
	 		// list unchanged.
	 		if(tYIndex != tYCount)
	 		{
	 			m_territories.RemoveAt(tYIndex);
	 		}
	 	}

		public void OnTeamScored(TeamManager.TeamID teamId)
		{
			int teamCount = m_teamEntries.Length;

			for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				// TeamEntry is a struct, so this is a copy; the write-back below is what stores
				// the new points.
				TeamEntry entry = m_teamEntries[teamIndex];

				if (entry.TeamId == teamId)
				{
					entry.Points++;
					m_teamEntries[teamIndex] = entry;
					// Ranks are refreshed on every point, and the loop stops at the first team
					// with a matching ID.
					RefreshTeamRanks();
					break;
				}
			}
		}

		public bool HasValidTerritory()
		{
			if( CurrentState == ELevelFlowState.Playing )
			{
				// The type check guards the cast, so a different Playing state yields false.
				LevelFlowState levelState = GetState( ELevelFlowState.Playing );

				if( levelState is LevelFlowStateTerritoryPlaying )
				{
					LevelFlowStateTerritoryPlaying stateTerritory = levelState as LevelFlowStateTerritoryPlaying;
					return stateTerritory.HasValidTerritory();
				}
			}

			return false;
		}

		public GenericTransform GetTerritoryTransform()
		{
			// A default transform is returned outside Playing or when no territory is active.
			GenericTransform result = new GenericTransform();
		
			if( CurrentState == ELevelFlowState.Playing )
			{
				LevelFlowState levelState = GetState( ELevelFlowState.Playing );
			
				if( levelState is LevelFlowStateTerritoryPlaying )
				{
					LevelFlowStateTerritoryPlaying stateTerritory = levelState as LevelFlowStateTerritoryPlaying;
					result = stateTerritory.GetCurrentTerritoryTranform();
				}
			}
			
			return result;
		}

		public override void Initialise()
		{
			base.Initialise();

			GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Battle);
			GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Territory);
		}

		public override void OnDestroy()
		{
			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Territory);
			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Battle);

			base.OnDestroy();
		}

		protected override void RegisterLevelFlowStates()
		{
			RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
			RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));
			IntroSequencePropertiesEntry properties = GameAssetSystem.GetAsset<IntroSequenceProperties>().Default;
			RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, properties));
			RegisterState(ELevelFlowState.Playing, new LevelFlowStateTerritoryPlaying(this));
			RegisterState(ELevelFlowState.Finishing, new LevelFlowStateTerritoryFinishing(this));
			RegisterState(ELevelFlowState.Outro, new LevelFlowStateTerritoryOutro(this));
		}

		public override void Restart()
		{
			base.Restart();

			int teamCount = m_teamEntries.Length;

			for(int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				m_teamEntries[teamIndex].Reset();
			}
		}

		public override PlayerFlow CreatePlayerFlow(GDPlayerFlowComponent component)
		{
			// Players in territory matches get the territory-specific player flow.
			return new PlayerFlowTerritory(component);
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
			// Ranks are not serialized, so they are rebuilt from the received points.
			RefreshTeamRanks();
		}

		private void RefreshTeamRanks()
		{
			int teamCount = m_teamEntries.Length;

			for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				m_teamIndicesScratchBuffer[teamIndex] = teamIndex;
				// Points are copied as floats and used only as sort keys.
				m_teamScoresScratchBuffer[teamIndex] = m_teamEntries[teamIndex].Points;
			}

			// Sorting the scores together with the paired indices leaves each team index at its
			// position in ascending score order, so the last (the most points) gets rank 0.
			Array.Sort(m_teamScoresScratchBuffer, m_teamIndicesScratchBuffer);

			// For points [4,1,4] the ascending sort puts team1 first, so it gets rank 2; the two
			// teams on 4 get ranks 1 and 0 in the order the sort leaves them.
			for (int rankIndex = 0; rankIndex < teamCount; ++rankIndex)
			{
				m_teamEntries[m_teamIndicesScratchBuffer[rankIndex]].Rank = teamCount - rankIndex - 1;
			}
		}

		/// <summary>
		/// Starts with capacity 5 and is filled by RegisterContraptionTerritory.
		/// </summary>
		private List<GDContraptionTerritory> m_territories	= new List<GDContraptionTerritory>( 5 );
		private TeamEntry[] m_teamEntries;
		int[] m_teamIndicesScratchBuffer;
		float[] m_teamScoresScratchBuffer;
	}
}

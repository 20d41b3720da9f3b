/*
 * Player flow for the race tutorial: it registers the tutorial race Init, StartingBlocks, Playing
 * and Finished states, and reports the wrong-way warning from the Playing state.
 */
using UnityEngine;

namespace GameDesign
{
	public class PlayerFlowTutorialRace : PlayerFlow
	{
		public PlayerFlowTutorialRace(GDPlayerFlowComponent component)
			: base(component)
		{
		}

		protected override void RegisterPlayerFlowStates()
		{
			RegisterState(EPlayerFlowState.Init, new PlayerFlowStateTutorialRaceInit(this));
			RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateTutorialRaceStartingBlocks(this));
			RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateTutorialRacePlaying(this));
			RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateTutorialRaceFinished(this));
		}

		/// <summary>
		/// Returns false outside Playing, or when the registered Playing state is not a
		/// PlayerFlowStateTutorialRacePlaying.
		/// </summary>
		public bool ShowWrongWayWarning()
		{
			if (CurrentState == EPlayerFlowState.Playing)
			{
				PlayerFlowStateTutorialRacePlaying racePlaying = GetState(EPlayerFlowState.Playing) as PlayerFlowStateTutorialRacePlaying;
				if(racePlaying != null)
				{
					return racePlaying.ShowWrongWayWarning;
				}
			}

			return false;
		}
	}
}

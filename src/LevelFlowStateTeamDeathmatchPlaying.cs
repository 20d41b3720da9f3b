/*
 * Host-controlled team deathmatch play state. Each frame the host ends the battle when the time
 * limit condition is met or any team reaches the kill limit taken from the loading context's
 * points limit, and then requests Finishing.
 */
using Gameplay;
using GameDesign;
using Progression;

public class LevelFlowStateTeamDeathmatchPlaying : LevelFlowState
{
	public LevelFlowStateTeamDeathmatchPlaying(LevelFlow levelFlow) : base(levelFlow)
	{
		m_teamDeathmatchFlow = levelFlow as LevelFlowTeamDeathmatch;

		LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

		// Holding the time condition in an array lets IsBattleFinished check every entry in one
		// loop.
		m_endConditions = new LevelEndCondition[1];
		m_endConditions[0] = new LevelEndConditionTime(loadingContext.TimeLimit);

		m_killLimit = loadingContext.PointsLimit;
	}

	public override bool IsTransitionControlledByHost()
	{
		return true;
	}

	public override void OnUpdate()
	{
		if (IsHost && IsBattleFinished())
		{
			m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
		}
	}

	public bool IsBattleFinished()
	{
		int endConditionCount = m_endConditions.Length;

		for (int endConditionIndex = 0; endConditionIndex < endConditionCount; ++endConditionIndex)
		{
			if (m_endConditions[endConditionIndex].CheckRaceEndCondition())
			{
				return true;
			}
		}

		LevelFlowTeamDeathmatch.TeamEntry[] teamEntries = m_teamDeathmatchFlow.TeamEntries;
		int teamCount = teamEntries.Length;

		for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
		{
			LevelFlowTeamDeathmatch.TeamEntry teamEntry = teamEntries[teamIndex];

			// With a limit of 20, a team at 20 kills ends the battle; a limit of 0 or less ends it
			// as soon as any team entry exists, since kills start at 0.
			if (teamEntry.Kills >= m_killLimit)
			{
				return true;
			}
		}

		return false;
	}

	protected LevelFlowTeamDeathmatch m_teamDeathmatchFlow;
	protected LevelEndCondition[] m_endConditions;
	protected int m_killLimit;
}

/*
 * Host-controlled team deathmatch outro; the host writes team kills into the state-change data,
 * and every peer reads them on entry before the common outro logic runs.
 */
using Gameplay;

public class LevelFlowStateTeamDeathmatchOutro : LevelFlowStateCommonOutro
{
	public LevelFlowStateTeamDeathmatchOutro(LevelFlow levelFlow) : base(levelFlow)
	{
		m_teamDeathmatchFlow = levelFlow as LevelFlowTeamDeathmatch;
	}

	public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowTeamDeathmatch teamDeathmatchFlow)
	{
		teamDeathmatchFlow.SerializeTeamEntries(writer);
	}

	public override bool IsTransitionControlledByHost()
	{
		return true;
	}

	public override void OnEnter(NetworkUtils.Reader activationParameters)
	{
		// Reading before the base call makes kills and ranks current when the common outro's entry
		// logic runs.
		m_teamDeathmatchFlow.DeserializeTeamEntries(activationParameters);

		base.OnEnter(activationParameters);
	}

	private LevelFlowTeamDeathmatch m_teamDeathmatchFlow;
}
